// Stand-in for Unity's animation types: RuntimeAnimatorController, AnimatorOverrideController, AnimationClip,
// Animation, Animator, AnimatorStateInfo, HumanBodyBones. The animator is plain: parameters, speed, the
// current state's hash and the humanoid bone map; no clip is evaluated.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public AnimationClip()
        {
        }
    }

    public class RuntimeAnimatorController : Object
    {
        internal AnimationClip[] m_Clips = new AnimationClip[0];

        // Stand-in's own: the host builds a blank controller (the real one is missing art); clips optional.
        public RuntimeAnimatorController(params AnimationClip[] clips)
        {
            m_Clips = clips == null ? new AnimationClip[0] : (AnimationClip[])clips.Clone();
        }

        public virtual AnimationClip[] animationClips => (AnimationClip[])m_Clips.Clone();
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        internal RuntimeAnimatorController m_Controller;
        internal Dictionary<AnimationClip, AnimationClip> m_Overrides = new Dictionary<AnimationClip, AnimationClip>();

        public AnimatorOverrideController()
        {
        }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set
            {
                m_Controller = value;
                m_Overrides.Clear();
            }
        }

        private AnimationClip[] Originals => m_Controller == null ? new AnimationClip[0] : m_Controller.animationClips;

        public int overridesCount => Originals.Length;

        public AnimationClip this[AnimationClip originalClip]
        {
            get => originalClip != null && m_Overrides.TryGetValue(originalClip, out var c) ? c : null;
            set
            {
                if (originalClip == null || Array.IndexOf(Originals, originalClip) < 0) return;
                if (value == null) m_Overrides.Remove(originalClip);
                else m_Overrides[originalClip] = value;
            }
        }

        public AnimationClip this[string name]
        {
            get => this[Array.Find(Originals, c => c != null && c.name == name)];
            set => this[Array.Find(Originals, c => c != null && c.name == name)] = value;
        }

        public override AnimationClip[] animationClips
        {
            get
            {
                var clips = Originals;
                for (int i = 0; i < clips.Length; i++) clips[i] = this[clips[i]] ?? clips[i];
                return clips;
            }
        }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            if (overrides == null) throw new ArgumentNullException(nameof(overrides));
            overrides.Clear();
            foreach (var clip in Originals) overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(clip, this[clip]));
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            if (overrides == null) throw new ArgumentNullException(nameof(overrides));
            foreach (var pair in overrides) this[pair.Key] = pair.Value;
        }
    }

    public class Animation : Behaviour
    {
        internal AnimationClip m_Clip;
        [NonSerialized] internal AnimationClip m_Playing;

        public AnimationClip clip { get => m_Clip; set => m_Clip = value; }
        public bool isPlaying => m_Playing != null && enabled;

        public bool Play() => m_Clip != null && Play(m_Clip.name);

        public bool Play(string animation)
        {
            if (m_Clip == null || m_Clip.name != animation) return false;
            m_Playing = m_Clip;
            return true;
        }

        public void Stop() => m_Playing = null;
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;

        public int shortNameHash => m_Hash;
        public int fullPathHash => m_Hash;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => m_Speed;
        public bool IsName(string name) => Animator.StringToHash(name) == m_Hash;
    }

    public class Animator : Behaviour
    {
        internal RuntimeAnimatorController m_Controller;
        internal float m_Speed = 1f;
        internal Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        internal Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        internal Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        internal int m_StateHash;
        internal float m_StateTime;
        internal Dictionary<HumanBodyBones, Transform> m_Bones = new Dictionary<HumanBodyBones, Transform>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set
            {
                // Binding a controller starts it over: default state, parameters cleared.
                m_Controller = value;
                m_Floats.Clear();
                m_Ints.Clear();
                m_Bools.Clear();
                m_StateHash = 0;
                m_StateTime = 0f;
            }
        }

        public float speed { get => m_Speed; set => m_Speed = value; }
        public bool isHuman => m_Bones.Count > 0;
        public bool hasBoundPlayables => m_Controller != null;

        // Stand-in's own: the VRM stand-in hands over the humanoid bones it read from the model.
        public void SetBoneMap(IDictionary<HumanBodyBones, Transform> map)
        {
            m_Bones = map == null ? new Dictionary<HumanBodyBones, Transform>() : new Dictionary<HumanBodyBones, Transform>(map);
        }

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (humanBoneId < 0 || humanBoneId >= HumanBodyBones.LastBone)
                throw new IndexOutOfRangeException("humanBoneId must be between 0 and " + HumanBodyBones.LastBone);
            return m_Bones.TryGetValue(humanBoneId, out var t) && t != null ? t : null;
        }

        // Unity's hash of a name: CRC-32 of its UTF-8 bytes.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => m_Ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => m_Ints.TryGetValue(id, out var v) ? v : 0;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => m_Bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Bools.TryGetValue(id, out var v) && v;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => m_Bools[id] = true;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => m_Bools[id] = false;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            m_StateHash = stateNameHash;
            if (!float.IsNegativeInfinity(normalizedTime)) m_StateTime = normalizedTime;
        }

        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity) =>
            PlayInFixedTime(StringToHash(stateName), layer, fixedTime);

        // No clip is evaluated, so the state's length is taken as one second and fixed time equals normalized time.
        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity)
        {
            m_StateHash = stateNameHash;
            if (!float.IsNegativeInfinity(fixedTime)) m_StateTime = fixedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { m_Hash = m_StateHash, m_NormalizedTime = m_StateTime, m_Length = 1f, m_Speed = m_Speed };
        }
    }

    public enum HumanBodyBones
    {
        Hips = 0,
        LeftUpperLeg = 1,
        RightUpperLeg = 2,
        LeftLowerLeg = 3,
        RightLowerLeg = 4,
        LeftFoot = 5,
        RightFoot = 6,
        Spine = 7,
        Chest = 8,
        Neck = 9,
        Head = 10,
        LeftShoulder = 11,
        RightShoulder = 12,
        LeftUpperArm = 13,
        RightUpperArm = 14,
        LeftLowerArm = 15,
        RightLowerArm = 16,
        LeftHand = 17,
        RightHand = 18,
        LeftToes = 19,
        RightToes = 20,
        LeftEye = 21,
        RightEye = 22,
        Jaw = 23,
        LeftThumbProximal = 24,
        LeftThumbIntermediate = 25,
        LeftThumbDistal = 26,
        LeftIndexProximal = 27,
        LeftIndexIntermediate = 28,
        LeftIndexDistal = 29,
        LeftMiddleProximal = 30,
        LeftMiddleIntermediate = 31,
        LeftMiddleDistal = 32,
        LeftRingProximal = 33,
        LeftRingIntermediate = 34,
        LeftRingDistal = 35,
        LeftLittleProximal = 36,
        LeftLittleIntermediate = 37,
        LeftLittleDistal = 38,
        RightThumbProximal = 39,
        RightThumbIntermediate = 40,
        RightThumbDistal = 41,
        RightIndexProximal = 42,
        RightIndexIntermediate = 43,
        RightIndexDistal = 44,
        RightMiddleProximal = 45,
        RightMiddleIntermediate = 46,
        RightMiddleDistal = 47,
        RightRingProximal = 48,
        RightRingIntermediate = 49,
        RightRingDistal = 50,
        RightLittleProximal = 51,
        RightLittleIntermediate = 52,
        RightLittleDistal = 53,
        UpperChest = 54,
        LastBone = 55,
    }
}
