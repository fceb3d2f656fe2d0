/*
 * Renders film grain by filling a small tiled noise texture each frame and handing it, with scale
 * and jitter values, to the effect material. Prepare keeps a 192x192 half-float lookup texture
 * alive and fills it with a generator shader pass. It then sets that texture and the parameters on
 * the material. OnDisable releases the texture.
 */
namespace UnityEngine.PostProcessing
{
	public sealed class GrainRenderer : PostProcessingComponentRenderTexture<GrainModel>
	{
		private static class ShaderIds
		{
			internal static readonly int Params1Id = Shader.PropertyToID("_Grain_Params1");
			internal static readonly int Params2Id = Shader.PropertyToID("_Grain_Params2");
			internal static readonly int GrainTexId = Shader.PropertyToID("_GrainTex");
			internal static readonly int PhaseId = Shader.PropertyToID("_Phase");
		}

		private RenderTexture grainLookupTexture;

		public override void Prepare(Material material)
		{
			var settings = model.settings;
			material.EnableKeyword("GRAIN");
			// The texture is rebuilt when its GPU contents were lost, and the stale object is
			// destroyed first.
			if (this.grainLookupTexture == null || !this.grainLookupTexture.IsCreated())
			{
				GraphicsUtils.Destroy(this.grainLookupTexture);
				this.grainLookupTexture = new RenderTexture(192, 192, 0, RenderTextureFormat.ARGBHalf)
				{
					filterMode = FilterMode.Bilinear,
					wrapMode = TextureWrapMode.Repeat,
					anisoLevel = 0,
					name = "Grain Lookup Texture"
				};
				this.grainLookupTexture.Create();
			}

			var generatorMaterial = context.materialFactory.Get("Hidden/Post FX/Grain Generator");
			// The phase uses real time, so the grain keeps changing even when game time is paused.
			generatorMaterial.SetFloat(ShaderIds.PhaseId, Time.realtimeSinceStartup / 20f);

			// Pass 1 generates colored grain and pass 0 monochrome grain.
			var pass = settings.colored ? 1 : 0;
			Graphics.Blit(null, this.grainLookupTexture, generatorMaterial, pass);
			material.SetTexture(ShaderIds.GrainTexId, this.grainLookupTexture);
			material.SetVector(ShaderIds.Params1Id, new Vector2(settings.luminanceContribution, settings.intensity * 20f));
			// Tiling example: a 1920-wide screen with size 1 repeats the texture 1920/192 = 10
			// times, and size 2 gives 5. The random zw values jitter the offset each frame.
			material.SetVector(ShaderIds.Params2Id, new Vector4((float)context.width / this.grainLookupTexture.width / settings.size,
				(float)context.height / this.grainLookupTexture.height / settings.size, Random.value, Random.value));
		}

		public override void OnDisable()
		{
			GraphicsUtils.Destroy(grainLookupTexture);
			grainLookupTexture = null;
		}

		/// <summary>
		/// The effect also needs ARGBHalf support, because the lookup texture uses that format.
		/// </summary>
		public override bool active => model.enabled && model.settings.intensity > 0f &&
		                                    SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf) &&
		                                    !context.interrupted;
	}
}
