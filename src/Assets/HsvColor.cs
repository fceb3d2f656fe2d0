/*
 * Holds a colour as hue in degrees, with saturation and value as doubles. The float properties
 * give Unity-friendly views, and HueFraction rescales hue to a 0-to-1 share of 360.
 */
using UnityEngine;
public struct HsvColor {
        public double Hue;
	public double Saturation;
	public double Value;

    public float HueFraction {
		get {
			return (float)Hue / 360f;
		}
		set {
			Hue = value * 360d;
		}
	}

    public override string ToString() {
		// Each component is rounded to two decimals, for example {120.00,1.00,1.00}.
		return "{" + Hue.ToString("f2") + "," + Saturation.ToString("f2") + "," + Value.ToString("f2") + "}";
	}

    public HsvColor(double hue, double saturation, double value) {
		Hue = hue;
		Saturation = saturation;
		Value = value;
    }

    public float SaturationLevel {
        get {
            return (float)Saturation;
        }
        set {
            Saturation = value;
		}
	}

    public float ValueLevel {
        get {
            return (float)Value;
        }
        set {
            Value = value;
		}
	}
}
