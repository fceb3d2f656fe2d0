/*
 * Spins a rigidbody wheel about its local X axis from arrow-key input and feeds its spin rate to a
 * material property.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    private static class ShaderPropertyIds
    {
        internal static readonly int MotionAmountId = Shader.PropertyToID("_MotionAmount");
    }

    public float acceleration;

    public Renderer motionVectorRenderer;

    private Rigidbody wheelRigidbody;

	private void Start()
	{
		wheelRigidbody = GetComponent<Rigidbody>();
		// Caps spin at 100 rad/s, matching the divisor used for motionAmount.
		wheelRigidbody.maxAngularVelocity = 100f;
	}

	private void Update()
	{
		if (Input.GetKey(KeyCode.UpArrow))
		{
			// Scaling by deltaTime/fixedDeltaTime keeps the added acceleration proportional to
			// elapsed time, e.g. a 0.01 s frame with a 0.02 s step adds half.
			wheelRigidbody.AddRelativeTorque(new Vector3(-1f * acceleration * Time.deltaTime / Time.fixedDeltaTime, 0f, 0f), ForceMode.Acceleration);
		}
		else if (Input.GetKey(KeyCode.DownArrow))
		{
			wheelRigidbody.AddRelativeTorque(new Vector3(1f * acceleration * Time.deltaTime / Time.fixedDeltaTime, 0f, 0f), ForceMode.Acceleration);
		}
		// At the 100 rad/s cap this gives ±1, but the clamp below passes only ±0.25.
		float motionAmount = (0f - wheelRigidbody.angularVelocity.x) / 100f;
		if (motionVectorRenderer)
		{
			motionVectorRenderer.material.SetFloat(ShaderPropertyIds.MotionAmountId, Mathf.Clamp(motionAmount, -0.25f, 0.25f));
		}
	}
}
