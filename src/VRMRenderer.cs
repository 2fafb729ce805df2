/*
 * Renders a loaded VRM model into textures through a set of cameras, one per motion name, for use
 * by a Timeline or a RenderedTextures collection. Start builds a map from motion names to cameras,
 * and all side-view battle motions share a single camera. AutoFitCamera poses the model and fits
 * each camera to its bounds. The rendering coroutines step the animator to fixed times, wait a
 * frame, and copy each camera's render texture out. Each render call replaces that camera's
 * previous RenderTexture, and OnDestroy destroys the ones that remain. Start must have run before
 * any method that takes a motion name, since they all index the map.
 */
using SELLEREN.VrmCC.Data;
using SELLEREN.VrmCC.Ui;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SELLEREN.VrmCC
{
    public class VRMRenderer : DataManagerHolder
    {
        [SerializeField] private VRMLoader vrmLoader;

        [SerializeField] private Timeline timeline;

        [SerializeField] private RenderedTextures renderedTextures;

        [SerializeField] private Camera frontCamera;
        [SerializeField] private Camera backCamera;
        [SerializeField] private Camera leftCamera;
        [SerializeField] private Camera rightCamera;

        [SerializeField] private Camera fieldDamageCamera;
        [SerializeField] private Camera sideViewCamera;

        [SerializeField] private Camera faceCamera;
        [SerializeField] private Camera pictureCamera;

        [SerializeField] private BoundsDebug boundsDebug;

        /// <summary>
        /// Keys are the Animations constants. An unknown motion makes the Dictionary indexer throw
        /// KeyNotFoundException. Many keys point to sideViewCamera, so replacing or clearing the
        /// texture for one side-view motion does the same for all of them.
        /// </summary>
        private Dictionary<string, Camera> _renderCameras;

        /// <summary>
        /// Each access calls GetComponent again and yields null if the camera has no CaughtCamera.
        /// </summary>
        public CaughtCamera FrontCamera => frontCamera.GetComponent<CaughtCamera>();
        public CaughtCamera BackCamera => backCamera.GetComponent<CaughtCamera>();
        public CaughtCamera LeftCamera => leftCamera.GetComponent<CaughtCamera>();
        public CaughtCamera RightCamera => rightCamera.GetComponent<CaughtCamera>();
        public CaughtCamera FieldDamageCamera => fieldDamageCamera.GetComponent<CaughtCamera>();
        public CaughtCamera SideViewCamera => sideViewCamera.GetComponent<CaughtCamera>();

        void Start()
        {
            // Dictionary.Add throws on a repeated key, so every Animations constant used here must
            // be distinct.
            _renderCameras = new Dictionary<string, Camera>();
            _renderCameras.Add(Animations.Down, frontCamera);
            _renderCameras.Add(Animations.Up, backCamera);
            _renderCameras.Add(Animations.Left, leftCamera);
            _renderCameras.Add(Animations.Right, rightCamera);
            _renderCameras.Add(Animations.FieldDamage, fieldDamageCamera);

            _renderCameras.Add(Animations.Advance, sideViewCamera);
            _renderCameras.Add(Animations.Wait, sideViewCamera);
            _renderCameras.Add(Animations.Chant, sideViewCamera);
            _renderCameras.Add(Animations.Defence, sideViewCamera);
            _renderCameras.Add(Animations.Damage, sideViewCamera);
            _renderCameras.Add(Animations.Avoid, sideViewCamera);
            _renderCameras.Add(Animations.Trust, sideViewCamera);
            _renderCameras.Add(Animations.Swing, sideViewCamera);
            _renderCameras.Add(Animations.Projectile, sideViewCamera);
            _renderCameras.Add(Animations.Skill, sideViewCamera);
            _renderCameras.Add(Animations.Magic, sideViewCamera);
            _renderCameras.Add(Animations.Item, sideViewCamera);
            _renderCameras.Add(Animations.Escape, sideViewCamera);
            _renderCameras.Add(Animations.Win, sideViewCamera);
            _renderCameras.Add(Animations.Lose, sideViewCamera);
            _renderCameras.Add(Animations.State, sideViewCamera);
            _renderCameras.Add(Animations.Sleep, sideViewCamera);
            _renderCameras.Add(Animations.Dead, sideViewCamera);

            _renderCameras.Add(Animations.Face, faceCamera);
            _renderCameras.Add(Animations.Picture, pictureCamera);
        }

        private void OnDestroy()
        {
            ClearAllRenderTextures();
        }

        private void ClearAllRenderTextures()
        {
            // sideViewCamera is visited once per side-view key. The null check makes every visit
            // after the first skip it, because the first visit has already nulled its texture.
            foreach (var camera in _renderCameras.Values)
            {
                // Unity's bool conversion on a camera is false when it is unassigned or already
                // destroyed.
                if (camera && camera.targetTexture != null)
                {
                    UnityEngine.Object.Destroy(camera.targetTexture);
                    // Nulling the reference after Destroy stops a later clear or visit from
                    // destroying the same texture again.
                    camera.targetTexture = null;
                }
            }
        }

        private void ClearRenderTexture(string motion)
        {
            // Same per-camera teardown as ClearAllRenderTextures, used before a new RenderTexture
            // is assigned so the old one is not leaked.
            if (_renderCameras[motion] && _renderCameras[motion].targetTexture != null)
            {
                UnityEngine.Object.Destroy(_renderCameras[motion].targetTexture);
                _renderCameras[motion].targetTexture = null;
            }
        }

        public Camera RenderCamera(string motion)
        {
            return _renderCameras[motion];
        }

        public Transform CameraTransform(string motion)
        {
            return _renderCameras[motion].transform;
        }

        /// <summary>
        /// Rounds the requested pose and the camera's current pose to 4 decimal places before
        /// comparing them. Returns false, and leaves the camera alone, when they match; otherwise
        /// it applies the rounded values and returns true. Example: a requested x of 1.23456 and a
        /// current x of 1.23459 both become 1.2346, so they count as equal.
        /// </summary>
        public bool SetCameraPositionAndRotation(string motion, Vector3 position, Quaternion rotation)
        {
            position.x = (float)Math.Round(position.x, 4);
            position.y = (float)Math.Round(position.y, 4);
            position.z = (float)Math.Round(position.z, 4);

            // Rotation is compared through rounded Euler angles rebuilt into a quaternion, so the
            // stored rotation is the rounded one, not the caller's exact quaternion.
            var eulerAngles = rotation.eulerAngles;
            eulerAngles.x = (float)Math.Round(eulerAngles.x, 4);
            eulerAngles.y = (float)Math.Round(eulerAngles.y, 4);
            eulerAngles.z = (float)Math.Round(eulerAngles.z, 4);
            rotation = Quaternion.Euler(eulerAngles);

            var cameraPosition = _renderCameras[motion].transform.position;
            cameraPosition.x = (float)Math.Round(cameraPosition.x, 4);
            cameraPosition.y = (float)Math.Round(cameraPosition.y, 4);
            cameraPosition.z = (float)Math.Round(cameraPosition.z, 4);

            var cameraEulerAngles = _renderCameras[motion].transform.rotation.eulerAngles;
            cameraEulerAngles.x = (float)Math.Round(cameraEulerAngles.x, 4);
            cameraEulerAngles.y = (float)Math.Round(cameraEulerAngles.y, 4);
            cameraEulerAngles.z = (float)Math.Round(cameraEulerAngles.z, 4);
            var cameraRotation = Quaternion.Euler(cameraEulerAngles);

            if (cameraPosition == position && cameraRotation == rotation)
            {
                return false;
            }

            _renderCameras[motion].transform.position = position;
            _renderCameras[motion].transform.rotation = rotation;

            return true;
        }

        /// <summary>
        /// Reloads every camera pose from dataManager by lowercase motion name. The shared
        /// side-view camera takes the "advance" pose, which then applies to every side-view motion.
        /// </summary>
        public void RestoreAllCameraPositionAndRotation()
        {
            (Vector3 position, Quaternion angle) = dataManager.CameraPositionAndAngle("down");
            frontCamera.transform.position = position;
            frontCamera.transform.rotation = angle;

            (position, angle) = dataManager.CameraPositionAndAngle("up");
            backCamera.transform.position = position;
            backCamera.transform.rotation = angle;

            (position, angle) = dataManager.CameraPositionAndAngle("left");
            leftCamera.transform.position = position;
            leftCamera.transform.rotation = angle;

            (position, angle) = dataManager.CameraPositionAndAngle("right");
            rightCamera.transform.position = position;
            rightCamera.transform.rotation = angle;

            (position, angle) = dataManager.CameraPositionAndAngle("fieldDamage");
            fieldDamageCamera.transform.position = position;
            fieldDamageCamera.transform.rotation = angle;

            (position, angle) = dataManager.CameraPositionAndAngle("advance");
            sideViewCamera.transform.position = position;
            sideViewCamera.transform.rotation = angle;

            (position, angle) = dataManager.CameraPositionAndAngle("face");
            faceCamera.transform.position = position;
            faceCamera.transform.rotation = angle;

            (position, angle) = dataManager.CameraPositionAndAngle("picture");
            pictureCamera.transform.position = position;
            pictureCamera.transform.rotation = angle;
        }

        /// <summary>
        /// Fits cameras to the model in a fixed order, and every step waits for the loader
        /// coroutine before it measures. The front and back cameras fit the "fieldDamage" pose
        /// using the "down" preset's aspect. For example, a 64×96 preset gives an aspect of about
        /// 0.667.
        /// </summary>
        public IEnumerator AutoFitCamera()
        {
            // 「下を見ている全体」を元にカメラ位置を調整する
            var bounds = new Bounds();
            // The pose is set with a stable time of 1.0 and the last argument false before its
            // bounds are read.
            yield return StartCoroutine(vrmLoader.ResetAnimatorControllerRenderOnly("fieldDamage", 1.0f, false));
            yield return StartCoroutine(vrmLoader.GetBounds(b => bounds = b, default(Bounds)));

            var settings = dataManager.Preset("down");
            var aspect = (float)settings.size.width / settings.size.height;
            frontCamera.GetComponent<CaughtCamera>().Fit(bounds, aspect);
            backCamera.GetComponent<CaughtCamera>().Fit(bounds, aspect);

            var position = frontCamera.transform.position;
            // Left and right cameras are the front position rotated ±90° about the world Y axis
            // through the origin. Their rotations are not touched here. Example: a front camera at
            // (0,1,-3) puts the left camera at (3,1,0) and the right camera at (-3,1,0).
            leftCamera.transform.position = Quaternion.AngleAxis(-90, Vector3.up) * position;
            rightCamera.transform.position = Quaternion.AngleAxis(90, Vector3.up) * position;

            // The field-damage camera reuses the front position unchanged.
            fieldDamageCamera.transform.position = position;

            // 「横を見ている全体」を元にカメラ位置を調整する
            yield return StartCoroutine(vrmLoader.ResetAnimatorControllerRenderOnly("advance", 1.0f, false));
            yield return StartCoroutine(vrmLoader.GetBounds(b => bounds = b, default(Bounds)));

            // 戦闘不能になった場合の大きさも考慮する
            yield return StartCoroutine(vrmLoader.ResetAnimatorControllerRenderOnly("dead", 1.0f, false));
            // Unlike the earlier bounds queries, which pass default(Bounds), this one passes the
            // "advance" bounds as its initial value.
            yield return StartCoroutine(vrmLoader.GetBounds(b => bounds = b, bounds));

            settings = dataManager.Preset("advance");
            aspect = (float)settings.size.width / settings.size.height;
            // The side-view camera is fitted once, for all side-view motions, using the "advance"
            // preset's aspect.
            sideViewCamera.GetComponent<CaughtCamera>().Fit(bounds, aspect);

            // 顔アップ専用カメラの位置を調整する
            yield return StartCoroutine(vrmLoader.ResetAnimatorControllerRenderOnly("face", dataManager.StableTime("face"), dataManager.SpringBone("face")));
            // Face and picture cameras aim at the head bone after the model is posed with that
            // motion's own stable time and SpringBone setting from dataManager.
            faceCamera.GetComponent<FaceCamera>().TurnToFace(vrmLoader.GetHeadBone());

            // 肖像画専用カメラの位置を調整する
            yield return StartCoroutine(vrmLoader.ResetAnimatorControllerRenderOnly("picture", dataManager.StableTime("picture"), dataManager.SpringBone("picture")));
            pictureCamera.GetComponent<FaceCamera>().TurnToFace(vrmLoader.GetHeadBone());
        }

        /// <summary>
        /// Renders NumAnimationClip(motion) frames into the timeline and then invokes complete. A
        /// missing Timeline, model or Animator throws before any texture is created.
        /// </summary>
        public IEnumerator RenderingToTimeline(string motion, Action complete)
        {
            if (timeline == null)
            {
                throw new Exception("Timeline is not reference.");
            }

            if (vrmLoader.RenderModel == null)
            {
                throw new Exception("Model is not loaded.");
            }

            if (vrmLoader.RenderModel.Animator == null)
            {
                throw new Exception("Does not have Animator.");
            }

            var settings = dataManager.Preset(motion);
            var numFrame = dataManager.NumAnimationClip(motion);
            // The timeline is sized to the frame count before any frame is written into it.
            timeline.ResetFrames(numFrame);

            ClearRenderTexture(motion);
            // A fresh ARGB32 texture at the preset size with no depth buffer (depth 0) replaces
            // the camera's previous one.
            _renderCameras[motion].targetTexture = new RenderTexture(settings.size.width, settings.size.height,
                0, RenderTextureFormat.ARGB32);
            _renderCameras[motion].targetTexture.Create();

            // Each frame costs one yield, so a raised frame rate makes the loop finish faster. The
            // rate is put back to 60 after the loop.
            Application.targetFrameRate = 240;

            for (int i = 0; i < numFrame; i++)
            {
                // Frames are about 1/30 s apart. For example, i = 3 gives 0.0999 s.
                var time = i * 0.0333f;
                // Replays the animator's current state on layer 0 at an absolute time, so each
                // frame shows a set point of the clip whatever real time has passed.
                vrmLoader.RenderModel.Animator.PlayInFixedTime(vrmLoader.RenderModel.Animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0, time);

                // Waiting one frame lets the new pose apply before the camera is captured.
                yield return null;

                timeline.RenderToTexture2D(i, _renderCameras[motion], settings.size.width, settings.size.height);
            }

            Application.targetFrameRate = 60;
            complete();
        }

        /// <summary>
        /// Renders the motion's camera once, right away, and replaces the caller's texture with a
        /// copy that has a 1-pixel transparent border. Any texture the caller passes in is
        /// destroyed.
        /// </summary>
        public void RenderingSingleFrame(string motion, ref Texture2D texture)
        {
            if (vrmLoader.RenderModel == null)
            {
                throw new Exception("Model is not loaded.");
            }

            if (vrmLoader.RenderModel.Animator == null)
            {
                throw new Exception("Does not have Animator.");
            }

            var settings = dataManager.Preset(motion);

            ClearRenderTexture(motion);
            _renderCameras[motion].targetTexture = new RenderTexture(settings.size.width, settings.size.height,
                0, RenderTextureFormat.ARGB32);
            _renderCameras[motion].targetTexture.Create();

            // レンダリング
            _renderCameras[motion].Render();

            // ReadPixels further down reads from the active RenderTexture, so the camera's target
            // is made active first.
            RenderTexture.active = _renderCameras[motion].targetTexture;
            if (texture != null)
            {
                Destroy(texture);
            }

            // Example: a 64×96 preset gives a 66×98 texture.
            texture = new Texture2D(settings.size.width + 2, settings.size.height + 2, TextureFormat.RGBA32, false);
            var pixels = texture.GetPixels32();
            // Every pixel starts fully transparent, so the border left around the copied image
            // stays clear.
            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color32(0, 0, 0, 0);
            }

            texture.SetPixels32(pixels);
            texture.Apply();

            // Copies the rendered area to offset (1,1), filling pixels 1..width and 1..height and
            // leaving one border pixel on each side.
            texture.ReadPixels(new Rect(0.0f, 0.0f, settings.size.width, settings.size.height), 1, 1);
            texture.Apply();
            texture.filterMode = FilterMode.Point;
        }

        /// <summary>
        /// Renders one pass of frames for several motions at once. Each frame is captured by every
        /// listed motion's camera from the same animator pose. Size, which frames are in use and
        /// the start frame all come from motions[0], so every camera gets the same texture size. An
        /// empty array throws at motions[0].
        /// </summary>
        public IEnumerator RenderingToTextures(string[] motions)
        {
            if (renderedTextures == null)
            {
                throw new Exception("RenderedTexture is not reference.");
            }

            if (vrmLoader.RenderModel == null)
            {
                throw new Exception("Model is not loaded.");
            }

            if (vrmLoader.RenderModel.Animator == null)
            {
                throw new Exception("Does not have Animator.");
            }

            var settings = dataManager.Preset(motions[0]);

            foreach (var motion in motions)
            {
                ClearRenderTexture(motion);
                _renderCameras[motion].targetTexture = new RenderTexture(settings.size.width, settings.size.height,
                    0, RenderTextureFormat.ARGB32);
                _renderCameras[motion].targetTexture.Create();
            }

            // count is the animation frame index and wraps from 59 to 0. renderedCount counts the
            // captured frames. startFrame holds the renderedCount at which the last start frame
            // was seen.
            var count = 0;
            var renderedCount = 0;
            var startFrame = 0;

            Application.targetFrameRate = 240;

            // The loop ends after NumFrameInUse(motions[0]) captures. Frames that are not in use
            // are still played and waited on, but nothing is captured for them.
            while (renderedCount < dataManager.NumFrameInUse(motions[0]))
            {
                var time = count * 0.0333f;
                vrmLoader.RenderModel.Animator.PlayInFixedTime(vrmLoader.RenderModel.Animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0, time);

                yield return null;

                if (!dataManager.IsFrameInUse(motions[0], count))
                {
                    // Skipped frames advance count the same way captured frames do, so the frame
                    // index keeps matching the animation time.
                    count = (count + 1) % 60;
                    continue;
                }

                // Checked before renderedCount is incremented, so startFrame is a zero-based
                // capture index. SortTextures uses it at the end.
                if (dataManager.IsStartFrame(motions[0], renderedCount))
                {
                    startFrame = renderedCount;
                }

                count = (count + 1) % 60;
                renderedCount++;

                foreach (var motion in motions)
                {
                    // 輪郭線描画を更新
                    switch (motion)
                    {
                        case "down":
                        case "up":
                        case "left":
                        case "right":
                            vrmLoader.SetOutlineRenderOnly(dataManager.Outline("Walk"));
                            break;

                        case "fieldDamage":
                            vrmLoader.SetOutlineRenderOnly(dataManager.Outline("FieldDamage"));
                            break;

                        case "advance":
                        case "wait":
                        case "chant":
                        case "defence":
                        case "damage":
                        case "avoid":
                        case "trust":
                        case "swing":
                        case "projectile":
                        case "skill":
                        case "magic":
                        case "item":
                        case "escape":
                        case "win":
                        case "lose":
                        case "state":
                        case "sleep":
                        case "dead":
                            vrmLoader.SetOutlineRenderOnly(dataManager.Outline("SideView"));
                            break;
                    }

                    // ブレンドシェイプ更新
                    vrmLoader.ResetBlendShapeRenderOnly(dataManager.BlendShape(motion), dataManager.Blink(motion));

                    // レイヤー設定更新
                    vrmLoader.SetRenderLayer(dataManager.LayerIndex(motion));

                    // テクスチャ描画
                    renderedTextures.AddFrameTexture(motion, _renderCameras[motion], settings.size.width, settings.size.height);
                }
            }

            Application.targetFrameRate = 60;
            foreach (var motion in motions)
            {
                // Each motion's captured frames are reordered around startFrame once every capture
                // is done.
                renderedTextures.SortTextures(motion, startFrame);
            }
        }

        /// <summary>
        /// Same capture loop as RenderingToTextures, fixed to the face and picture motions. Each
        /// camera gets a texture at its own preset size, and frame selection follows Face's
        /// settings. The frame rate is left unchanged here.
        /// </summary>
        public IEnumerator RenderingFaceAndPictureToTextures()
        {
            if (renderedTextures == null)
            {
                throw new Exception("RenderedTexture is not reference.");
            }

            if (vrmLoader.RenderModel == null)
            {
                throw new Exception("Model is not loaded.");
            }

            if (vrmLoader.RenderModel.Animator == null)
            {
                throw new Exception("Does not have Animator.");
            }

            var motions = new[] { Animations.Face, Animations.Picture };
            foreach (var motion in motions)
            {
                ClearRenderTexture(motion);
                var settings = dataManager.Preset(motion);
                _renderCameras[motion].targetTexture = new RenderTexture(settings.size.width, settings.size.height,
                    0, RenderTextureFormat.ARGB32);
                _renderCameras[motion].targetTexture.Create();
            }

            var count = 0;
            var renderedCount = 0;
            var startFrame = 0;
            // Which frames are in use, the start frame and the total count all come from Face, so
            // Picture gets exactly the same frames.
            while (renderedCount < dataManager.NumFrameInUse(motions[0]))
            {
                var time = count * 0.0333f;
                vrmLoader.RenderModel.Animator.PlayInFixedTime(vrmLoader.RenderModel.Animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0, time);

                yield return null;

                if (!dataManager.IsFrameInUse(motions[0], count))
                {
                    count = (count + 1) % 60;
                    continue;
                }

                if (dataManager.IsStartFrame(motions[0], renderedCount))
                {
                    startFrame = renderedCount;
                }

                count = (count + 1) % 60;
                renderedCount++;

                foreach (var motion in motions)
                {
                    // 輪郭線描画を更新
                    vrmLoader.SetOutlineRenderOnly(dataManager.Outline(motion == "face" ? "Face" : "Picture"));

                    // ブレンドシェイプ更新
                    vrmLoader.ResetBlendShapeRenderOnly(dataManager.BlendShape(motion), false);

                    // Unlike RenderingToTextures, one frame passes between the blend shape reset
                    // and the capture of each motion.
                    yield return null;

                    // レイヤー設定更新
                    vrmLoader.SetRenderLayer(dataManager.LayerIndex(motion));

                    // テクスチャ描画
                    var settings = dataManager.Preset(motion);
                    // The preset is read again inside the loop so each camera is captured at its
                    // own size.
                    renderedTextures.AddFrameTexture(motion, _renderCameras[motion], settings.size.width, settings.size.height);
                }
            }

            foreach (var motion in motions)
            {
                // As in RenderingToTextures, each motion's frames are reordered around the start
                // frame captured from Face.
                renderedTextures.SortTextures(motion, startFrame);
            }
        }
    }
}
