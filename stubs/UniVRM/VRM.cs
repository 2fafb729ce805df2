// Stand-in for UniVRM's VRM namespace (VRM 0.x): the meta reader, the model loader and the
// runtime components (blend shape proxy, look-at head, blinker, spring bones and their colliders).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UniGLTF;
using UnityEngine;
using VRMShaders;

namespace VRM
{
    public enum UssageLicense
    {
        Disallow,
        Allow,
    }

    public enum AllowedUser
    {
        OnlyAuthor,
        ExplicitlyLicensedPerson,
        Everyone,
    }

    public enum LicenseType
    {
        Redistribution_Prohibited,
        CC0,
        CC_BY,
        CC_BY_NC,
        CC_BY_SA,
        CC_BY_NC_SA,
        CC_BY_ND,
        CC_BY_NC_ND,
        Other,
    }

    /// <summary>
    /// Only five presets exist here, with Blink as the first value. UniVRM's enum starts with
    /// Unknown and Neutral, and also has the vowels, the look directions and the one-eye blinks.
    /// </summary>
    public enum BlendShapePreset
    {
        Blink, Joy, Angry, Sorrow, Fun,
    }

    public enum UpdateType
    {
        LateUpdate,
    }

    public class VRMMetaObject
    {
        public string Title;
        public string Version;
        public string Author;
        public string ContactInformation;
        public string Reference;
        public Texture2D Thumbnail;
        public AllowedUser AllowedUser;
        public UssageLicense ViolentUssage;
        public UssageLicense SexualUssage;
        public UssageLicense CommercialUssage;
        public string OtherPermissionUrl;
        public LicenseType LicenseType;
        public string OtherLicenseUrl;
    }

    public class glTF_VRM_extensions
    {
        // Stand-in's own: the glTF's extensions.VRM object.
        public JObject Json;

        public glTF_VRM_extensions(JObject json)
        {
            Json = json;
        }
    }

    public class VRMData
    {
        // Stand-in's own: the parsed glTF and its VRM extension.
        public GltfData Data { get; private set; }
        public glTF_VRM_extensions VrmExtension { get; private set; }

        public VRMData(GltfData data)
        {
            var vrm = data.Json?["extensions"]?["VRM"] as JObject;
            if (vrm == null)
            {
                throw new FormatException("not a VRM 0.x model (no extensions.VRM): " + data.TargetPath);
            }

            Data = data;
            VrmExtension = new glTF_VRM_extensions(vrm);
        }
    }

    public class VRMImporterContext : IDisposable
    {
        private VRMData _data;

        public VRMImporterContext(VRMData data)
        {
            _data = data;
        }

        // The thumbnail is decoded whatever the argument: the project reads it after ReadMeta(false).
        public VRMMetaObject ReadMeta(bool createThumbnail = false)
        {
            // UniVRM leaves Thumbnail null when createThumbnail is false. Here the texture is
            // always loaded whenever meta.texture resolves to an image.
            var meta = _data.VrmExtension.Json["meta"] ?? new JObject();
            return new VRMMetaObject
            {
                Title = (string)meta["title"] ?? "",
                Version = (string)meta["version"] ?? "",
                Author = (string)meta["author"] ?? "",
                ContactInformation = (string)meta["contactInformation"] ?? "",
                Reference = (string)meta["reference"] ?? "",
                AllowedUser = Parse(meta["allowedUserName"], AllowedUser.OnlyAuthor),
                ViolentUssage = Parse(meta["violentUssageName"], UssageLicense.Disallow),
                SexualUssage = Parse(meta["sexualUssageName"], UssageLicense.Disallow),
                CommercialUssage = Parse(meta["commercialUssageName"], UssageLicense.Disallow),
                OtherPermissionUrl = (string)meta["otherPermissionUrl"] ?? "",
                LicenseType = Parse(meta["licenseName"], LicenseType.Redistribution_Prohibited),
                OtherLicenseUrl = (string)meta["otherLicenseUrl"] ?? "",
                Thumbnail = LoadThumbnail((int?)meta["texture"] ?? -1),
            };
        }

        public void Dispose()
        {
            _data = null;
        }

        private static T Parse<T>(JToken value, T fallback) where T : struct
        {
            return Enum.TryParse((string)value ?? "", true, out T result) && Enum.IsDefined(typeof(T), result) ? result : fallback;
        }

        // meta.texture → textures[].source → images[] → its bytes (bufferView in the BIN chunk).
        private Texture2D LoadThumbnail(int textureIndex)
        {
            var json = _data.Data.Json;
            var source = textureIndex >= 0 ? (int?)json["textures"]?[textureIndex]?["source"] : null;
            if (source == null || json["images"]?[source.Value] == null)
            {
                return null;
            }

            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!texture.LoadImage(_data.Data.GetImageBytes(source.Value)))
            {
                UnityEngine.Object.Destroy(texture);
                return null;
            }

            texture.name = (string)json["images"][source.Value]["name"] ?? "thumbnail";
            return texture;
        }
    }

    // MToon and the other VRM shaders from extensions.VRM.materialProperties; glTF PBR otherwise.
    public class VRMMaterialDescriptorGenerator : IMaterialDescriptorGenerator
    {
        private readonly glTF_VRM_extensions _vrm;
        protected virtual IMaterialDescriptorGenerator Fallback => new GltfMaterialDescriptorGenerator();

        public VRMMaterialDescriptorGenerator(glTF_VRM_extensions vrm)
        {
            _vrm = vrm;
        }

        public Material CreateMaterial(GltfData data, int index)
        {
            var props = index >= 0 ? _vrm?.Json["materialProperties"]?[index] : null;
            if (props == null || (string)props["shader"] == null || (string)props["shader"] == "VRM_USE_GLTFSHADER")
            {
                return Fallback.CreateMaterial(data, index);
            }

            // Only the float, vector and keyword entries of materialProperties are applied.
            // UniVRM's importer also applies its textures, render queue and tags.
            var material = new Material(Shader.Find((string)props["shader"]));
            material.name = (string)props["name"] ?? "material" + index;
            foreach (var p in (props["floatProperties"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                material.SetFloat(Shader.PropertyToID(p.Name), (float)p.Value);
            }

            foreach (var p in (props["vectorProperties"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                var v = (JArray)p.Value;
                material.SetColor(Shader.PropertyToID(p.Name), new Color((float)v[0], (float)v[1], (float)v[2], v.Count > 3 ? (float)v[3] : 1f));
            }

            foreach (var p in (props["keywordMap"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                if ((bool)p.Value)
                {
                    material.EnableKeyword(p.Name);
                }
            }

            return material;
        }
    }

    public class VRMUrpMaterialDescriptorGenerator : VRMMaterialDescriptorGenerator
    {
        protected override IMaterialDescriptorGenerator Fallback => new GltfUrpMaterialDescriptorGenerator();

        public VRMUrpMaterialDescriptorGenerator(glTF_VRM_extensions vrm) : base(vrm)
        {
        }
    }

    public static class VrmUtility
    {
        public delegate IMaterialDescriptorGenerator MaterialGeneratorCallback(glTF_VRM_extensions vrm);

        // Reads the .vrm and builds the model; completes on a later frame, resuming on the frame loop.
        public static async Task<RuntimeGltfInstance> LoadAsync(string path, IAwaitCaller awaitCaller = null, MaterialGeneratorCallback materialGeneratorCallback = null)
        {
            await Task.Yield();
            using (var data = new GlbLowLevelParser(path, File.ReadAllBytes(path)).Parse())
            {
                var vrm = new VRMData(data).VrmExtension;
                await (awaitCaller ?? new ImmediateCaller()).NextFrame();
                var generator = materialGeneratorCallback?.Invoke(vrm) ?? new VRMMaterialDescriptorGenerator(vrm);
                var root = GltfModelBuilder.Build(data, Path.GetFileNameWithoutExtension(path), generator, out var nodes);
                Setup(root, vrm.Json, nodes);
                return root.GetComponent<RuntimeGltfInstance>();
            }
        }

        private static Vector3 Vec(JToken v)
        {
            return v == null ? new Vector3(0, 0, 0) : new Vector3(-((float?)v["x"] ?? 0), (float?)v["y"] ?? 0, (float?)v["z"] ?? 0);
        }

        private static Transform Node(Transform[] nodes, JToken index)
        {
            int i = (int?)index ?? -1;
            return i >= 0 && i < nodes.Length ? nodes[i] : null;
        }

        private static void Setup(GameObject root, JObject vrm, Transform[] nodes)
        {
            var bones = new Dictionary<HumanBodyBones, Transform>();
            foreach (var bone in vrm["humanoid"]?["humanBones"] ?? new JArray())
            {
                var t = Node(nodes, bone["node"]);
                if (t != null && Enum.TryParse((string)bone["bone"] ?? "", true, out HumanBodyBones key))
                {
                    bones[key] = t;
                }
            }

            // Only an Animator, the blend shape proxy, the look-at head and the spring bones are
            // added here. UniVRM's loader also adds VRMMeta, VRMFirstPerson and a humanoid Avatar,
            // and fills the proxy's blend shape clips from the file.
            root.AddComponent<Animator>().SetBoneMap(bones);
            root.AddComponent<VRMBlendShapeProxy>();
            root.AddComponent<VRMLookAtHead>();

            var secondary = vrm["secondaryAnimation"];
            var groups = new List<VRMSpringBoneColliderGroup>();
            foreach (var g in secondary?["colliderGroups"] ?? new JArray())
            {
                var t = Node(nodes, g["node"]);
                var group = t != null ? t.gameObject.AddComponent<VRMSpringBoneColliderGroup>() : null;
                if (group != null)
                {
                    group.Colliders = (g["colliders"] ?? new JArray()).Select(c => new VRMSpringBoneColliderGroup.SphereCollider
                    {
                        Offset = Vec(c["offset"]),
                        Radius = (float?)c["radius"] ?? 0.1f,
                    }).ToArray();
                }

                groups.Add(group);
            }

            var holder = new GameObject("secondary");
            holder.transform.SetParent(root.transform, false);
            foreach (var g in secondary?["boneGroups"] ?? new JArray())
            {
                var spring = holder.AddComponent<VRMSpringBone>();
                spring.StiffnessForce = (float?)g["stiffiness"] ?? 1f;
                spring.GravityPower = (float?)g["gravityPower"] ?? 0f;
                spring.GravityDir = g["gravityDir"] != null ? Vec(g["gravityDir"]) : new Vector3(0, -1, 0);
                spring.DragForce = (float?)g["dragForce"] ?? 0.4f;
                spring.HitRadius = (float?)g["hitRadius"] ?? 0.02f;
                spring.RootBones = (g["bones"] ?? new JArray()).Select(b => Node(nodes, b)).Where(t => t != null).ToList();
                spring.ColliderGroups = (g["colliderGroups"] ?? new JArray()).Select(i => (int)i)
                    .Where(i => i >= 0 && i < groups.Count && groups[i] != null).Select(i => groups[i]).ToArray();
                spring.Setup(true);
            }
        }
    }

    [Serializable]
    public struct BlendShapeKey : IEquatable<BlendShapeKey>
    {
        // Stand-in's own: the clip's preset; keys compare by preset.
        public readonly BlendShapePreset Preset;

        public BlendShapeKey(BlendShapePreset preset)
        {
            Preset = preset;
        }

        public static BlendShapeKey CreateFromPreset(BlendShapePreset preset)
        {
            return new BlendShapeKey(preset);
        }

        /// <summary>
        /// UniVRM's key also carries a Name, which is what tells custom clips apart. Here every key
        /// with the same preset is equal.
        /// </summary>
        public bool Equals(BlendShapeKey other) => Preset == other.Preset;
        public override bool Equals(object obj) => obj is BlendShapeKey k && Equals(k);
        public override int GetHashCode() => (int)Preset;
    }

    // Keeps a weight per blend shape clip. The stand-in's meshes hold no morph targets, so values
    // take effect as they are set and Apply has nothing left to write.
    public class VRMBlendShapeProxy : MonoBehaviour
    {
        // Private, so not serialized: an Instantiate copy starts with values of its own.
        private readonly Dictionary<BlendShapeKey, float> _values = new Dictionary<BlendShapeKey, float>();

        public void ImmediatelySetValue(BlendShapeKey key, float value)
        {
            _values[key] = value;
        }

        // Stand-in's own: the clip's current weight (0 when never set).
        public float GetValue(BlendShapeKey key)
        {
            return _values.TryGetValue(key, out var value) ? value : 0f;
        }

        public void Apply()
        {
        }
    }

    /// <summary>
    /// This component has no update code here, so setting Target turns neither head nor eyes. In
    /// UniVRM it tracks Target each frame to drive the eye look direction.
    /// </summary>
    public class VRMLookAtHead : MonoBehaviour
    {
        public Transform Target;
        public UpdateType UpdateType;
    }

    /// <summary>
    /// This Blinker has an empty body, so nothing ever blinks. UniVRM's Blinker periodically drives
    /// the Blink clip through the model's VRMBlendShapeProxy.
    /// </summary>
    public class Blinker : MonoBehaviour
    {
    }

    public class VRMSpringBoneColliderGroup : MonoBehaviour
    {
        [Serializable]
        public class SphereCollider
        {
            public Vector3 Offset;
            public float Radius;
        }

        public SphereCollider[] Colliders;
    }

    // Swings the bone chains under RootBones each LateUpdate (Verlet: inertia less drag, a pull
    // back to the rest pose, gravity) and keeps their tips out of the collider groups' spheres.
    public class VRMSpringBone : MonoBehaviour
    {
        // Stand-in's own: the VRM bone group's settings.
        public float StiffnessForce;
        public float GravityPower;
        public Vector3 GravityDir;
        public float DragForce;
        public float HitRadius;
        public List<Transform> RootBones;
        public VRMSpringBoneColliderGroup[] ColliderGroups;

        private class Joint
        {
            public Transform Bone;
            public Quaternion Rest;
            public Vector3 Axis;
            public float Length;
            public Vector3 Current;
            public Vector3 Prev;
        }

        // Private, so not serialized: an Instantiate copy sets itself up from its own bones.
        private List<Joint> _joints;

        // Puts the chains back in their rest pose and stops their motion; force takes the current
        // pose as the new rest pose.
        public void Setup(bool force = false)
        {
            foreach (var j in _joints != null && !force ? _joints.Where(j => j.Bone != null) : Enumerable.Empty<Joint>())
            {
                j.Bone.localRotation = j.Rest;
            }

            _joints = new List<Joint>();
            foreach (var bone in (RootBones ?? new List<Transform>()).Where(b => b != null))
            {
                Collect(bone, _joints);
            }
        }

        private static void Collect(Transform bone, List<Joint> joints)
        {
            // A bone's tail is its first child, or 7 cm on along its own direction at a chain's end.
            var axis = bone.childCount > 0 ? bone.GetChild(0).localPosition : bone.localPosition;
            if (axis.magnitude < 1e-6f)
            {
                axis = new Vector3(0, 1, 0);
            }

            var tail = bone.childCount > 0 ? bone.GetChild(0).position : bone.position + bone.rotation * axis.normalized * 0.07f;
            joints.Add(new Joint
            {
                Bone = bone, Rest = bone.localRotation, Axis = axis.normalized,
                Length = (tail - bone.position).magnitude, Current = tail, Prev = tail,
            });
            for (int i = 0; i < bone.childCount; i++)
            {
                Collect(bone.GetChild(i), joints);
            }
        }

        private void LateUpdate()
        {
            if (_joints == null)
            {
                Setup(true);
            }

            float dt = Time.deltaTime;
            foreach (var j in _joints.Where(j => j.Bone != null && j.Length > 0))
            {
                var parent = j.Bone.parent != null ? j.Bone.parent.rotation : Quaternion.identity;
                var head = j.Bone.position;
                var rest = parent * j.Rest * j.Axis;
                var next = j.Current + (j.Current - j.Prev) * (1f - DragForce) + rest * (StiffnessForce * dt) + GravityDir * (GravityPower * dt);
                next = head + (next - head).normalized * j.Length;
                foreach (var group in (ColliderGroups ?? new VRMSpringBoneColliderGroup[0]).Where(g => g != null))
                {
                    foreach (var c in group.Colliders ?? new VRMSpringBoneColliderGroup.SphereCollider[0])
                    {
                        var center = group.transform.position + group.transform.rotation * c.Offset;
                        float r = HitRadius + c.Radius;
                        if ((next - center).magnitude < r)
                        {
                            next = center + (next - center).normalized * r;
                            next = head + (next - head).normalized * j.Length;
                        }
                    }
                }

                j.Prev = j.Current;
                j.Current = next;
                j.Bone.rotation = FromTo(rest, next - head) * parent * j.Rest;
            }
        }

        private static Quaternion FromTo(Vector3 from, Vector3 to)
        {
            var a = from.normalized;
            var b = to.normalized;
            var axis = Vector3.Cross(a, b);
            float dot = Vector3.Dot(a, b);
            if (axis.magnitude < 1e-6f)
            {
                return dot > 0 ? Quaternion.identity : Quaternion.AngleAxis(180f, Math.Abs(a.x) < 0.9f ? Vector3.Cross(a, Vector3.right) : Vector3.Cross(a, Vector3.up));
            }

            return Quaternion.AngleAxis((float)(Math.Atan2(axis.magnitude, dot) * 180 / Math.PI), axis.normalized);
        }
    }
}
