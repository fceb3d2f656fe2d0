// Stand-in for the Unity engine (UnityEngine): the player loop, Application, Time, Debug and the scene's object lifecycle.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public enum RuntimePlatform { LinuxPlayer, WindowsPlayer }

    public static class Application
    {
        private static volatile bool quitRequested;

        /// <summary>
        /// Empty until the host sets it; Unity's dataPath is read-only.
        /// </summary>
        public static string dataPath { get; set; } = "";
        /// <summary>
        /// Always LinuxPlayer, whatever the host; Unity reports the platform it runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isPlaying { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        // Callable from any thread: the player loop ends after the frame it is in.
        public static void Quit() => quitRequested = true;

        internal static bool QuitRequested { get => quitRequested; set => quitRequested = value; }
        internal static event Action quitting;
        internal static void RaiseQuitting() => quitting?.Invoke();
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        internal static float fixedTime { get; set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Debug
    {
        private static readonly object gate = new object();

        public static void Log(object message) => Write(Console.Out, message);
        public static void LogWarning(object message) => Write(Console.Out, message);
        public static void LogError(object message) => Write(Console.Error, message);
        public static void LogException(Exception exception) => Write(Console.Error, exception);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));

        private static void Write(System.IO.TextWriter writer, object message)
        {
            lock (gate) writer.WriteLine(message);
        }
    }

    /// <summary>
    /// The host's side of the player: a program or a test builds the scene, then runs frames.
    /// </summary>
    public static class PlayerLoop
    {
        private static readonly ConcurrentQueue<Action> mainThreadWork = new ConcurrentQueue<Action>();

        internal static event Action tweens;

        private static float FrameLength => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);

        /// <summary>Runs frames at Application.targetFrameRate until Application.Quit, then ends the player.</summary>
        public static void Run()
        {
            var watch = Stopwatch.StartNew();
            while (!Application.QuitRequested)
            {
                double start = watch.Elapsed.TotalSeconds;
                Frame();
                double rest = FrameLength - (watch.Elapsed.TotalSeconds - start);
                if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
            End();
        }

        /// <summary>Runs one frame of Application.targetFrameRate's length.</summary>
        public static void Frame()
        {
            // deltaTime is the nominal frame length, not the measured frame time as in Unity, so
            // under load Time.time falls behind realtimeSinceStartup.
            Time.deltaTime = FrameLength;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            while (mainThreadWork.TryDequeue(out Action work)) Scene.Guard(work);
            // Physics steps at its fixed rate: as many steps as fit in the time gone, none in some frames, several in others.
            for (; Time.fixedTime + Time.fixedDeltaTime <= Time.time; Time.fixedTime += Time.fixedDeltaTime)
                foreach (Rigidbody body in Scene.LiveComponents().OfType<Rigidbody>().Where(r => r.gameObject.activeInHierarchy)) body.Step();
            // Only Start, Update and LateUpdate are sent each frame; Unity also sends FixedUpdate
            // at each physics step.
            List<MonoBehaviour> behaviours = Scene.Running().ToList();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started && Scene.IsRunning(b)))
            {
                b.started = true;
                Scene.Invoke(b, "Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b.started && Scene.IsRunning(b))) Scene.Invoke(b, "Update");
            foreach (MonoBehaviour b in behaviours.Where(Scene.IsRunning))
                foreach (Coroutine c in b.coroutines.ToList()) Scene.Resume(b, c);
            Scene.Guard(() => tweens?.Invoke());
            foreach (MonoBehaviour b in behaviours.Where(b => b.started && Scene.IsRunning(b))) Scene.Invoke(b, "LateUpdate");
            Scene.FlushDestroy();
            Input.EndFrame();
        }

        /// <summary>Ends the player: the quit observers fire and the scene's objects are destroyed.</summary>
        public static void End()
        {
            Scene.Guard(Application.RaiseQuitting);
            foreach (GameObject root in Scene.objects.Where(o => o.transform.parent == null).ToList()) Scene.DestroyNow(root);
            Scene.FlushDestroy();
            Application.QuitRequested = false;
        }

        /// <summary>Loads a scene: its root objects become active together, then every component is awoken, in order.</summary>
        public static void LoadScene(params GameObject[] roots)
        {
            foreach (GameObject root in roots) root.SetActiveSilently(true);
            foreach (GameObject root in roots) Scene.Activate(root);
        }

        /// <summary>Marks a GameObject hierarchy as an asset (a prefab): its scripts run only in the copies Instantiate makes.</summary>
        public static GameObject MakeAsset(GameObject prefab)
        {
            prefab.isAsset = true;
            return prefab;
        }

        /// <summary>What the editor does when a value changes in the inspector: OnValidate.</summary>
        public static void Validate(MonoBehaviour behaviour) => Scene.Invoke(behaviour, "OnValidate");

        internal static void Post(Action work) => mainThreadWork.Enqueue(work);
    }

    internal static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<Component> LiveComponents() =>
            objects.ToList().Where(o => !o.destroyed && !o.InAsset).SelectMany(o => o.components.ToList()).Where(c => !c.destroyed);

        internal static IEnumerable<MonoBehaviour> Running() => LiveComponents().OfType<MonoBehaviour>().Where(b => b.awoken);

        internal static bool IsRunning(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        internal static int suspended;

        internal static void Activate(GameObject root)
        {
            if (suspended > 0 || !root.activeInHierarchy) return;
            foreach (Component c in root.GetComponentsInChildren<Component>()) Awake(c);
        }

        internal static void Awake(Component component)
        {
            if (suspended > 0) return;
            if (component is MonoBehaviour b && !b.awoken && !b.destroyed)
            {
                b.awoken = true;
                // OnEnable is never sent; Unity sends it right after Awake to an enabled
                // behaviour.
                Invoke(b, "Awake");
                if (b is UnityEngine.EventSystems.EventSystem es) UnityEngine.EventSystems.EventSystem.current = es;
            }
        }

        internal static void Invoke(MonoBehaviour b, string message)
        {
            MethodInfo method = Find(b.GetType(), message);
            // A returned IEnumerator, such as a coroutine Start, is dropped unrun; Unity starts it
            // as a coroutine.
            if (method != null) Guard(() => method.Invoke(b, null));
        }

        private static MethodInfo Find(Type type, string message)
        {
            lock (messages)
            {
                if (!messages.TryGetValue((type, message), out MethodInfo method))
                {
                    for (Type t = type; t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                        method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    messages[(type, message)] = method;
                }
                return method;
            }
        }

        // An exception in a script's callback is logged and the loop goes on, as in Unity.
        internal static void Guard(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Resume(MonoBehaviour owner, Coroutine coroutine)
        {
            if (coroutine.lastFrame == Time.frameCount) return;
            Guard(() =>
            {
                coroutine.lastFrame = Time.frameCount;
                while (coroutine.routine.Count > 0)
                {
                    if (coroutine.waitingFor is AsyncOperation op && !op.isDone) return;
                    coroutine.waitingFor = null;
                    IEnumerator top = coroutine.routine.Peek();
                    if (!top.MoveNext()) { coroutine.routine.Pop(); continue; }
                    if (top.Current is IEnumerator nested) { coroutine.routine.Push(nested); continue; }
                    coroutine.waitingFor = top.Current;
                    // Any other yielded value waits exactly one frame, whatever it is; in Unity,
                    // instructions such as WaitForSeconds set how long.
                    if (!(top.Current is AsyncOperation)) return;
                }
            });
            if (coroutine.routine.Count == 0) owner.coroutines.Remove(coroutine);
        }

        internal static void DestroyNow(Object obj)
        {
            // Destroying a Transform destroys its GameObject here; Unity refuses and logs an
            // error.
            if (obj is Transform t) obj = t.gameObject;
            if (obj is null || obj.destroyed) return;
            obj.destroyed = true;
            obj.OnDestroyed();
        }

        internal static void FlushDestroy()
        {
            while (pendingDestroy.Count > 0)
            {
                List<Object> batch = pendingDestroy.ToList();
                pendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        /// <summary>Instantiate: a copy of the whole hierarchy; references inside the copy point at the copies.</summary>
        internal static T Copy<T>(T original, Transform parent) where T : Object
        {
            GameObject source = (original as GameObject) ?? (original as Component)?.gameObject;
            // Among non-scene objects only a Material is copied; any other comes back as the same
            // object, where Unity's Instantiate clones it.
            if (source == null) return original is Material m ? (T)(Object)new Material(m) : original;
            var map = new Dictionary<Object, Object>();
            suspended++;
            GameObject copy;
            try
            {
                copy = CopyTree(source, map);
                foreach (Component c in map.Values.OfType<Component>()) Remap(c, map);
                copy.transform.SetParent(parent, false);
            }
            finally { suspended--; }
            Activate(copy);
            return original is GameObject ? (T)(Object)copy : (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(map.Count == 0 ? source.name + "(Clone)" : source.name) { tag = source.tag, layer = source.layer };
            copy.SetActiveSilently(source.activeSelf);
            map[source] = copy;
            Transform st = source.transform, ct = copy.transform;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            map[st] = ct;
            foreach (Component c in source.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                Component clone = c.CloneComponent();
                clone.gameObject = copy;
                if (clone is MonoBehaviour b) { b.awoken = false; b.started = false; b.ResetCoroutines(); }
                copy.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in st.children.ToList())
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(ct, false);
            }
            return copy;
        }

        private static void Remap(Component clone, Dictionary<Object, Object> map)
        {
            for (Type t = clone.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(clone);
                    // Only fields holding an Object or an Object array are redirected; Unity also
                    // redirects references inside serialized lists and nested serializable types.
                    if (value is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(clone, mapped);
                    else if (value is Object[] array && f.FieldType.IsArray)
                    {
                        var copy = (Object[])array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy[i] is Object e && map.TryGetValue(e, out Object m)) copy[i] = m;
                        f.SetValue(clone, copy);
                    }
                }
            }
            (clone as Renderer)?.AfterCopy();
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Kept in memory for this process only; Unity saves PlayerPrefs to disk between runs.
        /// </summary>
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static void SetString(string key, string value) { lock (strings) strings[key] = value; }
        public static string GetString(string key) { lock (strings) return strings.TryGetValue(key, out string v) ? v : ""; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; } = true;
    }

    public static class Caching
    {
        public static bool ClearCache() => true;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Always true; Unity answers by the graphics device.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }

    public static class LayerMask
    {
        // The project's layer list (ProjectSettings/TagManager): Unity's built-in layers and the "Face" layer.
        private static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Face" };

        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
    }
}
