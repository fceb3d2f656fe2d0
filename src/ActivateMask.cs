/*
 * Switches the blend-shape editing target to this mask, and back again, whenever the "Toggle Edit
 * Mask" toggle changes. The toggle's state decides the direction, and switching on stores the
 * previous active mesh so that switching off can restore it.
 */
using UnityEngine;
using UnityEngine.UI;

// This class is concerned with activating and deactivating the 
// current mask for edit mode

public class ActivateMask : MonoBehaviour
{
	/// <summary>
	/// The mesh that was active before the mask took over. It is set only on activation, so
	/// switching off first restores whatever it last held.
	/// </summary>
	GameObject previousActiveMesh;
	FaceEditorManager faceEditorManager;

	void Start()
	{
		faceEditorManager = Camera.main.GetComponent<FaceEditorManager>();

		GameObject.Find("Toggle Edit Mask").GetComponent<Toggle>().onValueChanged.AddListener(OnEditMaskToggleChanged);
	}

	void OnEditMaskToggleChanged(bool state)
	{
		SetActiveMask(false);
	}

	public void SetActiveMask(bool isActive = false)
	{
		// The argument is overwritten here, so the toggle's current state always decides the
		// outcome.
		isActive = GameObject.Find("Toggle Edit Mask").GetComponent<Toggle>().isOn;

		BlendShapeModifier bs = GameObject.Find("Engine").GetComponent<BlendShapeModifier>();
		if (GameObject.Find("MaskParent").GetComponentInChildren<SkinnedMeshRenderer>() == null)
		{
			// With no skinned mesh under MaskParent there is nothing to edit, so the toggle is
			// forced off and nothing else changes.
			GameObject.Find("Toggle Edit Mask").GetComponent<Toggle>().isOn = false;
			return;
		}

		if (isActive)
		{
			bs.ActiveMesh.GetComponent<ActivateCharacter>().DeactivateFace();

			previousActiveMesh = GameObject.Find("Engine").GetComponent<BlendShapeModifier>().ActiveMesh;
			bs.ActiveMesh = this.gameObject;
			bs.setActiveSkinnedMesh();
		}
		else
		{
			// Deactivate
			bs.ActiveMesh = previousActiveMesh;
			if (GameObject.Find("MaskParent").GetComponentInChildren<SkinnedMeshRenderer>() != null)
			{
				Debug.Log("mask: " + GameObject.Find("MaskParent").GetComponentInChildren<SkinnedMeshRenderer>().name);
				bs.ActiveMesh.GetComponent<ActivateCharacter>().ActivateFace();
			}


			if (bs.ActiveMesh == this.gameObject)
			{
				// If deactivation of same save file, new skinned mesh does not gets correctly displayed
				bs.ActiveMesh = previousActiveMesh;
			}
		}
	}
}
