/*
 * Loads a model file through UniVRM and keeps two wrapped copies of a VRM model. One is a preview
 * copy whose animator is disabled, and the other is a render copy that is a clone of the preview.
 * Most setters come in pairs: one applies to both copies and a RenderOnly variant touches only the
 * render copy, each skipping a copy that is null. The coroutines, GetBounds and GetHeadBone assume
 * a model is loaded. Poses are chosen by writing an integer from a name table to the animator's
 * motion parameter, passing through neutral and freezing the animator while the pose settles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SELLEREN.VrmCC.Data;
using Newtonsoft.Json;
using UniGLTF;
using UnityEngine;
using UnityEngine.Events;
using VRM;
using VRMShaders;

namespace SELLEREN.VrmCC
{
    public class VRMLoader : MonoBehaviour
    {
        [SerializeField] private GameObject lookAtTarget;
        [SerializeField] private RuntimeAnimatorController animatorController;
        /// <summary>
        /// When this is false, SetOutline and SetOutlineRenderOnly return without changing either
        /// model.
        /// </summary>
        [SerializeField] private bool forceMToonOutline;

        /// <summary>
        /// Maps motion names to values for the animator's motion parameter. "face" and "picture"
        /// share neutral's -1. Looking up a name that is missing throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, int> _stateIds = new Dictionary<string, int>()
        {
            {"neutral", -1},
            {"down", 0},
            {"up", 1},
            {"left", 2},
            {"right", 3},
            {"fieldDamage", 4},
            {"advance", 5},
            {"wait", 6},
            {"chant", 7},
            {"defence", 8},
            {"damage", 9},
            {"avoid", 10},
            {"trust", 11},
            {"swing", 12},
            {"projectile", 13},
            {"skill", 14},
            {"magic", 15},
            {"item", 16},
            {"escape", 17},
            {"win", 18},
            {"lose", 19},
            {"state", 20},
            {"sleep", 21},
            {"dead", 22},
            {"face", -1},
            {"picture", -1},
        };

        /// <summary>
        /// SetModel sets both of these together and disposes both together.
        /// </summary>
        private VrmWrapper _previewModel;
        private VrmWrapper _renderModel;

        public UnityEvent onLoaded;
		
        public VrmWrapper PreviewModel => _previewModel;
        public VrmWrapper RenderModel => _renderModel;

        /// <summary>
        /// The parameter name is hashed once, and every SetInteger call below reuses this hash.
        /// </summary>
        private static readonly int Motion = Animator.StringToHash("motion");

        public async Task LoadModelAsync(VrmItem item)
        {
            // The extension is lowercased, so ".VRM" matches as well. Any extension outside these
            // cases loads nothing.
            var ext = Path.GetExtension(item.Path).ToLower();
            switch (ext)
            {
                case ".gltf":
                case ".glb":
                case ".zip":
                {
                    // Passing false selects the built-in pipeline generators rather than URP. The
                    // instance replaces no model, so it is destroyed again.
                    var gltfInstance = await GltfUtility.LoadAsync(
                        item.Path, GetIAwaitCaller(true), GetGltfMaterialGenerator(false));
                    Destroy(gltfInstance.gameObject);
                    break;
                }

                case ".vrm":
                {
                    // Only the .vrm path replaces the current models. A material generator is
                    // built for each file from its VRM extension data.
                    var instance = await VrmUtility.LoadAsync(
                        item.Path, GetIAwaitCaller(true), vrm => GetVrmMaterialGenerator(false, vrm));

                    SetModel(instance);
                    break;
                }
            }
        }

        /// <summary>
        /// Every call in this class passes false, so the built-in pipeline generator is used.
        /// </summary>
        private static IMaterialDescriptorGenerator GetGltfMaterialGenerator(bool useUrp)
        {
            if (useUrp)
            {
                return new GltfUrpMaterialDescriptorGenerator();
            }

            return new GltfMaterialDescriptorGenerator();
        }

        private static IMaterialDescriptorGenerator GetVrmMaterialGenerator(bool useUrp, glTF_VRM_extensions vrm)
        {
            if (useUrp)
            {
                return new VRMUrpMaterialDescriptorGenerator(vrm);
            }

            return new VRMMaterialDescriptorGenerator(vrm);
        }

        /// <summary>
        /// LoadModelAsync always passes true here.
        /// </summary>
        private static IAwaitCaller GetIAwaitCaller(bool useAsync)
        {
            if (useAsync)
            {
                return new RuntimeOnlyAwaitCaller();
            }

            return new ImmediateCaller();
        }

        private void SetModel(RuntimeGltfInstance instance)
        {
            // The previous wrappers are disposed before the new ones are built, so at most one
            // loaded model is held at a time.
            if (_previewModel != null)
            {
                _previewModel.Dispose();
                _previewModel = null;
            }

            if (_renderModel != null)
            {
                _renderModel.Dispose();
                _renderModel = null;
            }

            instance.EnableUpdateWhenOffscreen();
            instance.ShowMeshes();

            // Each copy gets its own instantiated controller, so the two animators do not share
            // one controller object.
            _previewModel = new VrmWrapper(instance, lookAtTarget.transform, Instantiate(animatorController));
            _renderModel = _previewModel.Clone(Instantiate(animatorController));

            // Only the render copy animates. The preview copy still receives motion values from
            // ResetAnimatorController.
            _previewModel.Animator.enabled = false;

            // Listeners run once both wrappers exist, so they can use PreviewModel and
            // RenderModel.
            onLoaded.Invoke();
        }

        public void SetPreviewLayer(int layer)
        {
            if (_previewModel != null)
                _previewModel.SetLayer(layer);
        }

        public void SetRenderLayer(int layer)
        {
            if (_renderModel != null)
                _renderModel.SetLayer(layer);
        }

        public void AddGroundCollider(VRMSpringBoneColliderGroup colliderGroup)
        {
            if (_previewModel != null)
                _previewModel.AddGroundCollider(colliderGroup);

            if (_renderModel != null)
                _renderModel.AddGroundCollider(colliderGroup);
        }

        public void SetOutline(OutlineSetting setting)
        {
            if (!forceMToonOutline)
            {
                return;
            }

            if (_previewModel != null)
                _previewModel.SetOutline(setting.enabled, setting.width);

            if (_renderModel != null)
                _renderModel.SetOutline(setting.enabled, setting.width);
        }

        public void SetOutlineRenderOnly(OutlineSetting setting)
        {
            if (!forceMToonOutline)
            {
                return;
            }

            if (_renderModel != null)
                _renderModel.SetOutline(setting.enabled, setting.width);
        }

        /// <summary>
        /// motion must be a key of _stateIds, and stableTime is in seconds. For example, "win"
        /// writes 18 one frame after neutral. The animator then stays frozen for one frame plus
        /// stableTime, and finally the spring bones are left in the state given by springBone.
        /// </summary>
        public IEnumerator ResetAnimatorController(string motion, float stableTime, bool springBone)
        {
            // set --> display --> resetSpringBone --> true で再設定することで位置が大きくずれるのを防ぐ
            EnableSpringBones(true);
            ResetSpringBones();

            _previewModel.Animator.SetInteger(Motion, _stateIds["neutral"]);
            _renderModel.Animator.SetInteger(Motion, _stateIds["neutral"]);
 
            // Writing neutral and waiting a frame makes the parameter change even when the
            // requested motion is the same as the previous one.
            yield return null;

            _previewModel.Animator.SetInteger(Motion, _stateIds[motion]);
            _renderModel.Animator.SetInteger(Motion, _stateIds[motion]);
            // With speed 0 the animators hold the new pose while spring bones settle during the
            // wait below.
            _previewModel.Animator.speed = 0;
            _renderModel.Animator.speed = 0;

            // 1frame後で安定する傾向にあるっぽい＿| ￣|○
            yield return null;
            yield return new WaitForSeconds(stableTime);

            _previewModel.Animator.speed = 1;
            _renderModel.Animator.speed = 1;

            EnableSpringBones(springBone);
        }

        /// <summary>
        /// Follows the same sequence as ResetAnimatorController, but only on the render copy. It
        /// uses _renderModel without a null check.
        /// </summary>
        public IEnumerator ResetAnimatorControllerRenderOnly(string motion, float stableTime, bool springBone)
        {
            EnableSpringBonesRenderOnly(true);
            ResetSpringBonesRenderOnly();

            var animator = _renderModel.Animator;
            animator.SetInteger(Motion, _stateIds["neutral"]);
            yield return null;

            animator.SetInteger(Motion, _stateIds[motion]);  // 1frame後で安定する
            animator.speed = 0;

            yield return null;
            yield return new WaitForSeconds(stableTime);
            animator.speed = 1;

            EnableSpringBonesRenderOnly(springBone);
        }

        public IEnumerator ResetAnimatorControllerRenderOnlyImmediate(string motion)
        {
            // Unlike the other RenderOnly methods, this resets the spring bones on both copies.
            ResetSpringBones();

            _renderModel.Animator.SetInteger(Motion, _stateIds["neutral"]);
            yield return null;

            // There is no freeze or wait after setting the motion, and the coroutine ends in the
            // same frame.
            _renderModel.Animator.SetInteger(Motion, _stateIds[motion]);  // 1frame後で安定する
        }

        /// <summary>
        /// Plays the render copy's current state at 60 sample times 0.03333 s apart, from 0 s up to
        /// 59 × 0.03333 = 1.96647 s. Each sample grows bounds by every renderer's world-space
        /// bounds. The default Bounds starts at the origin with zero size, so the result always
        /// contains the origin unless the caller passes its own start value.
        /// </summary>
        public IEnumerator GetBounds(Action<Bounds> complete, Bounds bounds = default)
        {
            // A higher frame rate lets the 60 one-frame yields finish sooner.
            Application.targetFrameRate = 240;

            Transform modelTransform = _renderModel.Instance.gameObject.transform;

            for (int i = 0; i < 60; i++)
            {
                float animationTime = i * 0.03333f;
                _renderModel.Animator.PlayInFixedTime(_renderModel.Animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0, animationTime);
                // Waiting a frame lets the sampled pose apply before the renderer bounds are read.
                yield return null;

                // Compute bounding box (it should be calculated on all child objects)
                foreach (var t in modelTransform.GetComponentsInChildren<Transform>())
                {
                    if (t.GetComponent<Renderer>())
                    {
                        bounds.Encapsulate(t.GetComponent<Renderer>().bounds);
                    }
                }
            }

            // This sets the rate back to the same value that SceneBase.Awake uses.
            Application.targetFrameRate = 60;

            complete(bounds);
        }

        public Transform GetHeadBone()
        {
            // Unity returns null when the avatar has no head bone mapped.
            return _renderModel.Animator.GetBoneTransform(HumanBodyBones.Head);
        }

        public void ResetSpringBones()
        {
            if (_previewModel != null)
                _previewModel.ResetSpringBones();

            if (_renderModel != null)
                _renderModel.ResetSpringBones();
        }

        public void ResetSpringBonesRenderOnly()
        {
            if (_renderModel != null)
                _renderModel.ResetSpringBones();
        }

        public void EnableSpringBones(bool value)
        {
            if (_previewModel != null)
                _previewModel.EnableSpringBones(value);

            if (_renderModel != null)
                _renderModel.EnableSpringBones(value);
        }

        public void EnableSpringBonesRenderOnly(bool value)
        {
            if (_renderModel != null)
                _renderModel.EnableSpringBones(value);
        }

        public void ResetBlendShape(BlendShapeValues blendShapeValues, bool blink)
        {
            // All five expressions are first zeroed on each existing copy, and then the given
            // values are applied. A true blink becomes 1.
            if (_previewModel != null)
            {
                _previewModel.SetBlink(0);
                _previewModel.SetJoy(0);
                _previewModel.SetAngry(0);
                _previewModel.SetSorrow(0);
                _previewModel.SetFun(0);
            }

            if (_renderModel != null)
            {
                _renderModel.SetBlink(0);
                _renderModel.SetJoy(0);
                _renderModel.SetAngry(0);
                _renderModel.SetSorrow(0);
                _renderModel.SetFun(0);
            }

            Blink(blink);
            Joy(blendShapeValues.joy);
            Angry(blendShapeValues.angry);
            Sorrow(blendShapeValues.sorrow);
            Fun(blendShapeValues.fun);
        }

        public void ResetBlendShapeRenderOnly(BlendShapeValues blendShapeValues, bool blink)
        {
            if (_renderModel != null)
            {
                _renderModel.SetBlink(0);
                _renderModel.SetJoy(0);
                _renderModel.SetAngry(0);
                _renderModel.SetSorrow(0);
                _renderModel.SetFun(0);
            }

            BlinkRenderOnly(blink);
            JoyRenderOnly(blendShapeValues.joy);
            AngryRenderOnly(blendShapeValues.angry);
            SorrowRenderOnly(blendShapeValues.sorrow);
            FunRenderOnly(blendShapeValues.fun);
        }

        public void Blink(bool close)
        {
            // true closes the eyes with weight 1, and false opens them with weight 0.
            float value = close ? 1 : 0;
            if (_previewModel != null)
            {
                _previewModel.SetBlink(value);
            }

            if (_renderModel != null)
            {
                _renderModel.SetBlink(value);
            }
        }

        public void Joy(float value)
        {
            if (_previewModel != null)
            {
                _previewModel.SetJoy(value);
            }

            if (_renderModel != null)
            {
                _renderModel.SetJoy(value);
            }
        }

        public void Angry(float value)
        {
            if (_previewModel != null)
            {
                _previewModel.SetAngry(value);
            }

            if (_renderModel != null)
            {
                _renderModel.SetAngry(value);
            }
        }

        public void Sorrow(float value)
        {
            if (_previewModel != null)
            {
                _previewModel.SetSorrow(value);
            }

            if (_renderModel != null)
            {
                _renderModel.SetSorrow(value);
            }
        }

        public void Fun(float value)
        {
            if (_previewModel != null)
            {
                _previewModel.SetFun(value);
            }

            if (_renderModel != null)
            {
                _renderModel.SetFun(value);
            }
        }

        public void BlinkRenderOnly(bool close)
        {
            var value = close ? 1 : 0;

            if (_renderModel != null)
            {
                _renderModel.SetBlink(value);
            }
        }

        public void JoyRenderOnly(float value)
        {
            if (_renderModel != null)
            {
                _renderModel.SetJoy(value);
            }
        }

        public void AngryRenderOnly(float value)
        {
            if (_renderModel != null)
            {
                _renderModel.SetAngry(value);
            }
        }

        public void SorrowRenderOnly(float value)
        {
            if (_renderModel != null)
            {
                _renderModel.SetSorrow(value);
            }
        }

        public void FunRenderOnly(float value)
        {
            if (_renderModel != null)
            {
                _renderModel.SetFun(value);
            }
        }
    }
}
