// Replacement for the base types of Unity's Post Processing stack (UnityEngine.PostProcessing): the models, the
// context, the two effect-renderer bases and a PostProcessingBehaviour that runs the project's effect renderers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.PostProcessing
{
    [Serializable]
    public abstract class PostProcessingModel
    {
        public bool enabled { get; set; }

        public abstract void ResetSettings();
    }

    [Serializable]
    public class DitheringModel : PostProcessingModel
    {
        public override void ResetSettings() { }
    }

    [Serializable]
    public class ChromaticAberrationModel : PostProcessingModel
    {
        [Serializable]
        public struct Settings
        {
            public Texture2D spectralTexture;
            public float intensity;
        }

        public Settings settings { get; set; }

        public override void ResetSettings() => settings = new Settings { intensity = 0.1f };
    }

    [Serializable]
    public class FogModel : PostProcessingModel
    {
        [Serializable]
        public struct Settings
        {
            public bool excludeSkybox;
        }

        public Settings settings { get; set; }

        public override void ResetSettings() => settings = new Settings { excludeSkybox = true };
    }

    /// <summary>Gives one material per shader name.</summary>
    public class MaterialFactory
    {
        private readonly Dictionary<string, Material> materials = new Dictionary<string, Material>();

        public Material Get(string shaderName)
        {
            if (!materials.TryGetValue(shaderName, out Material material))
                materials[shaderName] = material = new Material(Shader.Find(shaderName)) { hideFlags = HideFlags.DontSave };
            return material;
        }
    }

    public class PostProcessingContext
    {
        public MaterialFactory materialFactory = new MaterialFactory();
        public Camera camera;
        public bool interrupted;
        public bool isHdr;
        public bool isGBufferAvailable => camera.actualRenderingPath == RenderingPath.DeferredShading;
        public int width => camera.pixelWidth;
        public int height => camera.pixelHeight;
    }

    public static class ColorSpaceSettings
    {
        public static bool isLinearColorSpace { get; set; }

        public static void Destroy(Object obj)
        {
            if (obj != null) Object.Destroy(obj);
        }
    }

    public abstract class EffectRenderer<T> where T : PostProcessingModel
    {
        public T model;
        public PostProcessingContext context;
    }

    internal interface IUberEffect
    {
        bool IsActive { get; }
        void Render(Material uberMaterial);
    }

    internal interface ICommandBufferEffect
    {
        string GetFogName();
        CameraEvent GetCameraEvent();
        DepthTextureMode TertiaryDepthMode();
        void RenderFogPass(CommandBuffer commandBuffer);
        bool IsFogActive { get; }
    }

    /// <summary>An effect that writes its keyword and parameters on the uber material.</summary>
    public abstract class IEffectRenderer<T> : EffectRenderer<T>, IUberEffect where T : PostProcessingModel
    {
        public abstract bool IsActive { get; }
        public abstract void Render(Material uberMaterial);
        public virtual void OnDisable() { }
    }

    /// <summary>An effect that fills a command buffer at its camera event.</summary>
    public abstract class EffectRendererBase<T> : EffectRenderer<T>, ICommandBufferEffect where T : PostProcessingModel
    {
        public abstract string GetFogName();
        public abstract CameraEvent GetCameraEvent();
        public abstract DepthTextureMode TertiaryDepthMode();
        public abstract void RenderFogPass(CommandBuffer commandBuffer);
        public abstract bool IsFogActive { get; }
    }

    /// <summary>On a camera: each frame runs the effect renderer of every model it holds that is active.</summary>
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public List<PostProcessingModel> models = new List<PostProcessingModel>();

        private readonly Dictionary<PostProcessingModel, object> renderers = new Dictionary<PostProcessingModel, object>();
        private readonly Dictionary<object, CommandBuffer> buffers = new Dictionary<object, CommandBuffer>();
        private PostProcessingContext context;

        public Material uberMaterial => context.materialFactory.Get("Hidden/Post FX/Uber Shader");

        private void Awake() => context = new PostProcessingContext { camera = GetComponent<Camera>() };

        private void LateUpdate()
        {
            uberMaterial.shaderKeywords = null;
            foreach (PostProcessingModel model in models)
            {
                object renderer = RendererFor(model);
                if (renderer is IUberEffect uber && uber.IsActive) uber.Render(uberMaterial);
                if (renderer is ICommandBufferEffect effect)
                {
                    if (!buffers.TryGetValue(effect, out CommandBuffer buffer))
                    {
                        buffers[effect] = buffer = new CommandBuffer { name = effect.GetFogName() };
                        context.camera.AddCommandBuffer(effect.GetCameraEvent(), buffer);
                    }
                    buffer.Clear();
                    if (!effect.IsFogActive) continue;
                    context.camera.depthTextureMode |= effect.TertiaryDepthMode();
                    effect.RenderFogPass(buffer);
                }
            }
        }

        // The renderer of a model is the project's class that derives from EffectRenderer<that model's type>.
        private object RendererFor(PostProcessingModel model)
        {
            if (renderers.TryGetValue(model, out object renderer)) return renderer;
            Type baseType = typeof(EffectRenderer<>).MakeGenericType(model.GetType());
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => !t.IsAbstract && baseType.IsAssignableFrom(t));
            if (type != null)
            {
                renderer = Activator.CreateInstance(type);
                type.GetField("model").SetValue(renderer, model);
                type.GetField("context").SetValue(renderer, context);
            }
            return renderers[model] = renderer;
        }
    }
}
