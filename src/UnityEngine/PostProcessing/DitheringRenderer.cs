/*
 * Sets up dithering on a shared uber material once per Prepare call: it steps through 64 noise
 * textures, loading them on first use, binds the current one under the DITHERING keyword, and
 * passes a tiling scale plus a random offset. OnDisable drops the array, so the next Prepare
 * reloads it.
 */
namespace UnityEngine.PostProcessing
{
    public sealed class DitheringRenderer : PostProcessingComponentRenderTexture<DitheringModel>
    {
        private static class ShaderIds
        {
            internal static readonly int DitheringTexId		= Shader.PropertyToID("_DitheringTex");
            internal static readonly int DitheringCoordsId		= Shader.PropertyToID("_DitheringCoords");
        }

        const int TextureCount = 64;

        int textureIndex;
        Texture2D[] noiseTextures;

        private void LoadNoiseTextures()
        {
            noiseTextures = new Texture2D[TextureCount];
            for (int index = 0; index < TextureCount; index++)
            {
                noiseTextures[index] = Resources.Load<Texture2D>("Bluenoise64/LDR_LLL1_" + index);
            }
        }

        /// <summary>
        /// Skipped while the context is interrupted, even if the model is enabled.
        /// </summary>
        public override bool active => model.enabled && !context.interrupted;

        public override void OnDisable()
        {
            noiseTextures = null;
        }

        public override void Prepare(Material uberMaterial)
        {
            // Wraps 63 back to 0, so the first call uses index 1 and the textures cycle every 64
            // calls.
            textureIndex = textureIndex + 1;
            if (textureIndex >= TextureCount)
            {
                textureIndex = 0;
            }

            float offsetX = Random.value;
            float offsetY = Random.value;

            if (noiseTextures == null) LoadNoiseTextures();

            Texture2D noiseTexture = noiseTextures[textureIndex];

            uberMaterial.EnableKeyword("DITHERING");

            uberMaterial.SetTexture(ShaderIds.DitheringTexId, noiseTexture);

            // The first two values tile the noise over the target, e.g. a 1920-pixel-wide target
            // with a 64-pixel-wide texture gives 30 repeats.
            uberMaterial.SetVector(ShaderIds.DitheringCoordsId,
                new Vector4
                (
                    (float)context.width / noiseTexture.width, (float)context.height / noiseTexture.height,
                    offsetX, offsetY
                ));
        }
    }
}
