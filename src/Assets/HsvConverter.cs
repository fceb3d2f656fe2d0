/*
 * Converts between RGB and HSV in both directions. ToHsv takes channels on a 0-to-255 scale and
 * returns hue in degrees, with saturation and value from 0 to 1. ToColor takes those HSV ranges
 * back to a Unity Color with the given alpha.
 */
using UnityEngine;
public static class HsvConverter {
    public static HsvColor ToHsv(Color color) {
		// Channels are truncated to whole steps, so 0.999 becomes 254.
		return ToHsv(
            (int)(color.r * 255), (int)(color.g * 255), (int)(color.b * 255));
	}

    public static HsvColor ToHsv(double red, double green, double blue) {
		double delta, min;
		var hue = 0D;
		min = System.Math.Min(System.Math.Min(red, blue), green);
        double saturation, max = System.Math.Max(System.Math.Max(red, blue), green);
		delta = max - min;
		if (max.Equals(0)) {
            saturation = 0;
        } else {
            saturation = delta / max;
        }
		// Grey or black has no hue, and 360 becomes 0 after the final subtraction.
		if (saturation.Equals(0)) {
			hue = 360;
		} else {
			if (red.Equals(max)) {
				hue = (blue - green) / delta;
			} else if (blue.Equals(max)) {
				hue = 2 + (green - red) / delta;
            } else if (green.Equals(max)) {
				hue = 4 + (red - blue) / delta;
			}
			hue *= 60;
			if (hue <= 0) {
				hue += 360;
			}
        }
        // Mirroring through 360 gives standard degrees: pure green reaches 240 above and is
        // returned as 120, while pure red goes 0, then 360, then 0.
        return new HsvColor {Hue = 360 - hue, Saturation = saturation, Value = max / 255D};
	}

    public static Color ToColor(double hue, double saturation, double value, float alpha) {
		double red = 0d;
        double green = 0d;
        double blue = 0d;
        if (saturation.Equals(0)) {
            red = value;
            green = value;
            blue = value;
        } else {
            // A hue of 360 is mapped to sector 0 before dividing; for example, hue 120 gives
            // sector 2 with fraction 0.
            if (hue.Equals(360)) {
                hue = 0;
            } else {
                hue /= 60;
            }
            var sector = (int)hue;
            var fraction = hue - sector;
            var p = value * (1 - saturation);
            var q = value * (1 - saturation * fraction);
            var t = value * (1 - saturation * (1 - fraction));
            switch (sector) {
				//Calculate RGB values
				case 0:
					red = value;
					green = t;
					blue = p;
					break;
				case 1:
					red = q;
					green = value;
					blue = p;
					break;
				case 2:
					red = p;
					green = value;
					blue = t;
					break;
				case 3:
					red = p;
					green = q;
					blue = value;
					break;
				case 4:
					red = t;
					green = p;
					blue = value;
					break;
				// Covers sector 5, from 300 up to just below 360.
				default:
					red = value;
					green = p;
					blue = q;
					break;
			}
		}
        return new Color((float)red, (float)green, (float)blue, alpha);
	}
}
