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

        public AnimationClip clip { get => m_Clip; set => m_Clip = value; }

        public bool Play(string animation)
        {
            // Only the clip held in clip is matched by name, and nothing is played. Unity's
            // Animation.Play also finds other clips added to the component under that name.
            if (m_Clip == null || m_Clip.name != animation) return false;
            return true;
        }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash;

        public int shortNameHash => m_Hash;
    }

    public class Animator : Behaviour
    {
        internal RuntimeAnimatorController m_Controller;
        internal float m_Speed = 1f;
        internal Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        internal int m_StateHash;
        internal Dictionary<HumanBodyBones, Transform> m_Bones = new Dictionary<HumanBodyBones, Transform>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set
            {
                // Binding a controller starts it over: default state, parameters cleared.
                m_Controller = value;
                m_Ints.Clear();
                m_StateHash = 0;
            }
        }

        public float speed { get => m_Speed; set => m_Speed = value; }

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

        public void SetInteger(int id, int value) => m_Ints[id] = value;

        // No clip is evaluated, so only the state is set.
        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity)
        {
            // layer and fixedTime are ignored, and any hash is accepted. Unity warns when no state
            // has that hash.
            m_StateHash = stateNameHash;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // layerIndex is ignored, and a hash set by PlayInFixedTime shows here at once. In
            // Unity the new state shows only after the animator updates.
            return new AnimatorStateInfo { m_Hash = m_StateHash };
        }
    }

    public enum HumanBodyBones
    {
        /// <summary>
        /// Only two members exist here, with Unity's values. Unity's enum names every bone between
        /// them.
        /// </summary>
        Head = 10,
        LastBone = 55,
    }
}
