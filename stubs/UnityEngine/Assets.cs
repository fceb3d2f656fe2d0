// Stand-in for the Unity engine (UnityEngine, UnityEngine.Networking): Resources, asset bundles, file downloads.
// A bundle file is the stand-in's own plain prefab description in JSON: a GameObject with "name", optional
// "position", "eulerAngles", "scale", "tag", "layer", "active", its "components" (each a "type" - an engine type or
// a project MonoBehaviour by name - with the values of its fields and properties) and its "children".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class AsyncOperation
    {
        private Action<AsyncOperation> completedHandlers;

        public bool isDone { get; private set; }

        // A handler added after the operation finished is called at once, as in Unity.
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else completedHandlers += value; }
            remove { completedHandlers -= value; }
        }

        internal void Complete()
        {
            isDone = true;
            completedHandlers?.Invoke(this);
            completedHandlers = null;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundle : Object
    {
        private readonly JObject description;
        private GameObject prefab;

        internal AssetBundle(JObject description) { this.description = description; }

        internal bool unloaded;

        /// <summary>
        /// The type argument is ignored, and the request always yields the bundle's single prefab.
        /// Unity loads only the assets of type T.
        /// </summary>
        public AssetBundleRequest LoadAllAssetsAsync<T>()
        {
            var request = new AssetBundleRequest();
            PlayerLoop.Post(() =>
            {
                if (prefab == null) prefab = PrefabFile.Build(description);
                request.asset = prefab;
                request.Complete();
            });
            return request;
        }

        /// <summary>
        /// This stub only sets a flag, and the bundle and its prefab stay usable. Unity releases
        /// the bundle and, given true, also destroys the objects loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) => unloaded = true;
    }

    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (loaded.TryGetValue((path, systemTypeInstance), out Object cached) && cached != null) return cached;
            string basePath = Path.Combine(Application.dataPath, "Resources", path);
            string file = new[] { ".json", ".txt", ".bytes", ".png", ".jpg", ".renderTexture" }.Select(e => basePath + e).FirstOrDefault(File.Exists);
            if (file == null) return null;
            Object asset = null;
            string ext = Path.GetExtension(file);
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && (ext == ".json" || ext == ".txt" || ext == ".bytes"))
                asset = new TextAsset { text = File.ReadAllText(file) };
            else if (systemTypeInstance.IsAssignableFrom(typeof(Texture2D)) && (ext == ".png" || ext == ".jpg"))
                asset = Texture2D.FromFile(file);
            else if (systemTypeInstance.IsAssignableFrom(typeof(RenderTexture)) && ext == ".renderTexture")
            {
                JObject rt = JObject.Parse(File.ReadAllText(file));
                asset = new RenderTexture((int)rt["width"], (int)rt["height"], (int)rt["depth"], RenderTextureFormat.Default);
            }
            if (asset != null) asset.name = Path.GetFileName(path);
            return loaded[(path, systemTypeInstance)] = asset;
        }
    }

    /// <summary>An old-style download (used through UniRx's ObservableWWW): a file URL, read as a texture.</summary>
    public class WWW
    {
        public string url { get; }

        internal WWW(string url) { this.url = url; }

        public Texture2D texture => Texture2D.FromFile(Networking.UnityWebRequest.LocalPath(url));
    }

    /// <summary>Builds GameObjects from the plain prefab description.</summary>
    internal static class PrefabFile
    {
        internal static GameObject Build(JObject d)
        {
            var go = new GameObject((string)d["name"] ?? "GameObject") { isAsset = true };
            go.SetActiveSilently((bool?)d["active"] ?? true);
            go.tag = (string)d["tag"] ?? go.tag;
            go.layer = (int?)d["layer"] ?? 0;
            if (d["position"] != null) go.transform.localPosition = d["position"].ToObject<Vector3>();
            if (d["eulerAngles"] != null) go.transform.localRotation = Quaternion.Euler(d["eulerAngles"].ToObject<Vector3>());
            if (d["scale"] != null) go.transform.localScale = d["scale"].ToObject<Vector3>();
            foreach (JObject c in d["components"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                Type type = FindType((string)c["type"]);
                Component component = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                foreach (JProperty p in c.Properties().Where(p => p.Name != "type")) Set(component, p.Name, p.Value);
            }
            foreach (JObject child in d["children"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                Build(child).transform.SetParent(go.transform, false);
            return go;
        }

        private static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => typeof(Component).IsAssignableFrom(t) && (t.FullName == name || t.Name == name))
            ?? throw new InvalidDataException("Unknown component type in prefab: " + name);

        private static void Set(object target, string member, JToken value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                PropertyInfo property = t.GetProperty(member, flags);
                if (property != null && property.CanWrite) { property.SetValue(target, Convert(value, property.PropertyType)); return; }
                FieldInfo field = t.GetField(member, flags);
                if (field != null) { field.SetValue(target, Convert(value, field.FieldType)); return; }
            }
            throw new InvalidDataException("No member " + member + " on " + target.GetType().Name);
        }

        private static object Convert(JToken value, Type type)
        {
            if (type == typeof(Mesh))
            {
                return new Mesh
                {
                    name = (string)value["name"] ?? "",
                    vertices = value["vertices"]?.ToObject<Vector3[]>() ?? new Vector3[0],
                    blendShapeNames = value["blendShapes"]?.ToObject<List<string>>() ?? new List<string>()
                };
            }
            if (type == typeof(Material))
            {
                var material = new Material((Shader)null) { name = (string)value["name"] ?? "" };
                if (value["color"] != null) material.color = value["color"].ToObject<Color>();
                return material;
            }
            if (type.IsArray && (type.GetElementType() == typeof(Material) || type.GetElementType() == typeof(Mesh)))
            {
                object[] items = value.Select(v => Convert(v, type.GetElementType())).ToArray();
                Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            return value.ToObject(type);
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler { }

    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        internal AssetBundle bundle;

        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.bundle;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public string url { get; }
        public DownloadHandler downloadHandler { get; private set; }
        public bool isNetworkError { get; private set; }
        /// <summary>
        /// This is always false in the stub, because only files are read. Unity sets it for HTTP
        /// response codes of 400 and above.
        /// </summary>
        public bool isHttpError => false;
        public string error { get; private set; }
        public bool disposeDownloadHandlerOnDispose { get; set; }

        internal UnityWebRequest(string url, DownloadHandler handler)
        {
            this.url = url;
            downloadHandler = handler;
        }

        /// <summary>
        /// Headers are only stored here and play no part in the read, unlike Unity, which sends
        /// them with the request.
        /// </summary>
        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>Reads the file the URL names; the operation completes in a later frame.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            PlayerLoop.Post(() =>
            {
                string path = LocalPath(url);
                if (!File.Exists(path))
                {
                    isNetworkError = true;
                    error = "Cannot connect to destination host";
                }
                else if (downloadHandler is DownloadHandlerAssetBundle handler)
                {
                    handler.bundle = new AssetBundle(JObject.Parse(File.ReadAllText(path))) { name = Path.GetFileName(path) };
                }
                operation.Complete();
            });
            return operation;
        }

        // "file:///" + an absolute path (as AssetBundleLoader builds it) still names that path.
        internal static string LocalPath(string url)
        {
            if (!url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) return url;
            return "/" + url.Substring("file:".Length).TrimStart('/');
        }

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler = null;
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => new UnityWebRequest(uri, new DownloadHandlerAssetBundle());
    }
}
