// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): rendering is not rebuilt; renderers, meshes,
// materials, textures, cameras and lights keep the values the scripts set. Camera maths (viewport, rays) is real.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7, ARGBHalf = 2, DefaultHDR = 9 }
    public enum LightShadows { None, Hard, Soft }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    public class Shader : Object
    {
        private static readonly ConcurrentDictionary<string, int> ids = new ConcurrentDictionary<string, int>();

        public static int PropertyToID(string name) => ids.GetOrAdd(name, _ => ids.Count + 1);

        /// <summary>
        /// This stub returns a new Shader with the given name even when no such shader exists, so
        /// it never gives null, while Unity returns null for an unknown name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> properties = new Dictionary<int, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            properties = new Dictionary<int, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public string[] shaderKeywords
        {
            get => keywords.ToArray();
            set { keywords.Clear(); foreach (string k in value ?? new string[0]) keywords.Add(k); }
        }

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

        public void SetColor(string name, Color value) => properties[Shader.PropertyToID(name)] = value;
        public void SetColor(int id, Color value) => properties[id] = value;
        public void SetFloat(string name, float value) => properties[Shader.PropertyToID(name)] = value;
        public void SetFloat(int id, float value) => properties[id] = value;
        public void SetTexture(string name, Texture value) => properties[Shader.PropertyToID(name)] = value;
        public void SetTexture(int id, Texture value) => properties[id] = value;
        public void SetVector(int id, Vector4 value) => properties[id] = value;

        public Color GetColor(string name) => Get(Shader.PropertyToID(name), new Color(1f, 1f, 1f, 1f));
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => Get(id, 0f);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => Get<Texture>(id, null);
        public Vector4 GetVector(int id) => Get(id, new Vector4());

        private T Get<T>(int id, T fallback) => properties.TryGetValue(id, out object v) && v is T t ? t : fallback;
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The format and mipChain arguments are ignored here, so the texture keeps neither, while
        /// Unity's Texture2D reports them through format and mipmapCount.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public Color[] GetPixels() => (Color[])pixels.Clone();
        /// <summary>
        /// Empty in this stub because the pixels live only in the array and there is nothing to
        /// upload, while Unity's Apply copies changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>An image file as a texture: its size is read from the PNG or JPEG header.</summary>
        internal static Texture2D FromFile(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            int w = 0, h = 0;
            if (data.Length > 24 && data[0] == 0x89 && data[1] == (byte)'P')
            {
                w = BigEndian(data, 16);
                h = BigEndian(data, 20);
            }
            else if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte marker = data[i + 1];
                    int length = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        h = (data[i + 5] << 8) | data[i + 6];
                        w = (data[i + 7] << 8) | data[i + 8];
                        break;
                    }
                    i += 2 + length;
                }
            }
            if (w <= 0 || h <= 0) throw new InvalidDataException("Not a PNG or JPEG image: " + path);
            return new Texture2D(w, h) { name = Path.GetFileNameWithoutExtension(path) };
        }

        private static int BigEndian(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
    }

    public class RenderTexture : Texture
    {
        private bool created;

        /// <summary>
        /// The depth and format arguments are ignored here, while Unity's RenderTexture keeps them
        /// as its depth and format properties.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public bool Create() => created = true;
        public void Release() => created = false;
        public bool IsCreated() => created;
    }

    public class Mesh : Object
    {
        private Vector3[] meshVertices = new Vector3[0];
        private Vector2[] meshUv2 = new Vector2[0];
        internal List<string> blendShapeNames = new List<string>();

        public Vector3[] vertices { get => (Vector3[])meshVertices.Clone(); set => meshVertices = (Vector3[])value.Clone(); }
        public Vector2[] uv2 { get => (Vector2[])meshUv2.Clone(); set => meshUv2 = (Vector2[])value.Clone(); }
        public int blendShapeCount => blendShapeNames.Count;
        public string GetBlendShapeName(int shapeIndex) => blendShapeNames[shapeIndex];
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        private bool instanced;

        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public Material sharedMaterial { get => sharedMaterials.FirstOrDefault(); set => SetFirst(value); }

        // The first use of material(s) gives this renderer its own copies, as in Unity.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    sharedMaterials = sharedMaterials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                    instanced = true;
                }
                return (Material[])sharedMaterials.Clone();
            }
            set { sharedMaterials = (Material[])value.Clone(); instanced = true; }
        }

        public Material material { get => materials.FirstOrDefault(); set => SetFirst(value); }

        private void SetFirst(Material value)
        {
            Material[] all = sharedMaterials.Length == 0 ? new Material[1] : (Material[])sharedMaterials.Clone();
            all[0] = value;
            sharedMaterials = all;
        }

        internal void AfterCopy()
        {
            sharedMaterials = (Material[])sharedMaterials.Clone();
            instanced = false;
        }

        protected virtual Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;

        /// <summary>The world-space box around the mesh's vertices.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3[] points = BoundsMesh?.vertices ?? new Vector3[0];
                Matrix4x4 m = transform.localToWorldMatrix;
                if (points.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector3 lo = m.MultiplyPoint(points[0]), hi = lo;
                foreach (Vector3 p in points.Select(m.MultiplyPoint))
                {
                    lo = Vector3.Min(lo, p);
                    hi = Vector3.Max(hi, p);
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        private float[] weights = new float[0];

        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];

        protected override Mesh BoundsMesh => sharedMesh;

        public void SetBlendShapeWeight(int index, float value)
        {
            if (sharedMesh == null || index < 0 || index >= sharedMesh.blendShapeCount)
            {
                Debug.LogError("SetBlendShapeWeight: Index out of bounds (" + index + ")");
                return;
            }
            if (weights.Length < sharedMesh.blendShapeCount) Array.Resize(ref weights, sharedMesh.blendShapeCount);
            weights[index] = value;
        }

        public float GetBlendShapeWeight(int index) => index < weights.Length ? weights[index] : 0f;

        /// <summary>
        /// This stub copies the shared mesh's vertices unchanged and ignores blend shape weights
        /// and bones, while Unity's BakeMesh applies the current skinning and blend shapes.
        /// </summary>
        public void BakeMesh(Mesh mesh) => mesh.vertices = sharedMesh.vertices;
    }

    public class Camera : Behaviour
    {
        private float? fixedAspect;
        private readonly Dictionary<CameraEvent, List<CommandBuffer>> buffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public RenderTexture targetTexture { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        // The player settings' path is Forward, as in a new Unity project.
        public RenderingPath actualRenderingPath => renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath;

        public int pixelWidth => targetTexture?.width ?? Screen.width;
        public int pixelHeight => targetTexture?.height ?? Screen.height;

        public float aspect
        {
            get => fixedAspect ?? (float)pixelWidth / pixelHeight;
            set => fixedAspect = value;
        }

        public static Camera main =>
            Scene.LiveComponents().OfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy && c.tag == "MainCamera");

        private float TanHalfFov => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);

        /// <summary>Perspective projection: (0,0) is the bottom left of the view, (1,1) the top right; z is the depth.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = p.x / (p.z * TanHalfFov * aspect), y = p.y / (p.z * TanHalfFov);
            return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, p.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = position.x / pixelWidth * 2f - 1f, y = position.y / pixelHeight * 2f - 1f;
            Vector3 direction = transform.rotation * new Vector3(x * TanHalfFov * aspect, y * TanHalfFov, 1f).normalized;
            // Off-centre rays start short of the near plane here because the origin lies
            // nearClipPlane along the normalised direction. For example, (1, 0, 1) before
            // normalising starts at depth 0.3/√2 ≈ 0.21 with the default 0.3. Unity starts every
            // ray on the near plane.
            return new Ray(transform.position + direction * nearClipPlane, direction);
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!buffers.TryGetValue(evt, out List<CommandBuffer> list)) buffers[evt] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }

        public CommandBuffer[] GetCommandBuffers(CameraEvent evt) =>
            buffers.TryGetValue(evt, out List<CommandBuffer> list) ? list.ToArray() : new CommandBuffer[0];
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public LightShadows shadows { get; set; } = LightShadows.Soft;
    }

    public class LensFlare : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Canvas : Behaviour { }

    public static class Graphics
    {
        // Nothing is drawn: the stand-in keeps values, it does not render.
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
    }
}

namespace UnityEngine.Rendering
{
    public enum CameraEvent { BeforeImageEffectsOpaque = 12, AfterImageEffectsOpaque = 13 }
    public enum BuiltinRenderTextureType { CameraTarget = 2 }

    public struct RenderTargetIdentifier
    {
        private readonly string target;

        private RenderTargetIdentifier(string target) { this.target = target; }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type.ToString());
        public static implicit operator RenderTargetIdentifier(int nameId) => new RenderTargetIdentifier("#" + nameId);
        public override string ToString() => target;
    }

    /// <summary>Keeps the commands it is given, in order, as text.</summary>
    public class CommandBuffer
    {
        public string name { get; set; }
        public List<string> commands { get; } = new List<string>();

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) =>
            commands.Add($"GetTemporaryRT(#{nameID}, {width}x{height}, {depthBuffer}, {filter}, {format})");

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) => commands.Add($"Blit({source}, {dest})");

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) =>
            commands.Add($"Blit({source}, {dest}, {mat.name}, pass {pass})");

        public void ReleaseTemporaryRT(int nameID) => commands.Add($"ReleaseTemporaryRT(#{nameID})");

        public void Clear() => commands.Clear();
    }
}
