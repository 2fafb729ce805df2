// Stand-in for UniVRM's UniGLTF: the GLB container parser, the parsed glTF data, the material
// generators and the loaded model (RuntimeGltfInstance), built from the glTF JSON read with Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using VRMShaders;

namespace UniGLTF
{
    public class GltfData : IDisposable
    {
        // Stand-in's own: the source path, the JSON chunk and the buffers (buffer 0 of a GLB is its BIN chunk).
        public string TargetPath { get; private set; }
        public JObject Json { get; private set; }
        public byte[][] Buffers { get; private set; }
        private readonly Func<string, byte[]> _resolve;

        // Stand-in's own.
        public GltfData(string path, JObject json, byte[] bin)
        {
            TargetPath = path;
            Json = json;
            _resolve = uri => File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), Uri.UnescapeDataString(uri)));
            var buffers = json["buffers"] as JArray ?? new JArray();
            Buffers = buffers.Select(b => (string)b["uri"] == null ? bin : ReadUri((string)b["uri"])).ToArray();
        }

        public void Dispose()
        {
            Json = null;
            Buffers = null;
        }

        // Stand-in's own: the bytes of a bufferView.
        public ArraySegment<byte> GetBufferView(int index)
        {
            var view = Json["bufferViews"][index];
            var buffer = Buffers[(int?)view["buffer"] ?? 0] ?? throw new FormatException("bufferView " + index + " has no buffer");
            return new ArraySegment<byte>(buffer, (int?)view["byteOffset"] ?? 0, (int)view["byteLength"]);
        }

        // Stand-in's own: the encoded bytes of an image (from its bufferView or its uri).
        public byte[] GetImageBytes(int index)
        {
            var image = Json["images"][index];
            if (image["bufferView"] != null)
            {
                return GetBufferView((int)image["bufferView"]).ToArray();
            }

            return ReadUri((string)image["uri"]);
        }

        // Stand-in's own: an accessor's min and max (read from the data when the file gives none).
        public (Vector3 min, Vector3 max) GetMinMax(int index)
        {
            var accessor = Json["accessors"][index];
            var min = accessor["min"] as JArray;
            var max = accessor["max"] as JArray;
            if (min != null && max != null)
            {
                return (new Vector3((float)min[0], (float)min[1], (float)min[2]), new Vector3((float)max[0], (float)max[1], (float)max[2]));
            }

            // Float VEC3 data, as glTF requires for POSITION.
            var view = GetBufferView((int)accessor["bufferView"]);
            int stride = (int?)Json["bufferViews"][(int)accessor["bufferView"]]["byteStride"] ?? 12;
            int offset = view.Offset + ((int?)accessor["byteOffset"] ?? 0);
            var lo = new float[] { float.MaxValue, float.MaxValue, float.MaxValue };
            var hi = new float[] { float.MinValue, float.MinValue, float.MinValue };
            for (int i = 0; i < (int)accessor["count"]; i++)
            {
                for (int k = 0; k < 3; k++)
                {
                    float v = BitConverter.ToSingle(view.Array, offset + i * stride + k * 4);
                    lo[k] = Math.Min(lo[k], v);
                    hi[k] = Math.Max(hi[k], v);
                }
            }

            return (new Vector3(lo[0], lo[1], lo[2]), new Vector3(hi[0], hi[1], hi[2]));
        }

        private byte[] ReadUri(string uri)
        {
            if (uri == null)
            {
                throw new FormatException("missing uri");
            }

            return uri.StartsWith("data:") ? Convert.FromBase64String(uri.Substring(uri.IndexOf(',') + 1)) : _resolve(uri);
        }

        // Stand-in's own: reads a .glb/.vrm.
        public static GltfData ReadFile(string path)
        {
            var bytes = File.ReadAllBytes(path);
            return new GlbLowLevelParser(path, bytes).Parse();
        }
    }

    public class GlbLowLevelParser
    {
        private readonly string _path;
        private readonly byte[] _bytes;

        public GlbLowLevelParser(string path, byte[] bytes)
        {
            _path = path;
            _bytes = bytes;
        }

        // A GLB is a 12-byte header ("glTF", version 2, length), a JSON chunk and an optional BIN chunk.
        public GltfData Parse()
        {
            var b = _bytes;
            if (b == null || b.Length < 20 || Encoding.ASCII.GetString(b, 0, 4) != "glTF")
            {
                throw new FormatException("not a GLB file: " + _path);
            }

            if (BitConverter.ToUInt32(b, 4) != 2)
            {
                throw new FormatException("unsupported GLB version " + BitConverter.ToUInt32(b, 4) + ": " + _path);
            }

            long length = BitConverter.ToUInt32(b, 8);
            if (length > b.Length)
            {
                throw new FormatException("truncated GLB file: " + _path);
            }

            JObject json = null;
            byte[] bin = null;
            for (long pos = 12; pos + 8 <= length;)
            {
                long size = BitConverter.ToUInt32(b, (int)pos);
                var type = Encoding.ASCII.GetString(b, (int)pos + 4, 4);
                if (pos + 8 + size > length)
                {
                    throw new FormatException("GLB chunk past the end: " + _path);
                }

                if (type == "JSON" && json == null)
                {
                    json = JObject.Parse(Encoding.UTF8.GetString(b, (int)pos + 8, (int)size));
                }
                else if (type == "BIN\0" && bin == null)
                {
                    bin = new byte[size];
                    Array.Copy(b, pos + 8, bin, 0, size);
                }
                else if (json == null)
                {
                    throw new FormatException("GLB must start with a JSON chunk: " + _path);
                }

                pos += 8 + size;
            }

            var version = (string)json?["asset"]?["version"];
            if (version == null || !version.StartsWith("2."))
            {
                throw new FormatException("not a glTF 2.0 asset: " + _path);
            }

            return new GltfData(_path, json, bin);
        }
    }

    public interface IMaterialDescriptorGenerator
    {
        // Stand-in's own: the material for glTF material index (-1 when a primitive names none).
        Material CreateMaterial(GltfData data, int index);
    }

    // glTF PBR material on the built-in pipeline's Standard shader.
    public class GltfMaterialDescriptorGenerator : IMaterialDescriptorGenerator
    {
        protected virtual string ShaderName => "Standard";
        protected virtual string ColorName => "_Color";
        protected virtual string SmoothnessName => "_Glossiness";

        /// <summary>
        /// Only the base color, metallic and roughness factors are read here. Textures, alpha mode,
        /// emission and double-sidedness are ignored, while UniGLTF's import applies them too.
        /// </summary>
        public virtual Material CreateMaterial(GltfData data, int index)
        {
            var src = index >= 0 ? data.Json["materials"]?[index] : null;
            var material = new Material(Shader.Find(ShaderName));
            material.name = (string)src?["name"] ?? "material" + index;
            var pbr = src?["pbrMetallicRoughness"];
            var color = pbr?["baseColorFactor"] as JArray;
            material.SetColor(Shader.PropertyToID(ColorName), color == null ? Color.white
                : new Color((float)color[0], (float)color[1], (float)color[2], (float)color[3]));
            material.SetFloat(Shader.PropertyToID("_Metallic"), (float?)pbr?["metallicFactor"] ?? 1f);
            material.SetFloat(Shader.PropertyToID(SmoothnessName), 1f - ((float?)pbr?["roughnessFactor"] ?? 1f));
            return material;
        }
    }

    public class GltfUrpMaterialDescriptorGenerator : GltfMaterialDescriptorGenerator
    {
        protected override string ShaderName => "Universal Render Pipeline/Lit";
        protected override string ColorName => "_BaseColor";
        protected override string SmoothnessName => "_Smoothness";
    }

    /// <summary>
    /// Only Root, EnableUpdateWhenOffscreen and ShowMeshes exist here. UniGLTF's
    /// RuntimeGltfInstance also keeps the loaded meshes, materials and textures, and destroys them
    /// in Dispose.
    /// </summary>
    public class RuntimeGltfInstance : MonoBehaviour
    {
        public GameObject Root => gameObject;

        // Skinned meshes keep their bounds up to date even when off screen.
        public void EnableUpdateWhenOffscreen()
        {
            foreach (var renderer in GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                renderer.updateWhenOffscreen = true;
            }
        }

        // The renderers are built hidden; this shows them.
        public void ShowMeshes()
        {
            foreach (var renderer in GetComponentsInChildren<Renderer>())
            {
                renderer.enabled = true;
            }
        }
    }

    public static class GltfUtility
    {
        // Reads a .glb and builds the model; completes on a later frame.
        public static async Task<RuntimeGltfInstance> LoadAsync(string path, IAwaitCaller awaitCaller = null, IMaterialDescriptorGenerator materialGenerator = null)
        {
            await Task.Yield();
            using (var data = GltfData.ReadFile(path))
            {
                await (awaitCaller ?? new ImmediateCaller()).NextFrame();
                var root = GltfModelBuilder.Build(data, Path.GetFileNameWithoutExtension(path), materialGenerator ?? new GltfMaterialDescriptorGenerator(), out _);
                return root.GetComponent<RuntimeGltfInstance>();
            }
        }
    }

    // Stand-in's own: builds the GameObject tree of a glTF scene. glTF is right-handed and Unity
    // left-handed: X is flipped, positions (-x, y, z) and rotations (x, -y, -z, w).
    internal static class GltfModelBuilder
    {
        public static Vector3 Flip(JToken v) => new Vector3(-(float)v[0], (float)v[1], (float)v[2]);

        public static GameObject Build(GltfData data, string name, IMaterialDescriptorGenerator generator, out Transform[] nodes)
        {
            var json = data.Json;
            var jnodes = json["nodes"] as JArray ?? new JArray();
            var root = new GameObject(name);
            root.AddComponent<RuntimeGltfInstance>();
            nodes = new Transform[jnodes.Count];
            var parents = Enumerable.Repeat(-1, jnodes.Count).ToArray();
            var local = new (Vector3 t, Quaternion r, Vector3 s)[jnodes.Count];
            for (int i = 0; i < jnodes.Count; i++)
            {
                nodes[i] = new GameObject((string)jnodes[i]["name"] ?? "node" + i).transform;
                local[i] = LocalTrs(jnodes[i]);
                foreach (var child in jnodes[i]["children"] ?? new JArray())
                {
                    parents[(int)child] = i;
                }
            }

            for (int i = 0; i < jnodes.Count; i++)
            {
                nodes[i].SetParent(parents[i] >= 0 ? nodes[parents[i]] : root.transform, false);
                nodes[i].localPosition = local[i].t;
                nodes[i].localRotation = local[i].r;
                nodes[i].localScale = local[i].s;
            }

            var materials = new Dictionary<int, Material>();
            for (int i = 0; i < jnodes.Count; i++)
            {
                if (jnodes[i]["mesh"] != null)
                {
                    AddRenderer(data, jnodes[i], nodes[i].gameObject, generator, materials, p => ToRoot(i, p, parents, local));
                }
            }

            return root;
        }

        private static (Vector3, Quaternion, Vector3) LocalTrs(JToken node)
        {
            var t = node["translation"] as JArray;
            var r = node["rotation"] as JArray;
            var s = node["scale"] as JArray;
            var m = node["matrix"] as JArray;
            if (m != null && t == null && r == null && s == null)
            {
                // Column-major TRS matrix: translation in the last column, scale the column lengths.
                Func<int, float> e = k => (float)m[k];
                var sc = new Vector3(Len(e(0), e(1), e(2)), Len(e(4), e(5), e(6)), Len(e(8), e(9), e(10)));
                float m00 = e(0) / sc.x, m10 = e(1) / sc.x, m20 = e(2) / sc.x, m01 = e(4) / sc.y, m11 = e(5) / sc.y,
                    m21 = e(6) / sc.y, m02 = e(8) / sc.z, m12 = e(9) / sc.z, m22 = e(10) / sc.z;
                float qw = (float)Math.Sqrt(Math.Max(0, 1 + m00 + m11 + m22)) / 2, qx = (float)Math.Sqrt(Math.Max(0, 1 + m00 - m11 - m22)) / 2;
                float qy = (float)Math.Sqrt(Math.Max(0, 1 - m00 + m11 - m22)) / 2, qz = (float)Math.Sqrt(Math.Max(0, 1 - m00 - m11 + m22)) / 2;
                qx = Math.Abs(qx) * Math.Sign(m21 - m12);
                qy = Math.Abs(qy) * Math.Sign(m02 - m20);
                qz = Math.Abs(qz) * Math.Sign(m10 - m01);
                return (new Vector3(-e(12), e(13), e(14)), new Quaternion(qx, -qy, -qz, qw), sc);
            }

            return (t != null ? Flip(t) : new Vector3(0, 0, 0),
                r != null ? new Quaternion((float)r[0], -(float)r[1], -(float)r[2], (float)r[3]) : new Quaternion(0, 0, 0, 1),
                s != null ? new Vector3((float)s[0], (float)s[1], (float)s[2]) : new Vector3(1, 1, 1));
        }

        private static float Len(float x, float y, float z) => (float)Math.Sqrt(x * x + y * y + z * z);

        // A point in node i's space, placed in the model root's space by the nodes' TRS.
        private static Vector3 ToRoot(int i, Vector3 p, int[] parents, (Vector3 t, Quaternion r, Vector3 s)[] local)
        {
            for (; i >= 0; i = parents[i])
            {
                p = local[i].t + local[i].r * new Vector3(p.x * local[i].s.x, p.y * local[i].s.y, p.z * local[i].s.z);
            }

            return p;
        }

        // A SkinnedMeshRenderer for a skinned or morphing mesh, else a MeshRenderer; its bounds
        // encloses the POSITION min/max boxes of the primitives, in world space. Built hidden.
        private static void AddRenderer(GltfData data, JToken node, GameObject go, IMaterialDescriptorGenerator generator,
            Dictionary<int, Material> materials, Func<Vector3, Vector3> toWorld)
        {
            var mesh = data.Json["meshes"][(int)node["mesh"]];
            var primitives = mesh["primitives"] as JArray ?? new JArray();
            bool skinned = node["skin"] != null || primitives.Any(p => p["targets"] != null);
            // The renderer gets no mesh, MeshFilter, bones or blend shapes here, so it carries
            // only materials and bounds. UniGLTF builds the Mesh and the skin from the accessors.
            Renderer renderer = skinned ? (Renderer)go.AddComponent<SkinnedMeshRenderer>() : go.AddComponent<MeshRenderer>();
            var mats = new List<Material>();
            var lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var hi = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach (var primitive in primitives)
            {
                int index = (int?)primitive["material"] ?? -1;
                if (!materials.TryGetValue(index, out var material))
                {
                    materials[index] = material = generator.CreateMaterial(data, index);
                }

                mats.Add(material);
                if (primitive["attributes"]?["POSITION"] == null)
                {
                    continue;
                }

                var (min, max) = data.GetMinMax((int)primitive["attributes"]["POSITION"]);
                for (int c = 0; c < 8; c++)
                {
                    // The corner in Unity's space: x is flipped, so glTF max.x becomes the low side.
                    var w = toWorld(new Vector3((c & 1) == 0 ? -min.x : -max.x, (c & 2) == 0 ? min.y : max.y, (c & 4) == 0 ? min.z : max.z));
                    lo = new Vector3(Math.Min(lo.x, w.x), Math.Min(lo.y, w.y), Math.Min(lo.z, w.z));
                    hi = new Vector3(Math.Max(hi.x, w.x), Math.Max(hi.y, w.y), Math.Max(hi.z, w.z));
                }
            }

            renderer.sharedMaterials = mats.ToArray();
            if (lo.x <= hi.x)
            {
                var bounds = new Bounds();
                bounds.SetMinMax(lo, hi);
                renderer.bounds = bounds;
            }

            renderer.enabled = false;
        }
    }
}
