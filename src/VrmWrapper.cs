/*
 * Holds one loaded VRM model instance and applies settings to it: look-at target, animator
 * controller, render layer, spring-bone colliders and enable state, shader, outline and expression
 * blend shapes. The constructor wires the components it finds, gives the Animator an override
 * controller built from the passed controller, and snapshots each renderer's outline properties,
 * which SetOutline(false) later restores. The class is not a MonoBehaviour, so the owner must call
 * Update each frame for the blend-shape proxy to apply, and Dispose destroys the model's
 * GameObject. Clone builds a second wrapper around a copy of the model.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

using UniHumanoid;
using UniGLTF;
using VRM;

namespace SELLEREN.VrmCC
{
    public class VrmWrapper : IDisposable
    {
        /// <summary>
        /// _pose and m_proxy are assigned only when the model has a VRMLookAtHead; otherwise
        /// Update, ResetSpringBones and EnableSpringBones do nothing.
        /// </summary>
        RuntimeGltfInstance _instance;
        HumanPoseTransfer _pose;
        VRMBlendShapeProxy m_proxy;
        Animator _animator;
        Blinker m_blink;
        bool m_enableBlinkValue;

        Transform _lookAtTarget;

        /// <summary>
        /// Ignores a repeat of the current value and pushes a change to the blink component only
        /// when one is present.
        /// </summary>
        public bool EnableBlinkValue
        {
            set
            {
                if (m_enableBlinkValue == value) return;
                m_enableBlinkValue = value;
                if (m_blink != null) m_blink.enabled = m_enableBlinkValue;
            }
        }
        public RuntimeGltfInstance Instance
        {
            get
            {
                return _instance;
            }
        }
        public Animator Animator
        {
            get
            {
                return _animator;
            }
        }
        /// <summary>
        /// Property IDs are resolved once for the MToon outline properties written in SetOutline
        /// and read in StoreOutlineSettings.
        /// </summary>
        static readonly int OutlineWidthMode = Shader.PropertyToID("_OutlineWidthMode");
        static readonly int OutlineColorMode = Shader.PropertyToID("_OutlineColorMode");
        static readonly int OutlineColor = Shader.PropertyToID("_OutlineColor");
        static readonly int OutlineWidth = Shader.PropertyToID("_OutlineWidth");
        /// <summary>
        /// One entry per renderer, in the order GetComponentsInChildren visits active renderers at
        /// construction; SetOutline(false) walks the same order and indexes these lists with its
        /// running count.
        /// </summary>
        List<float> _backUpOutlineWidthMode;
        List<float> _backUpOutlineColorMode;
        List<Color> _backUpOutlineColor;
        List<float> _backUpOutlineWidth;
        float _outlineWidthMode;
        float _outlineColorMode;
        Color _outlineColor;
        float _outlineWidth;

        public VrmWrapper(RuntimeGltfInstance instance, Transform lookAtTarget, RuntimeAnimatorController controller)
        {
            _instance = instance;
            _lookAtTarget = lookAtTarget;

            var lookAt = instance.GetComponent<VRMLookAtHead>();
            if (lookAt != null)
            {
                // A HumanPoseTransfer is added only when none exists, so a model already carrying
                // one does not get a second; the look-at head is then aimed at the shared target
                // and updated in LateUpdate.
                if (_instance.gameObject.GetComponent<HumanPoseTransfer>() == null)
                {
                    _pose = _instance.gameObject.AddComponent<HumanPoseTransfer>();
                }
                else
                {
                    _pose = _instance.gameObject.GetComponent<HumanPoseTransfer>();
                }
                lookAt.Target = _lookAtTarget;
                lookAt.UpdateType = UpdateType.LateUpdate;

                m_proxy = instance.GetComponent<VRMBlendShapeProxy>();
            }

            // A legacy Animation component with a clip starts playing that clip by name.
            var vrmAnimation = instance.GetComponent<Animation>();
            if (vrmAnimation && vrmAnimation.clip != null)
            {
                vrmAnimation.Play(vrmAnimation.clip.name);
            }

            // The Animator is expected on the model's root object; the given controller is wrapped
            // in a new AnimatorOverrideController rather than assigned directly.
            _animator = _instance.gameObject.GetComponent<Animator>();
            var overrideController = new AnimatorOverrideController(controller);
            _animator.runtimeAnimatorController = overrideController;

            var anims = new List<KeyValuePair<AnimationClip, AnimationClip>>(overrideController.overridesCount);
            overrideController.GetOverrides(anims);

            overrideController.ApplyOverrides(anims);

            _backUpOutlineWidthMode = new List<float>();
            _backUpOutlineColorMode = new List<float>();
            _backUpOutlineColor = new List<Color>();
            _backUpOutlineWidth = new List<float>();
            // Runs after all other setup, so the snapshot holds the materials' outline values from
            // before any SetOutline call.
            StoreOutlineSettings();
        }

        /// <summary>
        /// Unity carries out Destroy at the end of the current frame, so the model stays visible
        /// until then.
        /// </summary>
        public void Dispose()
        {
            GameObject.Destroy(_instance.gameObject);
        }

        /// <summary>
        /// Copies both the model root and the controller, so the clone animates independently, and
        /// runs the full constructor on the copy; its outline snapshot comes from the copied
        /// materials, so an outline already enabled on the source is recorded as the clone's
        /// original state.
        /// </summary>
        public VrmWrapper Clone(RuntimeAnimatorController animatorController)
        {
            return new VrmWrapper(
                GameObject.Instantiate(_instance.Root).GetComponent<RuntimeGltfInstance>(),
                _lookAtTarget, GameObject.Instantiate(animatorController)
            );
        }

        /// <summary>
        /// Only objects carrying a Renderer change layer; bones and empty nodes keep theirs.
        /// GetComponentsInChildren without arguments skips inactive objects, so renderers under
        /// inactive children keep their old layer.
        /// </summary>
        public void SetLayer(int layer)
        {
            var transforms = _instance.gameObject.transform.GetComponentsInChildren<Transform>();
            for (int i = 0; i < transforms.Length; i++)
            {
                Transform t = transforms[i];
                if (t.GetComponent<Renderer>())
                {
                    t.gameObject.layer = layer;
                }
            }
        }

        /// <summary>
        /// Grows each ColliderGroups array by one and puts the group in the new last slot, e.g. a
        /// bone with 2 groups ends with 3 and the new group at index 2. Every VRMSpringBone on a
        /// transform is handled, bones whose array is null are skipped, and a second call with the
        /// same group adds it again.
        /// </summary>
        public void AddGroundCollider(VRMSpringBoneColliderGroup colliderGroup)
        {
            var transforms = _instance.gameObject.transform.GetComponentsInChildren<Transform>();
            for (int i = 0; i < transforms.Length; i++)
            {
                Transform t = transforms[i];
                if (t.GetComponent<VRMSpringBone>())
                {
                    var springBones = t.GetComponents<VRMSpringBone>();
                    for (int j = 0; j < springBones.Length; j++)
                    {
                        var springBone = springBones[j];
                        if (springBone.ColliderGroups != null)
                        {
                            Array.Resize(ref springBone.ColliderGroups, springBone.ColliderGroups.Length + 1);
                            springBone.ColliderGroups[springBone.ColliderGroups.Length - 1] = colliderGroup;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Throws before changing anything if the shader is missing; otherwise replaces the shader
        /// on every material of each active renderer. Reading renderer.materials gives the renderer
        /// its own material instances, so the shared material assets are not edited.
        /// </summary>
        public void ChangeShader(string shaderName)
        {
            Shader shader = Shader.Find(shaderName);
            if (shader == null)
            {
                throw new System.Exception("Shader not found: " + shaderName);
            }

            var transforms = _instance.gameObject.transform.GetComponentsInChildren<Transform>();
            for (int i = 0; i < transforms.Length; i++)
            {
                Transform t = transforms[i];
                var renderer = t.GetComponent<Renderer>();
                if (renderer)
                {
                    var materials = renderer.materials;
                    for (int m = 0; m < materials.Length; m++)
                    {
                        materials[m].shader = Shader.Find(shaderName);
                    }
                }
            }
        }

        /// <summary>
        /// Enabling writes world-space width mode 1, fixed color mode 0, black and the given width
        /// into each renderer's first material and switches the MToon keywords to match; disabling
        /// writes back the values captured at construction.
        /// </summary>
        public void SetOutline(bool enable, float width)
        {
            if (enable)
            {
                var transforms = _instance.gameObject.transform.GetComponentsInChildren<Transform>();
                for (int i = 0; i < transforms.Length; i++)
                {
                    Transform t = transforms[i];
                    var renderer = t.GetComponent<Renderer>();
                    if (renderer)
                    {
                        Material mat = renderer.material;
                        mat.SetFloat(OutlineWidthMode, 1f);
                        mat.SetFloat(OutlineColorMode, 0f);
                        mat.SetColor(OutlineColor, Color.black);
                        mat.SetFloat(OutlineWidth, width);
                        mat.EnableKeyword("MTOON_OUTLINE_WIDTH_WORLD");
                        mat.DisableKeyword("MTOON_OUTLINE_WIDTH_SCREEN");
                        mat.EnableKeyword("MTOON_OUTLINE_COLOR_FIXED");
                        mat.DisableKeyword("MTOON_OUTLINE_COLOR_MIXED");
                    }
                }
            }
            else
            {
                // materialIndex counts renderers in visit order and must line up with the snapshot
                // lists; if renderers were added or deactivated since construction, the pairing
                // shifts or the index runs past the end of the lists.
                int materialIndex = 0;
                var transforms = _instance.gameObject.transform.GetComponentsInChildren<Transform>();
                for (int i = 0; i < transforms.Length; i++)
                {
                    Transform t = transforms[i];
                    var renderer = t.GetComponent<Renderer>();
                    if (renderer)
                    {
                        Material mat = renderer.material;
                        mat.SetFloat(OutlineWidthMode, _backUpOutlineWidthMode[materialIndex]);
                        mat.SetFloat(OutlineColorMode, _backUpOutlineColorMode[materialIndex]);
                        mat.SetColor(OutlineColor, _backUpOutlineColor[materialIndex]);
                        mat.SetFloat(OutlineWidth, _backUpOutlineWidth[materialIndex]);

                        // Width mode 0 turns both width keywords off, 1 selects world width, and
                        // any other value selects screen width; e.g. a material stored without
                        // _OutlineWidthMode was recorded as 1 and gets world width.
                        if (_backUpOutlineWidthMode[materialIndex] == 0f)
                        {
                            mat.DisableKeyword("MTOON_OUTLINE_WIDTH_WORLD");
                            mat.DisableKeyword("MTOON_OUTLINE_WIDTH_SCREEN");
                        }
                        else if (_backUpOutlineWidthMode[materialIndex].Equals(1f))
                        {
                            mat.EnableKeyword("MTOON_OUTLINE_WIDTH_WORLD");
                            mat.DisableKeyword("MTOON_OUTLINE_WIDTH_SCREEN");
                        }
                        else
                        {
                            mat.DisableKeyword("MTOON_OUTLINE_WIDTH_WORLD");
                            mat.EnableKeyword("MTOON_OUTLINE_WIDTH_SCREEN");
                        }

                        // Color mode 0 is a fixed color, as SetOutline(true) writes it, and 1 a mixed
                        // one; any other value is taken as mixed.
                        if (_backUpOutlineColorMode[materialIndex] == 0f)
                        {
                            mat.EnableKeyword("MTOON_OUTLINE_COLOR_FIXED");
                            mat.DisableKeyword("MTOON_OUTLINE_COLOR_MIXED");
                        }
                        else if (_backUpOutlineColorMode[materialIndex].Equals(1f))
                        {
                            mat.DisableKeyword("MTOON_OUTLINE_COLOR_FIXED");
                            mat.EnableKeyword("MTOON_OUTLINE_COLOR_MIXED");
                        }
                        else
                        {
                            mat.DisableKeyword("MTOON_OUTLINE_COLOR_FIXED");
                            mat.EnableKeyword("MTOON_OUTLINE_COLOR_MIXED");
                        }
                        materialIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Calls Setup(false) on every spring bone under the model, the same object _pose sits on;
        /// nothing happens when the model had no VRMLookAtHead at construction.
        /// </summary>
        public void ResetSpringBones()
        {
            if (_pose != null)
            {
                var springBones = _pose.GetComponentsInChildren<VRMSpringBone>();
                for (int i = 0; i < springBones.Length; i++)
                {
                    springBones[i].Setup(false);
                }
            }
        }

        /// <summary>
        /// Switches spring-bone components on or off under the same condition as ResetSpringBones.
        /// </summary>
        public void EnableSpringBones(bool value)
        {
            if (_pose != null)
            {
                var springBones = _pose.GetComponentsInChildren<VRMSpringBone>();
                for (int i = 0; i < springBones.Length; i++)
                {
                    springBones[i].enabled = value;
                }
            }
        }

        /// <summary>
        /// The expression setters below write through ImmediatelySetValue and do not wait for this
        /// call.
        /// </summary>
        public void Update()
        {
            if (m_proxy != null) m_proxy.Apply();
        }

        /// <summary>
        /// Reads each active renderer's first material; a property the material lacks is stored as
        /// width mode 1, color mode 1, black or width 0, so a later restore on such a material
        /// selects world width and mixed color.
        /// </summary>
        private void StoreOutlineSettings()
        {
            var transforms = _instance.gameObject.transform.GetComponentsInChildren<Transform>();
            for (int i = 0; i < transforms.Length; i++)
            {
                Transform t = transforms[i];
                var renderer = t.GetComponent<Renderer>();
                if (renderer)
                {
                    Material mat = renderer.material;

                    if (mat.HasProperty("_OutlineWidthMode"))
                        _backUpOutlineWidthMode.Add(mat.GetFloat(OutlineWidthMode));
                    else
                        _backUpOutlineWidthMode.Add(1f);

                    if (mat.HasProperty("_OutlineColorMode"))
                        _backUpOutlineColorMode.Add(mat.GetFloat(OutlineColorMode));
                    else
                        _backUpOutlineColorMode.Add(1f);

                    if (mat.HasProperty("_OutlineColor"))
                        _backUpOutlineColor.Add(mat.GetColor(OutlineColor));
                    else
                        _backUpOutlineColor.Add(Color.black);

                    if (mat.HasProperty("_OutlineWidth"))
                        _backUpOutlineWidth.Add(mat.GetFloat(OutlineWidth));
                    else
                        _backUpOutlineWidth.Add(0f);
                }
            }
        }

        /// <summary>
        /// Each expression setter fetches the proxy from the model on every call rather than using
        /// m_proxy, so it works without a VRMLookAtHead but requires the model to carry a
        /// VRMBlendShapeProxy.
        /// </summary>
        public void SetBlink(float value) {
            _instance.GetComponent<VRMBlendShapeProxy>().ImmediatelySetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Blink), value);
        }
        public void SetJoy(float value){
            _instance.GetComponent<VRMBlendShapeProxy>().ImmediatelySetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Joy), value);
        }
        public void SetAngry(float value){
            _instance.GetComponent<VRMBlendShapeProxy>().ImmediatelySetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Angry), value);

        }
        public void SetSorrow(float value){
            _instance.GetComponent<VRMBlendShapeProxy>().ImmediatelySetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Sorrow), value);
        }
        public void SetFun(float value){
            _instance.GetComponent<VRMBlendShapeProxy>().ImmediatelySetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Fun), value);
        }
    }
}
