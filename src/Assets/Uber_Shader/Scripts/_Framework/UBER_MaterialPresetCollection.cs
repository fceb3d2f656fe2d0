/*
 * Defines serializable data for saved material settings. Each property entry has slots for a
 * float, a color, a vector, and a texture with its offset and scale. A preset pairs a shader with
 * an array of these entries, and a ScriptableObject asset stores the presets.
 */
using UnityEngine;
using System;

[Serializable]
public class UBER_MaterialProp
{
	[SerializeField]
	public string name;
	[SerializeField]
	public Single floatValue;
	[SerializeField]
	public Color colorValue;
	[SerializeField]
	public Vector4 vectorValue;
	[SerializeField]
	public Texture textureValue;
	[SerializeField]
	public Vector2 textureOffset;
	[SerializeField]
	public Vector2 textureScale;
}

[Serializable]
public class UBER_MaterialPreset
{
	[SerializeField]
	public String name;
	[SerializeField]
	public Shader shader;
	[SerializeField]
	public UBER_MaterialProp[] props;
}
public class UBER_MaterialPresetCollection : UnityEngine.ScriptableObject {

	/// <summary>
	/// Hidden in the Inspector but still serialized, so these values are saved with the asset.
	/// </summary>
	[SerializeField,HideInInspector]
	public string currentPresetName;
	[SerializeField,HideInInspector]
	public SurfaceEffect whatToRestore;
	[HideInInspector, SerializeField]
	public UBER_MaterialPreset[] matPresets;

	[HideInInspector, SerializeField]
	public string[] names;
}

public class FeatureFlags {

	/// <summary>
	/// Unity does not serialize static fields, so this value starts as true each time the type is
	/// initialized.
	/// </summary>
	public static bool Enabled = true;
}
