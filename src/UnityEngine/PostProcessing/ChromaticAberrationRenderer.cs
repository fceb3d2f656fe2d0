/*
 * Sets up the shared uber material for chromatic aberration. Prepare turns on the shader keyword,
 * scales the intensity into an amount and binds a spectrum texture. When the settings give no
 * texture, it builds a three-texel red, green, blue lookup the first time and reuses it until
 * OnDisable destroys it.
 */
using UnityEngine.Rendering;

namespace UnityEngine.PostProcessing
{
    public sealed class ChromaticAberrationRenderer : PostProcessingComponentRenderTexture<ChromaticAberrationModel>
    {
        private static class ShaderIds
        {
            internal static readonly int AmountId = Shader.PropertyToID("_ChromaticAberration_Amount");
            internal static readonly int SpectrumId = Shader.PropertyToID("_ChromaticAberration_Spectrum");
        }

        /// <summary>
        /// Fallback lookup kept across Prepare calls, so the texture is built only once per enable.
        /// </summary>
        private Texture2D spectrumLut;

        public override void Prepare(Material uberMaterial)
        {
            ChromaticAberrationModel.Settings settings = model.settings;
            Texture2D spectralTexture = settings.spectralTexture;
            if (spectralTexture == null)
            {
                if (spectrumLut == null)
                {
                    spectrumLut = new Texture2D(3, 1, TextureFormat.RGB24, false)
                    {
                        name = "Chromatic Aberration Spectrum Lookup",
                        filterMode = FilterMode.Bilinear,
                        wrapMode = TextureWrapMode.Clamp,
                        anisoLevel = 0,
                        hideFlags = HideFlags.DontSave
                    };
                    Color[] pixels = new Color[3];
                    pixels[0] = new Color(1f, 0f, 0f);
                    pixels[1] = new Color(0f, 1f, 0f);
                    pixels[2] = new Color(0f, 0f, 1f);
                    spectrumLut.SetPixels(pixels);
                    spectrumLut.Apply();
                }
                spectralTexture = spectrumLut;
            }
            uberMaterial.EnableKeyword("CHROMATIC_ABERRATION");
            // Intensity is scaled down before use: intensity 1 gives 0.03, and 0.5 gives 0.015.
            uberMaterial.SetFloat(ShaderIds.AmountId, settings.intensity * 0.03f);
            uberMaterial.SetTexture(ShaderIds.SpectrumId, spectralTexture);
        }

        public override void OnDisable()
        {
            GraphicsUtils.Destroy(spectrumLut);
            // Clearing the field lets Prepare build a fresh lookup after the component is enabled
            // again.
            spectrumLut = null;
        }

        public override bool active
        {
            get
            {
                // An intensity of zero counts as inactive even when the model is enabled.
                return model.enabled && model.settings.intensity > 0f && !context.interrupted;
            }
        }
    }
}
