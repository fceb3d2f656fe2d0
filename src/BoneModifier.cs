/*
 * Drives the size and placement of two child transforms from float inputs. Each call computes an
 * absolute value from a stored baseline rather than adding to the current one. Start copies this
 * object's own local scale and world position once, and every public method reads those copies, so
 * the methods give meaningful results only after Start has run. The scale methods change x and y
 * of child 0 or child 1 by the same amount and keep the recorded z. The offset methods move one
 * child along a single world axis away from the recorded position. Many methods share identical
 * bodies and differ only in name and in which child they touch.
 */
using UnityEngine;

public class BoneModifier : MonoBehaviour
{
	/// <summary>
	/// This object's local scale, copied in Start. Until then it is Vector3.zero, so a scale call
	/// made earlier yields (amount, amount, 0).
	/// </summary>
	private Vector3 initialScale;

	/// <summary>
	/// This object's world position, copied in Start and never updated afterwards, so later moves
	/// of this object do not shift the baseline the offset methods use.
	/// </summary>
	private Vector3 initialPosition;

	public void AdjustSecondChildScale01(float amount)
	{
		// This acts on the second child, so the object needs at least two children or GetChild
		// throws. The base is the parent's recorded scale, not the child's own. With initialScale
		// (1, 1, 1) and amount 0.25 the child gets (1.25, 1.25, 1). Calling again with 0.25 gives
		// the same result because nothing accumulates, and an amount of -1 would flatten x and y
		// to zero.
		base.transform.GetChild(1).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void AdjustSecondChildScale05(float amount)
	{
		base.transform.GetChild(1).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void AdjustSecondChildScale07(float amount)
	{
		base.transform.GetChild(1).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetSecondChildY08(float amount)
	{
		// This assigns world position, not localPosition, so the child is placed at this object's
		// recorded start position plus the offset, whatever its own position was before. x and z
		// also come from the baseline. For example, OffsetSecondChildX33 with 2 followed by this
		// call with 1 leaves the child at (x0, y0 + 1, z0).
		base.transform.GetChild(1).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void AdjustFirstChildScale09(float amount)
	{
		// Uses the same formula as the second-child scale setters but targets child 0, which needs
		// only one child to exist. Scale here is local, so the child's final size on screen is
		// also multiplied by this object's own scale.
		base.transform.GetChild(0).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void AdjustSecondChildScale12(float amount)
	{
		base.transform.GetChild(1).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void AdjustSecondChildScale14(float amount)
	{
		base.transform.GetChild(1).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetSecondChildY15(float amount)
	{
		base.transform.GetChild(1).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void AdjustSecondChildScale17(float amount)
	{
		base.transform.GetChild(1).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void AdjustSecondChildScale18(float amount)
	{
		base.transform.GetChild(1).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetSecondChildY19(float amount)
	{
		base.transform.GetChild(1).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void OffsetFirstChildX20(float amount)
	{
		// Moves child 0 along world x only, while y and z snap back to the recorded baseline. With
		// a baseline of (3, 1, 0) and amount -0.5, the child ends up at (2.5, 1, 0). Passing 0
		// puts the child exactly on the baseline.
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetFirstChildX21(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void AdjustSecondChildScale22(float amount)
	{
		base.transform.GetChild(1).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetFirstChildX23(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetFirstChildY24(float amount)
	{
		// This is the world-y counterpart for child 0. Each offset setter rebuilds the whole
		// vector, so if an X setter and a Y setter are called on the same child, the later call
		// decides both axes.
		base.transform.GetChild(0).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void OffsetSecondChildY25(float amount)
	{
		base.transform.GetChild(1).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void AdjustSecondChildScale26(float amount)
	{
		base.transform.GetChild(1).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetFirstChildY27(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void OffsetSecondChildY29(float amount)
	{
		base.transform.GetChild(1).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void AdjustFirstChildScale30(float amount)
	{
		base.transform.GetChild(0).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetFirstChildY31(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void AdjustSecondChildScale32(float amount)
	{
		base.transform.GetChild(1).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetSecondChildX33(float amount)
	{
		// This is a second-child x offset that overwrites the child's position on every call.
		// Repeated calls with the same value therefore leave the child where it is instead of
		// drifting.
		base.transform.GetChild(1).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void SetPositionX(float amount)
	{
		// Adds amount to the recorded x of this object and places child 0 there, behaving exactly
		// like the OffsetFirstChildX methods.
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetSecondChildY36(float amount)
	{
		base.transform.GetChild(1).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void OffsetSecondChildY37(float amount)
	{
		base.transform.GetChild(1).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void OffsetFirstChildX39(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void AdjustFirstChildScale40(float amount)
	{
		// A child 0 scale setter. Only x and y change, so with initialScale (2, 2, 3) and amount
		// 0.5 the child becomes (2.5, 2.5, 3).
		base.transform.GetChild(0).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetSecondChildX41(float amount)
	{
		base.transform.GetChild(1).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetFirstChildY42(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void AdjustFirstChildScale44(float amount)
	{
		base.transform.GetChild(0).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void AdjustSecondChildScale46(float amount)
	{
		base.transform.GetChild(1).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetSecondChildX48(float amount)
	{
		base.transform.GetChild(1).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetFirstChildY49(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void AdjustSecondChildScale52(float amount)
	{
		base.transform.GetChild(1).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetFirstChildY54(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void OffsetSecondChildY55(float amount)
	{
		base.transform.GetChild(1).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void OffsetSecondChildX58(float amount)
	{
		// Another second-child x offset. Its y and z come from the baseline, not from the child's
		// current position.
		base.transform.GetChild(1).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void SetPositionY(float amount)
	{
		// Adds amount to the recorded y of this object and places child 0 there, behaving exactly
		// like the OffsetFirstChildY methods.
		base.transform.GetChild(0).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void OffsetSecondChildX60(float amount)
	{
		base.transform.GetChild(1).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetFirstChildX61(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void AdjustFirstChildScale62(float amount)
	{
		base.transform.GetChild(0).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetFirstChildX64(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetFirstChildX65(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetFirstChildY66(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void AdjustFirstChildScale68(float amount)
	{
		// A child 0 scale setter. A negative amount larger than the recorded x or y makes that
		// axis negative, which mirrors the child along it.
		base.transform.GetChild(0).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetSecondChildY70(float amount)
	{
		base.transform.GetChild(1).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void OffsetSecondChildY71(float amount)
	{
		// A second-child y offset. Calling it alongside a second-child x offset discards the other
		// axis, as described for the setters above.
		base.transform.GetChild(1).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void OffsetSecondChildX73(float amount)
	{
		base.transform.GetChild(1).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetFirstChildY74(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void OffsetFirstChildX76(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetFirstChildX78(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void AdjustSecondChildScale81(float amount)
	{
		// This second-child scale setter has the same body as every other AdjustSecondChildScale
		// method, so any of them can be called with the same effect.
		base.transform.GetChild(1).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetFirstChildX85(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetFirstChildX86(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetFirstChildX91(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void AdjustSecondChildScale92(float amount)
	{
		base.transform.GetChild(1).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetFirstChildX93(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetSecondChildX94(float amount)
	{
		base.transform.GetChild(1).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void SetScale(float amount)
	{
		// Applies to child 0 with the same formula as the AdjustFirstChildScale methods: amount is
		// added to the recorded x and y, and z keeps the recorded value.
		base.transform.GetChild(0).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	private void Start()
	{
		// Start runs once, before this component's first Update. Every setter depends on these two
		// copies, so calls that arrive earlier work from zero vectors.
		initialScale = base.transform.localScale;
		// Records world position rather than localPosition, which matches the setters, since they
		// assign the children's world position.
		initialPosition = base.transform.position;
	}

	public void OffsetFirstChildY105(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void OffsetFirstChildX106(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void AdjustFirstChildScale107(float amount)
	{
		// A child 0 scale setter. Because it replaces the scale instead of multiplying it, the
		// child's own earlier scale has no influence on the result.
		base.transform.GetChild(0).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetFirstChildX108(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetFirstChildY110(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void OffsetFirstChildX111(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void AdjustFirstChildScale114(float amount)
	{
		base.transform.GetChild(0).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void AdjustFirstChildScale115(float amount)
	{
		base.transform.GetChild(0).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetSecondChildX117(float amount)
	{
		// A second-child x offset measured from the recorded world position. With a baseline of
		// (0, 2, 5) and amount 1.5, the child lands at (1.5, 2, 5).
		base.transform.GetChild(1).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetFirstChildX118(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetFirstChildY119(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void OffsetFirstChildY121(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void AdjustFirstChildScale123(float amount)
	{
		base.transform.GetChild(0).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void AdjustFirstChildScale124(float amount)
	{
		base.transform.GetChild(0).localScale = new Vector3(initialScale.x + amount, initialScale.y + amount, initialScale.z);
	}

	public void OffsetFirstChildX125(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetFirstChildX126(float amount)
	{
		base.transform.GetChild(0).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}

	public void OffsetFirstChildY132(float amount)
	{
		// A child 0 y offset. If the object has no children, GetChild(0) throws as well.
		base.transform.GetChild(0).position = new Vector3(initialPosition.x, initialPosition.y + amount, initialPosition.z);
	}

	public void OffsetSecondChildX134(float amount)
	{
		// This second-child x setter shares its body with OffsetSecondChildX33 and the other
		// OffsetSecondChildX methods, so changing the formula means editing each copy.
		base.transform.GetChild(1).position = new Vector3(initialPosition.x + amount, initialPosition.y, initialPosition.z);
	}
}
