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
			float value;
			float value2;
			float realtimeSinceStartup = Time.realtimeSinceStartup;
			value = Random.value;
			value2 = Random.value;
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

			var material2 = context.materialFactory.Get("Hidden/Post FX/Grain Generator");
			material2.SetFloat(ShaderIds.PhaseId, realtimeSinceStartup / 20f);

			var pass = settings.colored ? 1 : 0;
			Graphics.Blit(null, this.grainLookupTexture, material2, pass);
			material.SetTexture(ShaderIds.GrainTexId, this.grainLookupTexture);
			material.SetVector(ShaderIds.Params1Id, new Vector2(settings.luminanceContribution, settings.intensity * 20f));
			material.SetVector(ShaderIds.Params2Id, new Vector4((float) context.width / (float)this.grainLookupTexture.width / settings.size,
				(float) context.height / (float)this.grainLookupTexture.height / settings.size, value, value2));
		}

		public override void OnDisable()
		{
			GraphicsUtils.Destroy(grainLookupTexture);
			grainLookupTexture = null;
		}

		public GrainRenderer()
		{
		}

		public override bool active => model.enabled && model.settings.intensity > 0f &&
		                                    SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf) &&
		                                    !context.interrupted;
	}
}
