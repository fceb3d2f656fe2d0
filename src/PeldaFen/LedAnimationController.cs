/*
 * Copies LedColor into the 0–255 sliders on inspector edits, then writes the sliders to
 * Engine.ChangeLedColor with full alpha, every frame and in edit mode too.
 */
using UnityEngine;

namespace PeldaFen
{
    [ExecuteInEditMode]
    public class LedAnimationController : MonoBehaviour
    {
		public Color LedColor;
		
		[Range(0,255)]public int Red;
		[Range(0,255)]public int Green;
		[Range(0,255)]public int Blue;
		
		void UpdateComponentsFromColor()
		{
			// Casting truncates, so a channel of 0.5 gives 127, not 128.
			if ((byte)(LedColor.r * 255f) != Red || (byte)(LedColor.g * 255f) != Green || (byte)(LedColor.b * 255f) != Blue)
			{
				Red = (byte)(LedColor.r * 255f);
				Green = (byte)(LedColor.g * 255f);
				Blue = (byte)(LedColor.b * 255f);
			}
		}
		
		void ApplyLedColor()
		{
			// Skips the write when the shared colour already matches.
			if (Engine.ChangeLedColor.r == Red && Engine.ChangeLedColor.g == Green && Engine.ChangeLedColor.b == Blue)
            {
                return;
            }

            Engine.ChangeLedColor = new Color32((byte) Red, (byte) Green, (byte) Blue, 255);
		}
		
		void Update()
		{
			ApplyLedColor();
		}
		
		void OnValidate()
		{
			// Runs first so that the apply step sends the refreshed sliders.
			UpdateComponentsFromColor();
			ApplyLedColor();
		}
    }
}
