/// <summary>
/// Two enums: surface effects led by an All member, and color channels covering RGBA and HSV
/// components.
/// </summary>
public enum SurfaceEffect
{
	All,
	Wetness,
	Glitter,
	Translucency,
	Snow,
}

public enum ColorChannel
{
	Red,
	Green,
	Blue,
	Alpha,
	Hue,
	Saturation,
	Value,
}
