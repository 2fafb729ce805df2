/*
 * Loads a VRM model into a Unity scene, renders its motions into timeline frames or into single
 * face and picture images, and exports every motion as PNG files. The work is split by a workspace
 * index: 0 holds the four walk motions, 1 field damage, 2 the side-view motions, 3 the face and 4
 * the picture. UI events write settings into the shared data manager, usually push an undo step,
 * and then call ReRendering. ReRendering disables the UI and runs the Rendering coroutine, and
 * RenderingComplete restores the controls and enables them again. Once frames exist, UpdateScene
 * plays them back as a 2D preview. OnExport renders every motion in turn and writes the files
 * through Export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using VRM;
using SELLEREN.VrmCC.Data;
using SELLEREN.VrmCC.Ui;
using SFB;

namespace SELLEREN.VrmCC
{
    /// <summary>
    /// dataManager, navBar, ShowDialog, CloseDialog and ChangeScene come from SceneBase. The
    /// methods marked override replace its scene hooks and call the base version first.
    /// </summary>
    public class ModelScene : SceneBase
    {
        [SerializeField] private ToolBar toolBar;
        [SerializeField] private Timeline timeline;
        [SerializeField] private FrameSettingsDialog walkFrameSettings;
        [SerializeField] private FrameSettingsDialog damageFrameSettings;
        [SerializeField] private FrameSettingsDialog sideViewFrameSettings;
        /// <summary>
        /// Progress dialog used only during export. Its rejection sets _exportCanceling, which
        /// AllRendering checks after each rendering stage.
        /// </summary>
        [SerializeField] private Dialog renderingDialog;
        [SerializeField] private ControlPanel controlPanel;
        [SerializeField] private GameObject previewPanel;
        [SerializeField] private Image preview;
        /// <summary>
        /// Shows the single rendered image in workspace 3. TabChanged makes it transparent and
        /// drops its sprite in every other workspace.
        /// </summary>
        [SerializeField] private Image facePreview;
        /// <summary>
        /// Shows the single rendered image in workspace 4. TabChanged makes it transparent and
        /// drops its sprite in every other workspace.
        /// </summary>
        [SerializeField] private Image picturePreview;
        [SerializeField] private FrameStatus frameStatus;

        [SerializeField] private TabGroup tabGroup;
        [SerializeField] private Button shutterButton;
        [SerializeField] private Button cameraResetButton;
        [SerializeField] private PreviewCameraController previewCameraController;
        /// <summary>
        /// Holds the preview and render copies of the model. Expression, outline, layer and
        /// animator calls go through it, some to both copies and some to the render copy only.
        /// </summary>
        [SerializeField] private VRMLoader vrmLoader;
        [SerializeField] private VRMRenderer vrmRenderer;
        [SerializeField] private RenderedTextures renderedTextures;
        /// <summary>
        /// Added to the loaded model in the onLoaded handler, so that its spring bones collide with
        /// this group.
        /// </summary>
        [SerializeField] private VRMSpringBoneColliderGroup groundCollider;

        /// <summary>
        /// Shader property IDs are looked up once and reused by SetOutline, so no string lookup
        /// happens per material.
        /// </summary>
        static readonly int OutlineColor = Shader.PropertyToID("_OutlineColor");
        static readonly int OutlineColorMode = Shader.PropertyToID("_OutlineColorMode");
        static readonly int OutlineWidth = Shader.PropertyToID("_OutlineWidth");
        static readonly int OutlineWidthMode = Shader.PropertyToID("_OutlineWidthMode");

        /// <summary>
        /// The project model entry. It is either created in StartScene or taken from the data
        /// manager, and it is the input to LoadModelAsync.
        /// </summary>
        private VrmItem _vrmItem;
        private VrmWrapper _previewModel;
        private VrmWrapper _renderModel;
        /// <summary>
        /// False while a render is running, so UpdateScene neither enables the preview animator nor
        /// steps the 2D playback until RenderingComplete sets it back.
        /// </summary>
        private bool _isRendered;
        /// <summary>
        /// Selects the preset, frame settings, camera and animator that are read everywhere. It
        /// starts at Down, matching the frame status set in StartScene.
        /// </summary>
        private string _currentMotion = Animations.Down;
        /// <summary>
        /// Workspace index from 0 to 4, set by TabChanged. It decides which group of motions a
        /// setting is written to and how Rendering produces its output.
        /// </summary>
        private int _workSpace;
        private bool _animate2D;
        /// <summary>
        /// Playback cursor into the timeline. UpdateScene advances it only over frames the data
        /// manager marks as in use.
        /// </summary>
        private int _currentAnimationFrame;
        private float _prevTime;
        /// <summary>
        /// Seconds per playback step, taken as 1 divided by the timeline's checked frame count.
        /// </summary>
        private float _frameTime;
        /// <summary>
        /// Cleared when an export starts and set by cancelling the rendering dialog. It is read
        /// only between rendering stages, so the stage that is running always finishes first.
        /// </summary>
        private bool _exportCanceling;
        /// <summary>
        /// Filled through ref by RenderingSingleFrame in workspaces 3 and 4. This class destroys
        /// both textures in DestroyScene.
        /// </summary>
        private Texture2D _faceTexture;
        private Texture2D _pictureTexture;

        /// <summary>
        /// The 18 side-view motion names. Their order is the rendering order during export, and the
        /// camera loops for workspace 2 walk through them. Every name must also be a key in
        /// _sideViewRenderingMessages.
        /// </summary>
        private readonly string[] _sideViewMotionName = {
            "wait", "advance", "chant", "defence", "damage", "avoid", "trust", "swing", "projectile", "skill", "magic", "item",
            "escape", "win", "lose", "state", "sleep", "dead",
        };

        /// <summary>
        /// Localization key of the progress message for each side-view motion. AllRendering looks
        /// up each name with the indexer, which throws for a name missing here.
        /// </summary>
        private Dictionary<String, String> _sideViewRenderingMessages = new()
        {
            {"wait", "MESSAGE_RENDERING_WAIT"},
            {"advance", "MESSAGE_RENDERING_ADVANCE"},
            {"chant", "MESSAGE_RENDERING_CHANT"},
            {"defence", "MESSAGE_RENDERING_DEFENCE"},
            {"damage", "MESSAGE_RENDERING_DAMAGE"},
            {"avoid", "MESSAGE_RENDERING_EVADE"},
            {"trust", "MESSAGE_RENDERING_THRUST"},
            {"swing", "MESSAGE_RENDERING_SWING"},
            {"projectile", "MESSAGE_RENDERING_PROJECTILE"},
            {"skill", "MESSAGE_RENDERING_SKILL"},
            {"magic", "MESSAGE_RENDERING_MAGIC"},
            {"item", "MESSAGE_RENDERING_ITEM"},
            {"escape", "MESSAGE_RENDERING_ESCAPE"},
            {"win", "MESSAGE_RENDERING_WIN"},
            {"lose", "MESSAGE_RENDERING_NEAR_FALLEN"},
            {"state", "MESSAGE_RENDERING_STATUS_AILMENT"},
            {"sleep", "MESSAGE_RENDERING_SLEEP"},
            {"dead", "MESSAGE_RENDERING_FALLEN"},
        };

        protected override void StartScene()
        {
            base.StartScene();
            // Both consumers get the shared data manager before any listener or render can use it.
            vrmRenderer.DataManager = dataManager;
            frameStatus.DataManager = dataManager;
            frameStatus.CurrentMotion = Animations.Down;

            // With no project model set, the bundled actor02.vrm under StreamingAssets is
            // registered, then selected and stored as the project model by the same fixed hash.
            if (!dataManager.IsSetModel)
            {
                _vrmItem = new VrmItem
                {
                    Path = Path.Combine(Application.streamingAssetsPath, "VRM", "actor02.vrm"),
                };
                dataManager.AddItem(_vrmItem);
                dataManager.ModelSelect("cdfbc65ef87a90e0fc79b1cfc53e60fd");
                dataManager.SetProjectModelHash("cdfbc65ef87a90e0fc79b1cfc53e60fd");
            }
            else
            {
                _vrmItem = dataManager.ProjectModel();
            }

            // ProjectModel may give null. Then nothing loads, so the onLoaded chain that renders
            // and enables the controls never starts.
            if (_vrmItem != null)
            { 
                LoadModelAsync();
            }

            // Cancelling only raises the flag. The export coroutine stops at its next check.
            renderingDialog.onRejected.AddListener(() =>
            {
                _exportCanceling = true;
            });

            navBar.CanBack = true;
            navBar.CanNext = true;

            // Controls stay disabled until the first render finishes through onLoaded, Rendering
            // and RenderingComplete. The timeline and aspect are set up for the starting motion,
            // and the undo history is cleared so that this setup is not an undo step.
            AllInteractableDisable();
            EventSettings();
            ChangeTimelinePreset();
            ChangeFrameAspect();
            dataManager.ClearUndo();
        }

        /// <summary>
        /// An async void method cannot pass exceptions to its caller, so load failures are caught
        /// here. The stored model hash is cleared, and an error dialog is shown whose action goes
        /// back to the list scene.
        /// </summary>
        private async void LoadModelAsync()
        {
            try
            {
                await vrmLoader.LoadModelAsync(_vrmItem);
            }
            catch (Exception e)
            {
                dataManager.SetProjectModelHash(null);
                ShowDialog("DIALOG_TITLE_ERROR", "DIALOG_MESSAGE_LOAD_ERROR", GotoListScene, null, false, true, "", true, "BTN_CONTROL_BACK");
                Console.WriteLine("Load error: " + _vrmItem.Path);
                Console.WriteLine(e);
            }
        }

        private void EventSettings()
        {
            // Runs once the model is loaded. It keeps both model copies, then applies the current
            // workspace's outline, the current motion's blend shape and blink, and the preview and
            // render layers before the first render.
            vrmLoader.onLoaded.AddListener(() =>
            {
                _previewModel = vrmLoader.PreviewModel;
                _renderModel = vrmLoader.RenderModel;
                vrmLoader.AddGroundCollider(groundCollider);
                vrmLoader.SetOutline(dataManager.Outline(WorkspaceSettings.Types[_workSpace]));
                vrmLoader.ResetBlendShape(dataManager.BlendShape(_currentMotion), dataManager.Blink(_currentMotion));
                vrmLoader.SetPreviewLayer(dataManager.LayerIndex("preview"));
                vrmLoader.SetRenderLayer(dataManager.LayerIndex(_currentMotion));
                StartCoroutine(Rendering());
            });

            tabGroup.onTabChanged.AddListener(TabChanged);

            // Picking a motion on the panel goes through ChangeMotion, which rebuilds the timeline
            // preset and aspect, syncs the camera and re-renders.
            controlPanel.onChangState.AddListener(() =>
            {
                ChangeMotion(controlPanel.MotionName());
            });
            // While a slider is dragged, only the live model expression changes. Nothing is stored
            // and nothing is re-rendered.
            controlPanel.onChangJoyValue.AddListener((float value) =>
            {
                vrmLoader.Joy(value);
            });
            controlPanel.onChangAngryValue.AddListener((float value) =>
            {
                vrmLoader.Angry(value);
            });
            controlPanel.onChangSorrowValue.AddListener((float value) =>
            {
                vrmLoader.Sorrow(value);
            });
            controlPanel.onChangFunValue.AddListener((float value) =>
            {
                vrmLoader.Fun(value);
            });
            // On release, ChangeFacial applies all four slider values at once and stores them in
            // workspaces 3 and 4. The undo step is pushed after that store.
            controlPanel.onPointerUpJoy.AddListener(() =>
            {
                ChangeFacial();
                dataManager.PushUndo();
            });
            controlPanel.onPointerUpAngry.AddListener(() =>
            {
                ChangeFacial();
                dataManager.PushUndo();
            });
            controlPanel.onPointerUpSorrow.AddListener(() =>
            {
                ChangeFacial();
                dataManager.PushUndo();
            });
            controlPanel.onPointerUpFun.AddListener(() =>
            {
                ChangeFacial();
                dataManager.PushUndo();
            });
            // Outline and wait are stored per workspace type, not per motion. Both are ignored
            // until the model has loaded.
            controlPanel.onChangeOutline.AddListener((isOn) =>
            {
                if (_previewModel != null)
                {
                    dataManager.SetOutline(WorkspaceSettings.Types[_workSpace], isOn);
                    var outlineSetting = dataManager.Outline(WorkspaceSettings.Types[_workSpace]);
                    vrmLoader.SetOutline(outlineSetting);
                    ReRendering();
                }
            });
            controlPanel.onChangeWait.AddListener((isOn) =>
            {
                if (_previewModel != null)
                {
                    dataManager.SetWait(WorkspaceSettings.Types[_workSpace], isOn);
                    ReRendering();
                }
            });
            // The new spring bone value is written to every motion of the current workspace and
            // re-rendered before the undo push.
            controlPanel.onChangeSpringBone.AddListener((isOn) =>
            {
                ChangeSpringBone(isOn);
                dataManager.PushUndo();
            });
            controlPanel.onPointerUpStableTime.AddListener(() =>
            {
                ChangeStableTime(controlPanel.StableTime);
                dataManager.PushUndo();
            });

            // Selecting a timeline frame shows that frame's texture in the preview and refreshes
            // the frame status.
            timeline.onSelect.AddListener(UpdatePreview2D);
            // After the frame flag changes, the timeline is redrawn from the data manager's in-use
            // list and start frame, so the display always follows the stored state.
            timeline.onCheckChanged.AddListener((id, on) =>
            {
                dataManager.SetFrame(_currentMotion, id, on);
                dataManager.PushUndo();
                timeline.UpdateFrameSetting(dataManager.FrameInUseList(_currentMotion), dataManager.StartFrame(_currentMotion));
                RestoreFrameStatus();
            });
            // Warning code 0 and code 1 each show their own dialog. Any other code is ignored.
            timeline.onCheckWarning.AddListener((warn) =>
            {
                switch (warn)
                {
                    case 0:
                        ShowDialog("DIALOG_TITLE_TIMELINE_WARN", "DIALOG_MESSAGE_NOT_ALLOW_ZERO");
                        break;
                    case 1:
                        ShowDialog("DIALOG_TITLE_TIMELINE_WARN", "DIALOG_MESSAGE_OVER_LIMIT");
                        break;
                }
            });
            // Only workspaces 0 to 2 have a frame settings dialog. For indices 3 and 4 this does
            // nothing.
            timeline.onShowSettings.AddListener(() =>
            {
                switch (_workSpace)
                {
                    case 0: walkFrameSettings.Show();
                        break;
                    case 1: damageFrameSettings.Show();
                        break;
                    case 2: sideViewFrameSettings.Show();
                        break;
                }
            });
            // Restores the current motion's default frame selection and redraws the timeline.
            // Unlike a preset change, this keeps the undo history and adds a step.
            timeline.onFrameReset.AddListener(() =>
            {
                dataManager.SetDefaultFrameSetting(_currentMotion);
                timeline.UpdateFrameSetting(dataManager.FrameInUseList(_currentMotion), dataManager.StartFrame(_currentMotion));
                dataManager.PushUndo();
            });
            // Playback restarts from frame 0. UpdateScene advances before it draws, so the first
            // frame shown is the next in-use frame after 0. For example, with 4 checked frames
            // each step lasts 0.25 s.
            timeline.onPlay.AddListener(() =>
            {
                _currentAnimationFrame = 0;
                _prevTime = 0;
                _frameTime = 1.0f / timeline.CheckedFrame;
                _animate2D = true;

                frameStatus.Enable(false);
            });
            // Pausing shows the timeline's selected frame again through UpdatePreview2D and makes
            // the frame status editable again.
            timeline.onPause.AddListener(() =>
            {
                _animate2D = false;
                UpdatePreview2D();

                frameStatus.Enable(true);
            });

            frameStatus.OnCheckWarning.AddListener((warn) =>
            {
                switch (warn)
                {
                    case 0:
                        ShowDialog("DIALOG_TITLE_TIMELINE_WARN", "DIALOG_MESSAGE_NOT_ALLOW_ZERO");
                        break;
                    case 1:
                        ShowDialog("DIALOG_TITLE_TIMELINE_WARN", "DIALOG_MESSAGE_OVER_LIMIT");
                        break;
                }
            });
            // The frame status toggle edits the frame currently selected on the timeline, then
            // redraws the timeline and the status as the timeline checkbox does.
            frameStatus.OnSelectedChanged.AddListener(isOn =>
            {
                dataManager.SetFrame(_currentMotion, timeline.CurrentFrame, isOn);
                dataManager.PushUndo();
                timeline.UpdateFrameSetting(dataManager.FrameInUseList(_currentMotion), dataManager.StartFrame(_currentMotion));
                RestoreFrameStatus();
            });
            // Makes the selected timeline frame the current motion's start frame.
            frameStatus.onStartChanged.AddListener(() =>
            {
                dataManager.SetStartFrame(_currentMotion, timeline.CurrentFrame);
                dataManager.PushUndo();
                timeline.UpdateFrameSetting(dataManager.FrameInUseList(_currentMotion), dataManager.StartFrame(_currentMotion));
                RestoreFrameStatus();
            });

            // All three dialogs share one handler, which reads _workSpace to decide which motions
            // get the preset.
            walkFrameSettings.onAccepted.AddListener(PresetChanged);
            damageFrameSettings.onAccepted.AddListener(PresetChanged);
            sideViewFrameSettings.onAccepted.AddListener(PresetChanged);

            // The shutter stores the preview camera pose as the render camera pose and re-renders
            // with it.
            shutterButton.onClick.AddListener(() =>
            {
                ChangeCameraTransform();
                ReRendering();
            });

            // Reset copies the current motion's render camera back to the preview camera. Nothing
            // is stored.
            cameraResetButton.onClick.AddListener(SyncPreviewCamera);
        }

        /// <summary>
        /// The face and picture textures are created through ref by the renderer and held here, so
        /// they are destroyed together with the scene.
        /// </summary>
        protected override void DestroyScene()
        {
            base.DestroyScene();
            if (_faceTexture)
            {
                Destroy(_faceTexture);
            }
            if (_pictureTexture)
            {
                Destroy(_pictureTexture);
            }
        }

        /// <summary>
        /// Once a render has completed, the preview animator is enabled on every update and the 2D
        /// preview steps through the in-use frames at the checked frame rate.
        /// </summary>
        protected override void UpdateScene()
        {
            base.UpdateScene();
            if (_isRendered)
            {
                if (_previewModel != null)
                {
                    _previewModel.Animator.enabled = true;
                }
                // Recomputed on every update, so a change in checked frames during playback takes
                // effect at once. A float division by a count of 0 gives infinity, and then the
                // frame never advances.
                _frameTime = 1.0f / timeline.CheckedFrame;
                if (_animate2D && Time.time - _prevTime > _frameTime)
                {
                    do
                    {
                        // Skips unused frames with wrap-around. For example, with 8 frames, frames
                        // {0, 2, 5} in use and the cursor at 5, frames 6 and 7 are skipped and 0
                        // is chosen. At least one frame must be in use for the loop to end.
                        _currentAnimationFrame = (_currentAnimationFrame + 1) % timeline.NumFrame;
                    } while (!dataManager.IsFrameInUse(_currentMotion, _currentAnimationFrame));
                    var texture = timeline.TextureAt(_currentAnimationFrame);
                    if (texture != null)
                    {
                        // Sprite.Create makes a new Sprite object on each step, so the previous
                        // one is destroyed first. The texture belongs to the timeline and is kept.
                        if (preview.sprite != null)
                        {
                            Destroy(preview.sprite);
                        }
                        preview.sprite = Sprite.Create(
                            texture, new Rect(0.0f, 0.0f, texture.width, texture.height),
                            Vector2.zero);
                    }

                    // The frame status counts from 1, so cursor 0 shows as 1.
                    frameStatus.UpdateFrameIndex(_currentAnimationFrame + 1);

                    _prevTime = Time.time;
                }
            }
        }

        protected override void PrevScene()
        {
            base.PrevScene();
            ChangeScene("ListScene");
        }

        protected override void NextScene()
        {
            base.NextScene();
            ChangeScene("ResultScene");
        }

        /// <summary>
        /// Locks every control on top of the base class's. This is called before each render and
        /// export, so no setting changes while frames are being produced.
        /// </summary>
        protected override void AllInteractableDisable()
        {
            base.AllInteractableDisable();
            toolBar.Enable(false);
            timeline.Enable(false);
            controlPanel.Enable(false);
            tabGroup.Enable(false);
            frameStatus.Enable(false);
            shutterButton.interactable = false;
            cameraResetButton.interactable = false;
        }

        protected override void AllInteractableEnable()
        {
            base.AllInteractableEnable();
            toolBar.Enable(true);
            timeline.Enable(true);
            controlPanel.Enable(true);
            tabGroup.Enable(true);
            frameStatus.Enable(true);
            shutterButton.interactable = true;
            cameraResetButton.interactable = true;
        }

        /// <summary>
        /// Pushes the stored project state back into the timeline, the control panel and the
        /// renderer cameras. Workspaces 0 to 2 then re-render, and 3 and 4 go through ChangeFacial,
        /// which stores the panel values and re-renders.
        /// </summary>
        protected override void UpdateProject()
        {
            base.UpdateProject();
            RestoreFrameSetting();
            RestoreControlPanel();
            RestoreCameraPositionAndAngle();
            switch (_workSpace)
            {
                case 0:
                case 1:
                case 2:
                    ReRendering();
                    break;
                case 3:
                case 4:
                    ChangeFacial();
                    break;
            }
        }

        /// <summary>
        /// Hides the preview by making it fully transparent and destroys its sprite.
        /// StopWithoutNotify keeps onPause from firing, which would redraw the preview and
        /// re-enable the frame status during a render.
        /// </summary>
        private void StopAnimate2D()
        {
            preview.color = new Color(0, 0, 0, 0);
            if (preview.sprite != null)
            {
                Destroy(preview.sprite);
            }

            _animate2D = false;
            timeline.StopWithoutNotify();
        }

        /// <summary>
        /// When the timeline has no texture for the selected frame, the old sprite stays. The frame
        /// status is refreshed in either case.
        /// </summary>
        private void UpdatePreview2D()
        {
            var currentTexture = timeline.CurrentTexture();
            if (currentTexture != null)
            {
                if (preview.sprite != null)
                {
                    Destroy(preview.sprite);
                }

                preview.sprite = Sprite.Create(
                    currentTexture, new Rect(0.0f, 0.0f, currentTexture.width, currentTexture.height), Vector2.zero
                );
                preview.color = new Color(1, 1, 1, 1);
            }

            RestoreFrameStatus();
        }

        /// <summary>
        /// Tells the panel, the camera controller and the layout about the new workspace, and
        /// applies that workspace's outline to the model before re-rendering.
        /// </summary>
        private void TabChanged(int workSpace)
        {
            _workSpace = workSpace;
            controlPanel.mode = workSpace;
            previewCameraController.Mode = workSpace;
            ChangeWorkspace(workSpace);
            vrmLoader.SetOutline(dataManager.Outline(WorkspaceSettings.Types[workSpace]));

            // Only the workspace's own image preview stays visible. The other one is made
            // transparent and its sprite is destroyed.
            if (workSpace != 3)
            {
                facePreview.color = new Color(0, 0, 0, 0);
                if (facePreview.sprite != null)
                {
                    Destroy(facePreview.sprite);
                }
            }
            if (workSpace != 4)
            {
                picturePreview.color = new Color(0, 0, 0, 0);
                if (picturePreview.sprite != null)
                {
                    Destroy(picturePreview.sprite);
                }
            }

            // Undo history does not carry over between workspaces. ChangeMotion with the panel's
            // motion then loads the new workspace's motion and re-renders.
            dataManager.ClearUndo();
            ChangeMotion(controlPanel.MotionName());
        }

        /// <summary>
        /// Workspaces 0 to 2 show the timeline and the frame status and leave a 320-pixel bottom
        /// margin for them. Workspaces 3 and 4 hide both and use a 100-pixel margin.
        /// </summary>
        private void ChangeWorkspace(int index)
        {
            switch (index)
            {
                case 0:
                case 1:
                case 2:
                    timeline.gameObject.SetActive(true);
                    frameStatus.gameObject.SetActive(true);
                    previewPanel.GetComponent<RectTransform>().offsetMin = new Vector2(0, 320);
                    break;
                case 3:
                    timeline.gameObject.SetActive(false);
                    frameStatus.gameObject.SetActive(false);
                    previewPanel.GetComponent<RectTransform>().offsetMin = new Vector2(0, 100);
                    break;
                case 4:
                    timeline.gameObject.SetActive(false);
                    frameStatus.gameObject.SetActive(false);
                    previewPanel.GetComponent<RectTransform>().offsetMin = new Vector2(0, 100);
                    break;
            }
        }

        /// <summary>
        /// Applies the accepted preset to every motion of the current workspace and resets each
        /// motion's frame selection to the preset default.
        /// </summary>
        private void PresetChanged()
        {
            switch (_workSpace)
            {
                case 0:
                    dataManager.PresetChanged(Animations.Down, walkFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Up, walkFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Right, walkFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Left, walkFrameSettings.Preset);
                    dataManager.SetDefaultFrameSetting(Animations.Down);
                    dataManager.SetDefaultFrameSetting(Animations.Up);
                    dataManager.SetDefaultFrameSetting(Animations.Right);
                    dataManager.SetDefaultFrameSetting(Animations.Left);
                    break;
                case 1:
                    dataManager.PresetChanged(Animations.FieldDamage, damageFrameSettings.Preset);
                    dataManager.SetDefaultFrameSetting(Animations.FieldDamage);
                    break;
                case 2:
                    dataManager.PresetChanged(Animations.Advance, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Wait, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Chant, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Defence, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Damage, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Avoid, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Trust, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Swing, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Projectile, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Skill, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Magic, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Item, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Escape, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Win, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Lose, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.State, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Sleep, sideViewFrameSettings.Preset);
                    dataManager.PresetChanged(Animations.Dead, sideViewFrameSettings.Preset);
                    dataManager.SetDefaultFrameSetting(Animations.Advance);
                    dataManager.SetDefaultFrameSetting(Animations.Wait);
                    dataManager.SetDefaultFrameSetting(Animations.Chant);
                    dataManager.SetDefaultFrameSetting(Animations.Defence);
                    dataManager.SetDefaultFrameSetting(Animations.Damage);
                    dataManager.SetDefaultFrameSetting(Animations.Avoid);
                    dataManager.SetDefaultFrameSetting(Animations.Trust);
                    dataManager.SetDefaultFrameSetting(Animations.Swing);
                    dataManager.SetDefaultFrameSetting(Animations.Projectile);
                    dataManager.SetDefaultFrameSetting(Animations.Skill);
                    dataManager.SetDefaultFrameSetting(Animations.Magic);
                    dataManager.SetDefaultFrameSetting(Animations.Item);
                    dataManager.SetDefaultFrameSetting(Animations.Escape);
                    dataManager.SetDefaultFrameSetting(Animations.Win);
                    dataManager.SetDefaultFrameSetting(Animations.Lose);
                    dataManager.SetDefaultFrameSetting(Animations.State);
                    dataManager.SetDefaultFrameSetting(Animations.Sleep);
                    dataManager.SetDefaultFrameSetting(Animations.Dead);
                    break;
            }
            // Only the current motion's timeline is redrawn here. The other motions' new settings
            // are read when they are selected.
            timeline.UpdateFrameSetting(dataManager.FrameInUseList(_currentMotion),
                dataManager.StartFrame(_currentMotion));
            ChangeTimelinePreset();
            ChangeFrameAspect();
            // A preset change is not undoable, because the history is cleared before the
            // re-render.
            dataManager.ClearUndo();
            ReRendering();
        }

        /// <summary>
        /// The timeline frame size comes from the preset. A frame type of "status" limits the
        /// frames to statusMax, and any other type limits them to attackMax.
        /// </summary>
        private void ChangeTimelinePreset()
        {
            var preset = dataManager.Preset(_currentMotion);
            timeline.FrameWidth = preset.size.width;
            timeline.FrameHeight = preset.size.height;
            timeline.FrameLimit = preset.frame.type == "status" ? preset.frame.statusMax : preset.frame.attackMax;
        }

        /// <summary>
        /// The aspect is width over height as a float. For example, a 96 × 64 preset gives 1.5,
        /// which is shared by the preview image fitter and the camera finder.
        /// </summary>
        private void ChangeFrameAspect()
        {
            var preset = dataManager.Preset(_currentMotion);
            var aspect = (float)preset.size.width / preset.size.height;
            preview.GetComponent<AspectRatioFitter>().aspectRatio = aspect;
            previewCameraController.FinderAspect = aspect;
        }

        /// <summary>
        /// Order matters. The current motion is set first because the preset, aspect, camera sync
        /// and render that follow all read it.
        /// </summary>
        private void ChangeMotion(string motionName)
        {
            _currentMotion = motionName;
            frameStatus.CurrentMotion = motionName;
            vrmLoader.ResetBlendShape(dataManager.BlendShape(motionName), dataManager.Blink(motionName));
            ChangeTimelinePreset();
            ChangeFrameAspect();
            SyncPreviewCamera();
            ReRendering();
        }

        /// <summary>
        /// All four expression values are applied to the model. They are stored, under "face" or
        /// "picture", and re-rendered only in workspaces 3 and 4. In other workspaces this only
        /// changes the live model.
        /// </summary>
        private void ChangeFacial()
        {
            vrmLoader.Joy(controlPanel.JoyValue);
            vrmLoader.Angry(controlPanel.AngryValue);
            vrmLoader.Sorrow(controlPanel.SorrowValue);
            vrmLoader.Fun(controlPanel.FunValue);
            switch (_workSpace)
            {
                case 3:
                    dataManager.SetBlendShape("face", controlPanel.JoyValue, controlPanel.AngryValue,
                        controlPanel.SorrowValue, controlPanel.FunValue);
                    ReRendering();
                    break;
                case 4:
                    dataManager.SetBlendShape("picture", controlPanel.JoyValue, controlPanel.AngryValue,
                        controlPanel.SorrowValue, controlPanel.FunValue);
                    ReRendering();
                    break;
            }
        }
        
        /// <summary>
        /// Writes one stable time to every motion of the current workspace: four walk motions,
        /// field damage, the 18 side-view motions, face, or picture. Then it re-renders.
        /// </summary>
        private void ChangeStableTime(float stableTime)
        {
            switch (_workSpace)
            {
                case 0:
                    dataManager.SetStableTime(Animations.Down, stableTime);
                    dataManager.SetStableTime(Animations.Up, stableTime);
                    dataManager.SetStableTime(Animations.Left, stableTime);
                    dataManager.SetStableTime(Animations.Right, stableTime);
                    break;
                case 1:
                    dataManager.SetStableTime(Animations.FieldDamage, stableTime);
                    break;
                case 2:
                    dataManager.SetStableTime(Animations.Advance, stableTime);
                    dataManager.SetStableTime(Animations.Wait, stableTime);
                    dataManager.SetStableTime(Animations.Chant, stableTime);
                    dataManager.SetStableTime(Animations.Defence, stableTime);
                    dataManager.SetStableTime(Animations.Damage, stableTime);
                    dataManager.SetStableTime(Animations.Avoid, stableTime);
                    dataManager.SetStableTime(Animations.Trust, stableTime);
                    dataManager.SetStableTime(Animations.Swing, stableTime);
                    dataManager.SetStableTime(Animations.Projectile, stableTime);
                    dataManager.SetStableTime(Animations.Skill, stableTime);
                    dataManager.SetStableTime(Animations.Magic, stableTime);
                    dataManager.SetStableTime(Animations.Item, stableTime);
                    dataManager.SetStableTime(Animations.Escape, stableTime);
                    dataManager.SetStableTime(Animations.Win, stableTime);
                    dataManager.SetStableTime(Animations.Lose, stableTime);
                    dataManager.SetStableTime(Animations.State, stableTime);
                    dataManager.SetStableTime(Animations.Sleep, stableTime);
                    dataManager.SetStableTime(Animations.Dead, stableTime);
                    break;
                case 3:
                    dataManager.SetStableTime(Animations.Face, stableTime);
                    break;
                case 4:
                    dataManager.SetStableTime(Animations.Picture, stableTime);
                    break;
            }
            ReRendering();
        }

        /// <summary>
        /// Same grouping by workspace as ChangeStableTime, but for the spring bone flag, followed
        /// by a re-render.
        /// </summary>
        private void ChangeSpringBone(bool springBone)
        {
            switch (_workSpace)
            {
                case 0:
                    dataManager.SetSpringBone(Animations.Down, springBone);
                    dataManager.SetSpringBone(Animations.Up, springBone);
                    dataManager.SetSpringBone(Animations.Left, springBone);
                    dataManager.SetSpringBone(Animations.Right, springBone);
                    break;
                case 1:
                    dataManager.SetSpringBone(Animations.FieldDamage, springBone);
                    break;
                case 2:
                    dataManager.SetSpringBone(Animations.Advance, springBone);
                    dataManager.SetSpringBone(Animations.Wait, springBone);
                    dataManager.SetSpringBone(Animations.Chant, springBone);
                    dataManager.SetSpringBone(Animations.Defence, springBone);
                    dataManager.SetSpringBone(Animations.Damage, springBone);
                    dataManager.SetSpringBone(Animations.Avoid, springBone);
                    dataManager.SetSpringBone(Animations.Trust, springBone);
                    dataManager.SetSpringBone(Animations.Swing, springBone);
                    dataManager.SetSpringBone(Animations.Projectile, springBone);
                    dataManager.SetSpringBone(Animations.Skill, springBone);
                    dataManager.SetSpringBone(Animations.Magic, springBone);
                    dataManager.SetSpringBone(Animations.Item, springBone);
                    dataManager.SetSpringBone(Animations.Escape, springBone);
                    dataManager.SetSpringBone(Animations.Win, springBone);
                    dataManager.SetSpringBone(Animations.Lose, springBone);
                    dataManager.SetSpringBone(Animations.State, springBone);
                    dataManager.SetSpringBone(Animations.Sleep, springBone);
                    dataManager.SetSpringBone(Animations.Dead, springBone);
                    break;
                case 3:
                    dataManager.SetSpringBone(Animations.Face, springBone);
                    break;
                case 4:
                    dataManager.SetSpringBone(Animations.Picture, springBone);
                    break;
            }
            ReRendering();
        }

        /// <summary>
        /// Takes the render camera of the current motion and copies its angle into the preview
        /// camera.
        /// </summary>
        private void SyncPreviewCamera()
        {
            var renderCamera = vrmRenderer.RenderCamera(_currentMotion);
            previewCameraController.SetPreviewCameraAngle(renderCamera);
        }

        /// <summary>
        /// Copies each stored camera pose of the current workspace's motions into the renderer's
        /// cameras. It ends by syncing the preview camera to the current motion.
        /// </summary>
        private void RestoreCameraPositionAndAngle()
        {
            (Vector3 Position, Quaternion Rotation) pa;
            switch (_workSpace)
            {
                case 0:
                    pa = dataManager.CameraPositionAndAngle(Animations.Down);
                    vrmRenderer.SetCameraPositionAndRotation(Animations.Down, pa.Position, pa.Rotation);
                    pa = dataManager.CameraPositionAndAngle(Animations.Up);
                    vrmRenderer.SetCameraPositionAndRotation(Animations.Up, pa.Position, pa.Rotation);
                    pa = dataManager.CameraPositionAndAngle(Animations.Left);
                    vrmRenderer.SetCameraPositionAndRotation(Animations.Left, pa.Position, pa.Rotation);
                    pa = dataManager.CameraPositionAndAngle(Animations.Right);
                    vrmRenderer.SetCameraPositionAndRotation(Animations.Right, pa.Position, pa.Rotation);
                    break;
                case 1:
                    pa = dataManager.CameraPositionAndAngle(Animations.FieldDamage);
                    vrmRenderer.SetCameraPositionAndRotation(Animations.FieldDamage, pa.Position, pa.Rotation);
                    break;
                case 2:
                    foreach (var motion in _sideViewMotionName)
                    {
                        pa = dataManager.CameraPositionAndAngle(motion);
                        vrmRenderer.SetCameraPositionAndRotation(motion, pa.Position, pa.Rotation);
                    }
                    break;
                case 3:
                    pa = dataManager.CameraPositionAndAngle(Animations.Face);
                    vrmRenderer.SetCameraPositionAndRotation(Animations.Face, pa.Position, pa.Rotation);
                    break;
                case 4:
                    pa = dataManager.CameraPositionAndAngle(Animations.Picture);
                    vrmRenderer.SetCameraPositionAndRotation(Animations.Picture, pa.Position, pa.Rotation);
                    break;
            }
            SyncPreviewCamera();
        }

        /// <summary>
        /// Walk and field damage store the pose only for the current motion, while side view stores
        /// it for all 18 motions. The undo step is pushed only when the renderer reports that it
        /// accepted the pose for the workspace's default motion.
        /// </summary>
        private void ChangeCameraTransform()
        {
            var t = previewCameraController.CameraPositionAndRotation();
            switch (_workSpace)
            {
                case 0:
                case 1:
                    dataManager.SetCameraPositionAndAngle(_currentMotion, t.Position, t.Rotation);
                    break;
                case 2:
                    foreach (var motion in _sideViewMotionName)
                    {
                        dataManager.SetCameraPositionAndAngle(motion, t.Position, t.Rotation);
                    }
                    break;
                case 3:
                    dataManager.SetCameraPositionAndAngle(Animations.Face, t.Position, t.Rotation);
                    break;
                case 4:
                    dataManager.SetCameraPositionAndAngle(Animations.Picture, t.Position, t.Rotation);
                    break;
            }
            if (vrmRenderer.SetCameraPositionAndRotation(WorkspaceSettings.DefaultMotionName[_workSpace], t.Position, t.Rotation))
            {
                dataManager.PushUndo();
            }
        }

        /// <summary>
        /// The flag is cleared first so UpdateScene stops playback. Then the preview is hidden, the
        /// UI is locked and the render layer is switched to the current motion before the render
        /// starts.
        /// </summary>
        private void ReRendering()
        {
            _isRendered = false;
            StopAnimate2D();
            AllInteractableDisable();
            vrmLoader.SetRenderLayer(dataManager.LayerIndex(_currentMotion));
            StartCoroutine(Rendering());
        }

        /// <summary>
        /// Camera fitting and the animator reset are awaited before anything is drawn. Workspaces 0
        /// to 2 render frames into the timeline, which calls RenderingComplete when done.
        /// Workspaces 3 and 4 render one frame at once and call it directly.
        /// </summary>
        private IEnumerator Rendering()
        {
            yield return StartCoroutine(AutoFitCameraOnce());
            yield return StartCoroutine(vrmLoader.ResetAnimatorController(_currentMotion, 
                dataManager.StableTime(_currentMotion), dataManager.SpringBone(_currentMotion)));
            switch (_workSpace)
            {
                case 0:
                case 1:
                case 2:
                    StartCoroutine(vrmRenderer.RenderingToTimeline(_currentMotion, RenderingComplete));
                    break;
                case 3:
                    vrmRenderer.RenderingSingleFrame(_currentMotion, ref _faceTexture);
                    if (facePreview.sprite != null)
                    {
                        Destroy(facePreview.sprite);
                    }
                    // The sprite rect is fixed at 288 × 288, so the face texture must be at least
                    // that large.
                    facePreview.sprite = Sprite.Create(_faceTexture, new Rect(0, 0, 288, 288), Vector2.zero);
                    facePreview.color = new Color(1, 1, 1, 1);
                    RenderingComplete();
                    break;
                case 4:
                    vrmRenderer.RenderingSingleFrame(_currentMotion, ref _pictureTexture);
                    if (picturePreview.sprite != null)
                    {
                        Destroy(picturePreview.sprite);
                    }
                    // The sprite rect is fixed at 720 × 924, so the picture texture must be at
                    // least that large.
                    picturePreview.sprite = Sprite.Create(_pictureTexture, new Rect(0, 0, 720, 924), Vector2.zero);
                    picturePreview.color = new Color(1, 1, 1, 1);
                    RenderingComplete();
                    break;
            }
        }

        /// <summary>
        /// When the data manager does not report the cameras as fitted, the renderer fits them
        /// while a dialog is shown. Each motion's fitted pose is then stored and flagged as fitted.
        /// Otherwise the stored poses are restored into the renderer.
        /// </summary>
        private IEnumerator AutoFitCameraOnce()
        {
            if(!dataManager.IsCameraAutoFit())
            {
                ShowDialog("DIALOG_TITLE_CAMERA_SETTING", "DIALOG_MESSAGE_CAMERA_SETTING", null, null, false, false,
                    "\uE88E", true);
                yield return StartCoroutine(vrmRenderer.AutoFitCamera());
                SyncPreviewCamera();
                foreach (var motion in Animations.Motions)
                {
                    Transform t = vrmRenderer.RenderCamera(motion).transform;
                    dataManager.SetCameraPositionAndAngle(motion, t.position, t.rotation);
                    dataManager.SetCameraAutoFitting(motion,true);
                }
                // The fitted poses are pushed as an undo step and the history is then cleared,
                // before the dialog closes.
                dataManager.PushUndo();
                dataManager.ClearUndo();
                CloseDialog();
            }
            else
            {
                vrmRenderer.RestoreAllCameraPositionAndRotation();
                SyncPreviewCamera();
            }
        }

        /// <summary>
        /// The end of every render. It allows playback again, reloads the timeline, frame status
        /// and panel from the data, and unlocks the UI.
        /// </summary>
        private void RenderingComplete()
        {
            _isRendered = true;
            RestoreFrameSetting();
            RestoreFrameStatus();
            RestoreControlPanel();
            AllInteractableEnable();
        }

        /// <summary>
        /// In workspaces 0 to 2 the timeline is redrawn and its selection goes back to frame 0.
        /// Workspaces 3 and 4 have no timeline.
        /// </summary>
        private void RestoreFrameSetting()
        {
            switch (_workSpace)
            {
                case 0:
                case 1:
                case 2:
                    timeline.UpdateFrameSetting(dataManager.FrameInUseList(_currentMotion),
                        dataManager.StartFrame(_currentMotion));
                    timeline.SetSelectedFrame(0);
                    break;
                case 3:
                case 4:
                    break;
            }
        }

        /// <summary>
        /// The start-frame check uses the frame's index among the in-use frames, not its timeline
        /// index. It is made only for an in-use frame whose index is not negative.
        /// </summary>
        private void RestoreFrameStatus()
        {
            var isFrameInUse = dataManager.IsFrameInUse(_currentMotion, timeline.CurrentFrame);
            var frameInUseIndex = dataManager.FrameInUseIndex(_currentMotion, timeline.CurrentFrame);
            var isStartFrame = isFrameInUse && frameInUseIndex >= 0 && dataManager.IsStartFrame(_currentMotion, frameInUseIndex);
            frameStatus.UpdateStatus(timeline.CurrentFrame + 1,
                dataManager.IsFrameInUse(_currentMotion, timeline.CurrentFrame), isStartFrame);
        }

        /// <summary>
        /// The WithoutNotify setters keep the panel's listeners from storing values and
        /// re-rendering again. Stable time and spring bone are shown from the workspace's default
        /// motion.
        /// </summary>
        private void RestoreControlPanel()
        {
            controlPanel.SetOutlineWithoutNotify(dataManager.Outline(WorkspaceSettings.Types[_workSpace]).enabled);
            controlPanel.SetWaitWithoutNotify(dataManager.Wait(WorkspaceSettings.Types[_workSpace]));
            controlPanel.SetStableTimeWithoutNotify(dataManager.StableTime(WorkspaceSettings.DefaultMotionName[_workSpace]));
            controlPanel.SetSpringBoneWithoutNotify(dataManager.SpringBone(WorkspaceSettings.DefaultMotionName[_workSpace]));
            // Only the face and picture workspaces show stored expression values. In the other
            // workspaces the sliders keep their current positions.
            switch (_workSpace)
            {
                case 3:
                case 4:
                    var motion = WorkspaceSettings.DefaultMotionName[_workSpace];
                    var values = dataManager.BlendShape(motion);
                    controlPanel.RestoreBlendShape(values.joy, values.angry, values.sorrow, values.fun);
                    break;
            }
        }

        /// <summary>
        /// Sets a fixed black, world-space-width outline on every renderer under the model. Reading
        /// Renderer.material gives each renderer its own material instance.
        /// </summary>
        private void SetOutline(VrmWrapper vrm)
        {
            foreach (var mesh in vrm.Instance.gameObject.transform.GetComponentsInChildren<Transform>())
            {
                if (mesh.GetComponent<Renderer>())
                {
                    var mat = mesh.GetComponent<Renderer>().material;
                    mat.SetColor(OutlineColor, Color.black);
                    mat.SetFloat(OutlineColorMode, 0);
                    mat.SetFloat(OutlineWidth, 1);
                    mat.SetFloat(OutlineWidthMode, 1);
                    mat.EnableKeyword("MTOON_OUTLINE_WIDTH_WORLD");
                    mat.DisableKeyword("MTOON_OUTLINE_WIDTH_SCREEN");
                    mat.EnableKeyword("MTOON_OUTLINE_COLOR_FIXED");
                    mat.DisableKeyword("MTOON_OUTLINE_COLOR_MIXED");
                }
            }
        }

        /// <summary>
        /// The render-only animator is reset once, with the Down motion's stable time and spring
        /// bone. Each walk motion is then rendered to textures in its own pass, in Down, Up, Left,
        /// Right order.
        /// </summary>
        private IEnumerator WalkRendering(Action complete)
        {
            var walkMotions = new[] {Animations.Down, Animations.Up, Animations.Left, Animations.Right};
            yield return StartCoroutine(vrmLoader.ResetAnimatorControllerRenderOnly(walkMotions[0], 
                dataManager.StableTime(walkMotions[0]), dataManager.SpringBone(walkMotions[0])));
            foreach (var motion in walkMotions)
            {
                var motions = new[] { motion };
                yield return StartCoroutine(vrmRenderer.RenderingToTextures(motions));
            }
            complete();
        }

        /// <summary>
        /// Resets the render-only animator with field damage's own settings, then renders that one
        /// motion to textures.
        /// </summary>
        private IEnumerator FieldDamageRendering(Action complete)
        {
            var motions = new[] { Animations.FieldDamage };
            yield return StartCoroutine(vrmLoader.ResetAnimatorControllerRenderOnly(motions[0],
                dataManager.StableTime(motions[0]), dataManager.SpringBone(motions[0])));
            yield return StartCoroutine(vrmRenderer.RenderingToTextures(motions));
            complete();
        }

        /// <summary>
        /// Face and picture are rendered in one pass, using the Face motion's stable time and
        /// spring bone for both.
        /// </summary>
        private IEnumerator FaceAndPictureRendering(Action complete)
        {
            yield return StartCoroutine(vrmLoader.ResetAnimatorControllerRenderOnly(Animations.Face,
                dataManager.StableTime(Animations.Face), dataManager.SpringBone(Animations.Face)));
            yield return StartCoroutine(vrmRenderer.RenderingFaceAndPictureToTextures());
            complete();
        }

        /// <summary>
        /// Only motions the texture store reports as able to composite are built. Each is built at
        /// its preset's frame width and height.
        /// </summary>
        private void CompositionTextures()
        {
            foreach (var motion in Animations.Motions)
            {
                if (renderedTextures.CanComposite(motion))
                {
                    var preset = dataManager.Preset(motion);
                    renderedTextures.CompositionTextures(motion, preset.size.width, preset.size.height);
                }
            }
        }

        /// <summary>
        /// An empty path from the save panel, including a cancelled panel, ends the export before
        /// anything renders.
        /// </summary>
        public override void OnExport()
        {
            var destinationPath = StandaloneFileBrowser.SaveFilePanel("",
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "NewActor", "png");
            if (string.IsNullOrEmpty(destinationPath))
            {
                return;
            }
            // Only the folder and the name without its extension are kept. Choosing "Hero.png"
            // gives the base name "Hero", which Export then uses to build each file name.
            var exportDirName = Path.GetDirectoryName(destinationPath);
            var exportBaseName = Path.GetFileNameWithoutExtension(destinationPath);
            _exportCanceling = false;
            renderingDialog.LocalizedTitle.SetKey("DIALOG_TITLE_EXPORTING");
            renderingDialog.LocalizedMessage.SetKey("BLANK");
            // Only cancel is enabled while the export runs. OK is enabled in the completion
            // callback.
            renderingDialog.DisableOk();
            renderingDialog.EnableCancel();
            renderingDialog.Show();
            // This callback runs both after a finished export and after a cancel. It also starts
            // ResetRenderVrm, which sets the render model back to the current motion's animator,
            // outline and expression.
            StartCoroutine(AllRendering(true, () =>
            {
                renderingDialog.HideImage();
                renderingDialog.ShowIcon();
                renderingDialog.LocalizedTitle.SetKey("DIALOG_TITLE_COMPLETE");
                renderingDialog.LocalizedMessage.SetKey("DIALOG_MESSAGE_COMPLETE");
                renderingDialog.EnableOk();
                renderingDialog.DisableCancel();
                StartCoroutine(ResetRenderVrm());
                // A cancel leaves the flag cleared, so 2D playback is let go on again.
                _isRendered = true;
                AllInteractableEnable();
            }, exportDirName, exportBaseName));
        }

        /// <summary>
        /// Renders in a fixed order: walk, field damage, each side-view motion, then face and
        /// picture. Every motion's textures must exist before compositing and export. A cancel
        /// found after a stage calls complete and ends without compositing or exporting.
        /// </summary>
        protected override IEnumerator AllRendering(bool forceAll, Action complete, string exportDir = "", string exportName = "")
        {
            _isRendered = false;
            AllInteractableDisable();

            // Walk
            renderingDialog.LocalizedMessage.SetKey("MESSAGE_RENDERING_WALK");
            yield return StartCoroutine(WalkRendering(() => { }));
            if (_exportCanceling)
            {
                complete();
                yield break;
            }
            
            // FieldDamage
            renderingDialog.LocalizedMessage.SetKey("MESSAGE_RENDERING_FIELD_DAMAGE");
            yield return StartCoroutine(FieldDamageRendering(() => { }));
            if (_exportCanceling)
            {
                complete();
                yield break;
            }
            
            // Sideview
            foreach (var motion in _sideViewMotionName)
            {
                // The progress message switches before each side-view motion, and each motion gets
                // its own animator reset with its own stable time and spring bone.
                renderingDialog.LocalizedMessage.SetKey(_sideViewRenderingMessages[motion]);
                var motions = new[] { motion };
                yield return StartCoroutine(vrmLoader.ResetAnimatorControllerRenderOnly(motion,
                    dataManager.StableTime(motion), dataManager.SpringBone(motion)));
                yield return StartCoroutine(vrmRenderer.RenderingToTextures(motions));
                if (_exportCanceling)
                {
                    complete();
                    yield break;
                }
            }
            
            // Face And Picture
            renderingDialog.LocalizedMessage.SetKey("MESSAGE_RENDERING_FACE_AND_PICTURE");
            yield return StartCoroutine(FaceAndPictureRendering(() => { }));
            if (_exportCanceling)
            {
                complete();
                yield break;
            }
            
            CompositionTextures();
            // Unity runs a yielded IEnumerator as a nested coroutine, so complete below waits
            // until all files are written.
            yield return Export(forceAll, () => { }, exportDir, exportName);
            _isRendered = true;
            complete();
        }

        /// <summary>
        /// Starts the immediate animator reset without waiting for it. Outline and expression are
        /// then applied to the render model only, and one frame is yielded.
        /// </summary>
        IEnumerator ResetRenderVrm()
        {
            StartCoroutine(vrmLoader.ResetAnimatorControllerRenderOnlyImmediate(_currentMotion));
            vrmLoader.SetOutlineRenderOnly(dataManager.Outline(WorkspaceSettings.Types[_workSpace]));
            vrmLoader.ResetBlendShapeRenderOnly(dataManager.BlendShape(_currentMotion), dataManager.Blink(_currentMotion));
            yield return null;
        }

        /// <summary>
        /// Empty folder or base name ends the export silently, without writing and without calling
        /// complete.
        /// </summary>
        IEnumerator Export(bool forceAll, Action complete, string exportDir = "", string exportName = "")
        {
            if (string.IsNullOrEmpty(exportDir))
            {
                yield break;
            }
            if (string.IsNullOrEmpty(exportName))
            {
                yield break;
            }

            var dir = exportDir;
            var baseName = exportName;
            if (string.IsNullOrEmpty(baseName))
            {
                throw new Exception("No base name specified.");
            }

            // The 25 exported motions: 4 walk motions, field damage, 18 side-view motions, face
            // and picture. Every one of them must be rendered, otherwise an exception stops the
            // export.
            var motions = new List<string>();
            motions.Add(Animations.Down);
            motions.Add(Animations.Up);
            motions.Add(Animations.Left);
            motions.Add(Animations.Right);
            motions.Add(Animations.FieldDamage);
            motions.Add(Animations.Advance);
            motions.Add(Animations.Wait);
            motions.Add(Animations.Chant);
            motions.Add(Animations.Defence);
            motions.Add(Animations.Damage);
            motions.Add(Animations.Avoid);
            motions.Add(Animations.Trust);
            motions.Add(Animations.Swing);
            motions.Add(Animations.Projectile);
            motions.Add(Animations.Skill);
            motions.Add(Animations.Magic);
            motions.Add(Animations.Item);
            motions.Add(Animations.Escape);
            motions.Add(Animations.Win);
            motions.Add(Animations.Lose);
            motions.Add(Animations.State);
            motions.Add(Animations.Sleep);
            motions.Add(Animations.Dead);
            motions.Add(Animations.Face);
            motions.Add(Animations.Picture);
            foreach (var motion in motions)
            {
                if (!renderedTextures.IsRendered(motion))
                {
                    throw new Exception("Not yet rendered: " + motion);
                }

                // Frame-based files end with the number of frames in use. For example, with base
                // "Hero" and 4 frames in use, Avoid is written as "Hero_evade_4.png", and Face as
                // "charaface_Hero.png".
                var prefix = "";
                var numFrames = dataManager.NumFrameInUse(motion).ToString();
                var extension = "png";
                switch (motion)
                {
                    case Animations.Down:
                    case Animations.Up:
                    case Animations.Left:
                    case Animations.Right:
                        prefix = baseName + "_walk_" + motion + "_" + numFrames;
                        break;
                    case Animations.FieldDamage:
                        prefix = baseName + "_fielddamage_" + numFrames;
                        break;
                    case Animations.Avoid:
                        prefix = baseName + "_evade_" + numFrames;
                        break;
                    case Animations.Trust:
                        prefix = baseName + "_thrust_" + numFrames;
                        break;
                    case Animations.Lose:
                        prefix = baseName + "_near_fallen_" + numFrames;
                        break;
                    case Animations.Dead:
                        prefix = baseName + "_fallen_" + numFrames;
                        break;
                    case Animations.State:
                        prefix = baseName + "_status_ailment_" + numFrames;
                        break;
                    case Animations.Defence:
                        prefix = baseName + "_defend_" + numFrames;
                        break;
                    case Animations.Sleep:
                    case Animations.Advance:
                    case Animations.Wait:
                    case Animations.Chant:
                    case Animations.Damage:
                    case Animations.Swing:
                    case Animations.Projectile:
                    case Animations.Skill:
                    case Animations.Magic:
                    case Animations.Item:
                    case Animations.Escape:
                    case Animations.Win:
                        // These motions use their own motion name as the file part between the
                        // base name and the frame count.
                        prefix = baseName + "_" + motion + "_" + numFrames;
                        break;
                    case Animations.Face:
                        prefix = "charaface_" + baseName;
                        break;
                    case Animations.Picture:
                        prefix = "charaupperbody" + baseName;
                        break;
                    // A motion missing from the cases above throws, stopping the export.
                    default: throw new Exception();
                }

                var fileName = prefix + "." + extension;
                var outputPath = Path.Combine(dir, fileName);
                // A failed write hides the progress dialog, shows an error dialog and logs the
                // path and exception. The loop then goes on to the next motion.
                try
                {
                    File.WriteAllBytes(outputPath, renderedTextures.FinalTexture(motion).EncodeToPNG());
                }
                catch (Exception e)
                {
                    renderingDialog.Hide();
                    ShowDialog("DIALOG_TITLE_ERROR", "BLANK");
                    Console.WriteLine("Export error: " + outputPath);
                    Console.WriteLine(e);
                }
                
                // One file is written per frame, so the UI keeps updating while the export runs.
                yield return null;
            }
            complete();
        }
    }
}
