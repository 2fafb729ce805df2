// Stand-in for UnityEngine.SceneManagement: scenes are built by builders the host registers
// (SceneManager.RegisterScene); loads and unloads take effect at the end of the frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        internal string name;
        internal int handle;
        internal bool loaded;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    [Flags]
    public enum UnloadSceneOptions
    {
        UnloadAllEmbeddedSceneObjects = 1,
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_Data;

        internal Scene(SceneData data)
        {
            m_Data = data;
        }

        public string name => m_Data?.name;

        public bool isLoaded => m_Data != null && m_Data.loaded;

        public int handle => m_Data?.handle ?? 0;

        public GameObject[] GetRootGameObjects()
        {
            if (m_Data == null) throw new ArgumentException("The scene is invalid.");
            if (!m_Data.loaded) throw new ArgumentException($"The scene is not loaded: '{m_Data.name}'");
            return m_Data.roots.FindAll(g => !g.m_Destroyed).ToArray();
        }

        public bool Equals(Scene other) => ReferenceEquals(m_Data, other.m_Data);

        public override bool Equals(object obj) => obj is Scene s && Equals(s);

        public override int GetHashCode() => handle;

        public static bool operator ==(Scene a, Scene b) => a.Equals(b);

        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);
    }

    public static class SceneManager
    {
        private enum OpKind { Load, Unload, Complete }

        private sealed class Op
        {
            public OpKind kind;
            public string name;
            public LoadSceneMode mode;
            public SceneData target;
            public AsyncOperation operation;
        }

        private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        private static readonly List<SceneData> s_Loaded = new List<SceneData>();
        private static readonly List<Op> s_Ops = new List<Op>();
        private static int s_NextHandle;
        internal static SceneData s_Active;

        // Stand-in's own: the host's builder for a scene name (what a scene file holds in Unity).
        public static void RegisterScene(string name, Action build) => s_Builders[name] = build;

        public static int sceneCount => s_Loaded.Count;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Engine.EnsureContext();
            if (sceneName == null || !s_Builders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been registered.");
                return;
            }
            s_Ops.Add(new Op { kind = OpKind.Load, name = sceneName, mode = mode });
        }

        public static Scene GetSceneByName(string name) => new Scene(s_Loaded.Find(s => s.name == name));

        public static Scene GetActiveScene() => new Scene(s_Active);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            s_Active = scene.m_Data;
            return true;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) => UnloadSceneAsync(GetSceneByName(sceneName), options);

        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            if (!scene.isLoaded)
            {
                Debug.LogError("UnloadSceneAsync: the scene to unload is invalid or not loaded.");
                return null;
            }
            // Unity refuses to unload the last loaded scene and returns null; this stub queues the
            // unload even when no other scene stays loaded.
            var op = new AsyncOperation();
            s_Ops.Add(new Op { kind = OpKind.Unload, target = scene.m_Data, operation = op });
            return op;
        }

        internal static AsyncOperation CompleteAtEndOfFrame()
        {
            var op = new AsyncOperation();
            s_Ops.Add(new Op { kind = OpKind.Complete, operation = op });
            return op;
        }

        internal static bool HasPendingOps => s_Ops.Count > 0;

        internal static void ProcessOps()
        {
            while (s_Ops.Count > 0)
            {
                var op = s_Ops[0];
                s_Ops.RemoveAt(0);
                if (op.kind == OpKind.Load) Load(op.name, op.mode);
                else if (op.kind == OpKind.Unload && op.target.loaded) Unload(op.target);
                op.operation?.Complete();
            }
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in s_Loaded.ToArray()) Unload(s);
            var data = new SceneData { name = name, handle = ++s_NextHandle, loaded = true };
            s_Loaded.Add(data);
            if (mode == LoadSceneMode.Single || s_Active == null) s_Active = data;
            var previous = Engine.s_Building;
            Engine.s_Building = data;
            Engine.BeginDefer();
            try
            {
                s_Builders[name]?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                // Awake/OnEnable of everything the builder made run now, with its fields joined.
                Engine.s_Building = previous;
                Engine.EndDefer();
            }
        }

        private static void Unload(SceneData scene)
        {
            foreach (var root in scene.roots.ToArray()) Engine.DestroyNow(root);
            scene.loaded = false;
            s_Loaded.Remove(scene);
            if (s_Active == scene) s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : null;
        }

        internal static void ResetState()
        {
            foreach (var s in s_Loaded) s.loaded = false;
            s_Loaded.Clear();
            s_Ops.Clear();
            s_Active = null;
        }
    }
}
