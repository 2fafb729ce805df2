// Stand-in for Unity's rendering types: Camera, Renderer (MeshRenderer, SkinnedMeshRenderer), Material, Shader.
// Nothing is drawn: Camera.Render only clears its target texture's viewport to the background colour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4,
    }

    public class Camera : Behaviour
    {
        internal float m_FieldOfView = 60f;
        internal int m_CullingMask = -1;
        internal Color m_BackgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0.019607844f);
        internal CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        internal Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        internal RenderTexture m_TargetTexture;

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }
        public CameraClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }

        // Normalized viewport rect; values are clamped to 0..1 as Unity does.
        public Rect rect
        {
            get => m_Rect;
            set
            {
                float x0 = Mathf.Clamp01(value.x), y0 = Mathf.Clamp01(value.y);
                float x1 = Mathf.Clamp01(value.xMax), y1 = Mathf.Clamp01(value.yMax);
                m_Rect = new Rect(x0, y0, Math.Max(0f, x1 - x0), Math.Max(0f, y1 - y0));
            }
        }

        public Rect pixelRect
        {
            get
            {
                float w = m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
                float h = m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
        }

        public void Render()
        {
            var target = m_TargetTexture;
            // With no target texture this does nothing, whereas Unity would draw to the screen;
            // Skybox clears to the background colour here because no skybox is ever drawn.
            if (target == null || m_ClearFlags == CameraClearFlags.Depth || m_ClearFlags == CameraClearFlags.Nothing) return;
            var r = pixelRect;
            target.Clear(m_BackgroundColor, Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y), Mathf.RoundToInt(r.xMax), Mathf.RoundToInt(r.yMax));
        }
    }

    public class Renderer : Component
    {
        internal bool m_Enabled = true;
        internal Bounds m_Bounds;
        internal Material[] m_Materials = new Material[0];
        // Materials this renderer made for itself through material / materials; a copy of the
        // renderer (Instantiate) makes its own again.
        [NonSerialized] internal List<Material> m_Instances;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        // World-space box; the VRM stand-in sets it from the mesh, as Unity allows since 2021.2.
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material material
        {
            get => m_Materials.Length > 0 ? Instance(0) : null;
            set
            {
                sharedMaterial = value;
                Own(value);
            }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) Instance(i);
                return (Material[])m_Materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                foreach (var m in m_Materials) Own(m);
            }
        }

        // A material assigned through material / materials counts as this renderer's own.
        private void Own(Material m)
        {
            if (m == null) return;
            if (m_Instances == null) m_Instances = new List<Material>();
            if (!m_Instances.Contains(m)) m_Instances.Add(m);
        }

        private Material Instance(int i)
        {
            var m = m_Materials[i];
            if (m == null) return null;
            if (m_Instances != null && m_Instances.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            Own(copy);
            m_Materials[i] = copy;
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        internal bool m_UpdateWhenOffscreen;

        public bool updateWhenOffscreen { get => m_UpdateWhenOffscreen; set => m_UpdateWhenOffscreen = value; }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
        private static readonly List<string> s_PropertyNames = new List<string>();

        private Shader()
        {
        }

        // Every shader the project names is taken to exist; the same name gives the same Shader.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Shaders)
            {
                if (!s_Shaders.TryGetValue(name, out var shader) || shader == null)
                {
                    shader = new Shader { name = name };
                    s_Shaders[name] = shader;
                }
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            lock (s_PropertyIds)
            {
                if (!s_PropertyIds.TryGetValue(name, out int id))
                {
                    id = s_PropertyNames.Count;
                    s_PropertyIds[name] = id;
                    s_PropertyNames.Add(name);
                }
                return id;
            }
        }
    }

    public class Material : Object
    {
        internal Shader m_Shader;
        internal Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        internal Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();
        internal List<string> m_Keywords = new List<string>();

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            m_Shader = source.m_Shader;
            m_Floats = new Dictionary<int, float>(source.m_Floats);
            m_Colors = new Dictionary<int, Color>(source.m_Colors);
            m_Keywords = new List<string>(source.m_Keywords);
            name = source.name;
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }

        /// <summary>
        /// Only properties set on this material count here, while Unity also reports every property
        /// its shader declares.
        /// </summary>
        public bool HasProperty(int nameID) => m_Floats.ContainsKey(nameID) || m_Colors.ContainsKey(nameID);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        /// <summary>
        /// A property that was never set reads 0 here, and GetColor gives transparent black, not
        /// the default value the shader declares as in Unity.
        /// </summary>
        public float GetFloat(int nameID) => m_Floats.TryGetValue(nameID, out var v) ? v : 0f;
        public void SetFloat(int nameID, float value) => m_Floats[nameID] = value;

        public Color GetColor(int nameID) => m_Colors.TryGetValue(nameID, out var c) ? c : new Color(0f, 0f, 0f, 0f);
        public void SetColor(int nameID, Color value) => m_Colors[nameID] = value;

        public void EnableKeyword(string keyword)
        {
            if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
    }
}
