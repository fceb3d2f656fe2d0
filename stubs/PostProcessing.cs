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

        public abstract void Reset();
    }

    [Serializable]
    public class DitheringModel : PostProcessingModel
    {
        public override void Reset() { }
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

        public override void Reset() => settings = new Settings { intensity = 0.1f };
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

        public override void Reset() => settings = new Settings { excludeSkybox = true };
    }

    /// <summary>Gives one material per shader name.</summary>
    public class MaterialFactory
    {
        private readonly Dictionary<string, Material> materials = new Dictionary<string, Material>();

        public Material Get(string shaderName)
        {
            // A shader that Shader.Find cannot find is passed on unchecked here; the package's
            // MaterialFactory throws an ArgumentException for it.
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

    public static class GraphicsUtils
    {
        /// <summary>
        /// Settable and false unless set here; the package derives it from
        /// QualitySettings.activeColorSpace.
        /// </summary>
        public static bool isLinearColorSpace { get; set; }

        public static void Destroy(Object obj)
        {
            if (obj != null) Object.Destroy(obj);
        }
    }

    public abstract class PostProcessingComponent<T> where T : PostProcessingModel
    {
        public T model;
        public PostProcessingContext context;
    }

    internal interface IUberEffect
    {
        bool active { get; }
        void Prepare(Material uberMaterial);
    }

    internal interface ICommandBufferEffect
    {
        string GetName();
        CameraEvent GetCameraEvent();
        DepthTextureMode GetCameraFlags();
        void PopulateCommandBuffer(CommandBuffer commandBuffer);
        bool active { get; }
    }

    /// <summary>An effect that writes its keyword and parameters on the uber material.</summary>
    public abstract class PostProcessingComponentRenderTexture<T> : PostProcessingComponent<T>, IUberEffect where T : PostProcessingModel
    {
        public abstract bool active { get; }
        public abstract void Prepare(Material uberMaterial);
        public virtual void OnDisable() { }
    }

    /// <summary>An effect that fills a command buffer at its camera event.</summary>
    public abstract class PostProcessingComponentCommandBuffer<T> : PostProcessingComponent<T>, ICommandBufferEffect where T : PostProcessingModel
    {
        public abstract string GetName();
        public abstract CameraEvent GetCameraEvent();
        public abstract DepthTextureMode GetCameraFlags();
        public abstract void PopulateCommandBuffer(CommandBuffer commandBuffer);
        public abstract bool active { get; }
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

        /// <summary>
        /// Effects are prepared once a frame in LateUpdate, and no image is ever blitted with the
        /// uber material; the package's behaviour reads a profile and does this work in OnPreCull
        /// and OnRenderImage.
        /// </summary>
        private void LateUpdate()
        {
            uberMaterial.shaderKeywords = null;
            foreach (PostProcessingModel model in models)
            {
                object renderer = RendererFor(model);
                if (renderer is IUberEffect uber && uber.active) uber.Prepare(uberMaterial);
                if (renderer is ICommandBufferEffect effect)
                {
                    if (!buffers.TryGetValue(effect, out CommandBuffer buffer))
                    {
                        buffers[effect] = buffer = new CommandBuffer { name = effect.GetName() };
                        context.camera.AddCommandBuffer(effect.GetCameraEvent(), buffer);
                    }
                    buffer.Clear();
                    if (!effect.active) continue;
                    context.camera.depthTextureMode |= effect.GetCameraFlags();
                    effect.PopulateCommandBuffer(buffer);
                }
            }
        }

        // The renderer of a model is the project's class that derives from PostProcessingComponent<that model's type>.
        private object RendererFor(PostProcessingModel model)
        {
            if (renderers.TryGetValue(model, out object renderer)) return renderer;
            Type baseType = typeof(PostProcessingComponent<>).MakeGenericType(model.GetType());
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
