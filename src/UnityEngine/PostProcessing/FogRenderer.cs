/*
 * Applies the scene's built-in fog as a post effect, reading its colour, density, distances and
 * mode from the scene fog settings on each population of the command buffer. The buffer runs after
 * opaque image effects: it copies the camera target into a temporary texture, then blits it back
 * through the fog material. The component asks the camera for a depth texture.
 */
using UnityEngine.Rendering;

namespace UnityEngine.PostProcessing
{
    public sealed class FogRenderer : PostProcessingComponentCommandBuffer<FogModel>
    {
        const string ShaderName = "Hidden/Post FX/Fog";

        public override DepthTextureMode GetCameraFlags()
        {
            return DepthTextureMode.Depth;
        }

        public override string GetName()
        {
            return "Fog";
        }

        public override CameraEvent GetCameraEvent()
        {
            return CameraEvent.AfterImageEffectsOpaque;
        }

        public override void PopulateCommandBuffer(CommandBuffer commandBuffer)
        {
            FogModel.Settings settings = model.settings;
            Material material = context.materialFactory.Get(ShaderName);
            // Clearing keywords first ensures only the keyword for the current fog mode stays
            // enabled, since the same material is reused across populations.
            material.shaderKeywords = null;
            // In linear colour space the scene fog colour is converted to linear before it reaches
            // the shader.
            Color fogColor = (GraphicsUtils.isLinearColorSpace) ? RenderSettings.fogColor.linear : RenderSettings.fogColor;
            material.SetColor(ShaderIds.FogColorId, fogColor);
            material.SetFloat(ShaderIds.DensityId, RenderSettings.fogDensity);
            material.SetFloat(ShaderIds.StartId, RenderSettings.fogStartDistance);
            material.SetFloat(ShaderIds.EndId, RenderSettings.fogEndDistance);
            // At most one mode keyword is enabled; a fog mode not listed here leaves none set.
            switch (RenderSettings.fogMode)
            {
                case FogMode.Linear:
                    material.EnableKeyword("FOG_LINEAR");
                    break;
                case FogMode.Exponential:
                    material.EnableKeyword("FOG_EXP");
                    break;
                case FogMode.ExponentialSquared:
                    material.EnableKeyword("FOG_EXP2");
                    break;
            }

            RenderTextureFormat rtFormat = context.isHdr ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default;
                commandBuffer.GetTemporaryRT(ShaderIds.TempRtId, context.width, context.height, 24, FilterMode.Bilinear, rtFormat);
                // Copying first lets the fog pass read from the temporary texture while it writes
                // to the camera target.
                commandBuffer.Blit(BuiltinRenderTextureType.CameraTarget, ShaderIds.TempRtId);
                // Shader pass 1 is used when the skybox is excluded, otherwise pass 0.
                commandBuffer.Blit(ShaderIds.TempRtId, BuiltinRenderTextureType.CameraTarget, material, settings.excludeSkybox ? 1 : 0);
                commandBuffer.ReleaseTemporaryRT(ShaderIds.TempRtId);
        }

        public override bool active
        {
            get
            {
                // Fog runs only when the model is enabled, a G-buffer exists, scene fog is on and
                // the context is not interrupted.
                return model.enabled && context.isGBufferAvailable && RenderSettings.fog && !context.interrupted;
            }
        }

        /// <summary>
        /// Property IDs are looked up once and cached in static fields.
        /// </summary>
        private static class ShaderIds
        {
            internal static readonly int FogColorId = Shader.PropertyToID("_FogColor");
            internal static readonly int DensityId = Shader.PropertyToID("_Density");
            internal static readonly int StartId = Shader.PropertyToID("_Start");
            internal static readonly int EndId = Shader.PropertyToID("_End");
            internal static readonly int TempRtId = Shader.PropertyToID("_TempRT");
        }
    }
}
