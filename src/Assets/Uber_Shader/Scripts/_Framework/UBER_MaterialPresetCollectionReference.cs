/*
 * A component that holds a hidden reference to a preset collection asset.
 */
using UnityEngine;

[AddComponentMenu("")]
public class UBER_MaterialPresetCollectionReference : MonoBehaviour {
	[HideInInspector]
	public UBER_MaterialPresetCollection collectionReference;
}
