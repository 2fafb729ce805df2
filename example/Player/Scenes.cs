using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VRM;
using SELLEREN.VrmCC.Data;
using SELLEREN.VrmCC.Localization;
using SELLEREN.VrmCC.Ui;
using DialogT = SELLEREN.VrmCC.Ui.Dialog;
using ListSceneT = SELLEREN.VrmCC.ListScene;
using ModelSceneT = SELLEREN.VrmCC.ModelScene;
using ResultSceneT = SELLEREN.VrmCC.ResultScene;
using ThumbnailT = SELLEREN.VrmCC.Ui.Thumbnail;

namespace SELLEREN.VrmCC.Player
{
    /// <summary>
    /// The scenes and prefabs, as their scene files would hold them: the project's components,
    /// joined by the names of their serialized fields, with the values set in the editor.
    /// </summary>
    public static class Scenes
    {
        /// <summary>The animator controller is missing art: VRMLoader gets a blank one.</summary>
        public static RuntimeAnimatorController AnimatorController { get; private set; }

        // Side-view motion keys and the label keys of their dropdown options.
        private static readonly Dictionary<string, string> MotionLabels = new Dictionary<string, string>
        {
            ["advance"] = "ADVANCE", ["wait"] = "WAIT", ["chant"] = "CHANT", ["defence"] = "DEFENCE",
            ["damage"] = "DAMAGE", ["avoid"] = "EVADE", ["trust"] = "THRUST", ["swing"] = "SWING",
            ["projectile"] = "PROJECTILE", ["skill"] = "SKILL", ["magic"] = "MAGIC", ["item"] = "ITEM",
            ["escape"] = "ESCAPE", ["win"] = "WIN", ["lose"] = "NEAR_FALLEN", ["state"] = "STATUS_AILMENT",
            ["sleep"] = "SLEEP", ["dead"] = "FALLEN",
        };

        // The side-view dropdown of the control panel lists them in ControlPanel's order.
        private static readonly string[] ControlPanelMotions =
        {
            "advance", "wait", "chant", "defence", "damage", "avoid", "trust", "swing", "projectile",
            "skill", "magic", "item", "escape", "win", "lose", "state", "sleep", "dead",
        };

        /// <summary>Layers (project settings), the blank controller, the scenes and the prefabs.</summary>
        public static void RegisterAll()
        {
            // The index is the layer number and null leaves that slot unnamed. So "Preview" is
            // layer 8, and Mask("Preview") is 1 << 8 = 256.
            string[] layers =
            {
                "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
                "Preview", "Down", "Up", "Left", "Right", "FieldDamage", "SideView", "Face", "Picture",
            };
            for (var i = 0; i < layers.Length; i++)
                if (layers[i] != null)
                    LayerMask.RegisterLayer(i, layers[i]);
            // A new controller is made on each call. Rig hands VRMLoader whichever controller
            // exists when a scene is built, so this must run before any scene loads.
            AnimatorController = new RuntimeAnimatorController { name = "VrmCCAnimator" };
            // Only these four names can be loaded, and Commands searches the same four.
            SceneManager.RegisterScene("ManagerScene", ManagerScene);
            SceneManager.RegisterScene("ListScene", ListScene);
            SceneManager.RegisterScene("ModelScene", ModelScene);
            SceneManager.RegisterScene("ResultScene", ResultScene);
            Resources.RegisterPrefab("Dialog", Dialog);
            Resources.RegisterPrefab("Thumbnail", Thumbnail);
        }

        /// <summary>
        /// Loads the first scene, as the player does. SceneLoader remembers in a static that it
        /// loaded ManagerScene; that is cleared too, so a test may start again after Engine.Reset.
        /// </summary>
        public static void Start()
        {
            // The property is looked up by name as a non-public static. If it is renamed or made
            // public, GetProperty returns null and this line throws.
            typeof(SceneLoader).GetProperty("Loaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            // Only ListScene is asked for. Clearing the flag first lets SceneLoader load
            // ManagerScene again.
            SceneManager.LoadScene("ListScene");
        }

        public static void ManagerScene()
        {
            Build.Begin();
            Build.Fill(Build.Add<DataManager>("DataManager", null));
            Build.Obj("LocalizationManager", null, typeof(LocalizationManager), typeof(LocalizationManagerStarter));
            Build.Obj("EventSystem", null, typeof(EventSystem));
        }

        public static void ListScene()
        {
            // ScreenParts stores navBar in the scene's field, and the next line reads it back to
            // hide btnBack on this screen.
            var scene = ScreenParts<ListSceneT>("ListScene", out var canvas, out var status);
            ((Component)Build.Get(Build.Get(scene, "navBar"), "btnBack")).gameObject.SetActive(false);

            Build.Own(Build.Add<ModelInfo>("modelInfo", canvas));

            var panel = Build.Add<ListPanel>("listPanel", canvas);
            Tabs(panel.transform, "tabBundled", "LABEL_LIST_TAB_BUNDLED", "tabUser", "LABEL_LIST_TAB_USER");
            // importButton goes in this tab bar and starts inactive.
            var tabBar = Build.Size(Build.Obj("tabBar", panel.transform).transform, 0, 4);
            Build.Tip(Build.Button<ToolButton>("refresh", panel.transform, null, "\uE5D5"), "TIP_RELOAD", status);
            Build.Tip(Build.Button<VrmCCButton>("importButton", tabBar.transform, "LABEL_LIST_IMPORT"), "TIP_IMPORT", status)
                .gameObject.SetActive(false);
            Build.Obj("content", Build.Obj("scrollView", panel.transform).transform);
            // The modal cover starts inactive.
            Build.Obj("modal", panel.transform, typeof(Image)).SetActive(false);
            Build.Fill(panel);
            Build.Fill(scene);
        }

        public static void ModelScene()
        {
            var scene = ScreenParts<ModelSceneT>("ModelScene", out var canvas, out var status);
            // The tab group is sized to height 40 and is later given to the preview camera
            // controller as its tabBar.
            var tabs = Build.Size(Tabs(canvas, "tabWalk", "LABEL_WORKSPACE_WALK", "tabFieldDamage", "LABEL_WORKSPACE_FIELD_DAMAGE",
                "tabSideView", "LABEL_WORKSPACE_SIDE_VIEW", "tabFace", "LABEL_WORKSPACE_FACE", "tabPicture", "LABEL_WORKSPACE_PICTURE"), 0, 40);

            // The 3D preview: the area the user drags in, the rendered frame over it, the camera buttons.
            var panel = Build.Obj("previewPanel", canvas).transform;
            // Its previewCamera and tabBar fields are set at the end, once the camera exists.
            var pcc = Build.Add<PreviewCameraController>("previewCameraController", panel);
            Build.Obj("commonFinder", pcc.transform, typeof(Image));
            // Clear until something is rendered. FitInParent keeps the frame's aspect ratio inside
            // the panel.
            var preview = Build.Add<Image>("preview", panel, "color", Color.clear);
            Build.Set(preview.gameObject.AddComponent<AspectRatioFitter>(), "aspectMode", AspectRatioFitter.AspectMode.FitInParent);
            Build.Add<Image>("facePreview", panel, "color", Color.clear);
            Build.Add<Image>("picturePreview", panel, "color", Color.clear);
            Build.Tip(Build.Button<Button>("shutterButton", panel, "LABEL_SHUTTER"), "TIP_SHUTTER", status);
            Build.Tip(Build.Button<Button>("cameraResetButton", panel, "LABEL_CAMERA_RESET"), "TIP_CAMERA_RESET", status);

            TimelinePart(canvas, status);
            FrameStatusPart(canvas);
            ControlPanelPart(canvas);

            // The file is read from StreamingAssets while the scene is built. A missing or
            // malformed file throws here.
            var presets = JsonUtility.FromJson<FrameSettings>(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "frame_settings.json")));
            FrameSettingsPart("walkFrameSettings", canvas, scene, "down", presets.down);
            FrameSettingsPart("damageFrameSettings", canvas, scene, "fieldDamage", presets.fieldDamage);
            FrameSettingsPart("sideViewFrameSettings", canvas, scene, "advance", presets.advance);
            RenderingDialog(canvas);

            // Rig(true) keeps the renderer's timeline field, while ResultScene passes false.
            Rig(true);
            var rig = Build.Obj("previewCameraRig", null).transform;
            // The camera ends at (0, 0.8, 3) in the world. Turned by 180 degrees, it looks along
            // -z toward the origin.
            rig.position = new Vector3(0, 0.8f, 0);
            // It draws only the Preview layer (mask 256) over a clear background.
            var camera = Build.Add<Camera>("previewCamera", rig, "fieldOfView", 30f, "cullingMask", Mask("Preview"), "backgroundColor", Color.clear);
            camera.transform.localPosition = new Vector3(0, 0, 3);
            camera.transform.rotation = Quaternion.Euler(0, 180, 0);
            camera.gameObject.AddComponent<RokuroCamera>();
            Build.Fill(Build.Set(pcc, "previewCamera", camera, "tabBar", tabs.gameObject));
            Build.Fill(scene);
        }

        public static void ResultScene()
        {
            var scene = ScreenParts<ResultSceneT>("ResultScene", out var canvas, out var status);
            var area = Build.Obj("previewArea", canvas).transform;
            Build.Own(Build.Add<ScrollField>("fieldPreview", area));
            Build.Add<Image>("sideViewBg", area).gameObject.SetActive(false);
            Build.Add<Image>("window", area).gameObject.SetActive(false);
            Build.Add<ResultCharacter>("character", area);
            Build.Add<ResultImageBase>("face", area);
            Build.Add<ResultImageBase>("picture", area);
            Build.Add<Image>("loading", area);
            // Each name gets the label key with its suffix, so instructionArrow gets
            // LABEL_RESULT_INSTRUCTION_ARROW.
            foreach (var (name, key) in new[] { ("instructionArrow", "ARROW"), ("instructionSpace", "SPACE") })
            {
                var image = Build.Add<Image>(name, area);
                Build.Text("label", image.transform, "LABEL_RESULT_INSTRUCTION_" + key);
                image.gameObject.SetActive(false);
            }

            var form = Build.Obj("exportPanel", canvas).transform;
            Build.Text("label", form, "LABEL_RESULT_PREVIEW");
            NewDropdown("previewSelector", form, "LABEL_WORKSPACE_WALK", "LABEL_WORKSPACE_FIELD_DAMAGE", "LABEL_WORKSPACE_SIDE_VIEW", "LABEL_RESULT_FACE_AND_PICTURE");
            // This list puts "wait" before "advance", unlike ControlPanelMotions, so the same
            // index means different motions in the two sideViewSelector dropdowns. Every entry
            // must be a MotionLabels key, or the indexer throws KeyNotFoundException.
            var sideView = new[] { "wait", "advance", "chant", "defence", "damage", "avoid", "trust", "swing", "projectile",
                "skill", "magic", "item", "escape", "win", "lose", "state", "sleep", "dead" };
            NewDropdown("sideViewSelector", form, sideView.Select(m => "LABEL_MOTION_" + MotionLabels[m]).ToArray()).gameObject.SetActive(false);
            Build.Text("exportTargets", form, "LABEL_RESULT_EXPORT_TARGETS");
            NewToggle("exportWalk", form, "LABEL_WORKSPACE_WALK", true);
            NewToggle("exportFieldDamage", form, "LABEL_WORKSPACE_FIELD_DAMAGE", true);
            NewToggle("exportSideView", form, "LABEL_WORKSPACE_SIDE_VIEW", true);
            NewToggle("exportFaceAndPicture", form, "LABEL_RESULT_FACE_AND_PICTURE", true);
            Build.Text("label", Build.Add<InputField>("directory", form).transform, "LABEL_RESULT_DIRECTORY");
            Build.Tip(Build.Button<VrmCCButton>("openDirectoryButton", form, null, "\uE2C7"), "TIP_OPEN_DIRECTORY", status);
            Build.Text("label", Build.Add<InputField>("baseName", form).transform, "LABEL_RESULT_BASE_NAME");
            // The export button starts non-interactable.
            Build.Tip(Build.Button<VrmCCButton>("exportButton", form, "LABEL_RESULT_EXPORT"), "TIP_EXPORT", status).interactable = false;
            RenderingDialog(canvas);
            // There is no timeline here, so the renderer's timeline field is left out of Fill.
            Rig(false);
            Build.Fill(scene);
        }

        /// <summary>The modal dialog SceneBase.ShowDialog copies under the canvas.</summary>
        public static GameObject Dialog()
        {
            Build.Begin();
            // The prefab has no parent, and neither OK nor Cancel is enabled.
            return DialogObj("Dialog", null, false, false).gameObject;
        }

        /// <summary>One model of the list; the whole tile is its button.</summary>
        public static GameObject Thumbnail()
        {
            Build.Begin();
            var thumb = Build.Add<ThumbnailT>("Thumbnail", null);
            // The Button sits on the root, so a click anywhere on the tile selects the model.
            Build.Set(thumb, "button", thumb.gameObject.AddComponent<Button>());
            Build.Size(Build.Add<Image>("image", thumb.transform), 200, 200);
            foreach (var mark in new[] { "noThumbnail", "error", "selectedFrame" })
                Build.Add<Image>(mark, thumb.transform).gameObject.SetActive(false);
            return Build.Own(thumb).gameObject;
        }

        // ---- parts ----

        /// <summary>What every screen has: the scene component, SceneLoader, canvas, status, tool and nav bars.</summary>
        private static T ScreenParts<T>(string sceneName, out Transform canvas, out StatusBar status) where T : SceneBase
        {
            Build.Begin();
            var scene = Build.Add<T>(sceneName, null, "sceneName", sceneName);
            var loader = scene.gameObject.AddComponent<SceneLoader>();
            // The canvas takes the screen size at the moment the scene is built.
            var c = Build.Size(Build.Add<Canvas>("canvas", null), UnityEngine.Screen.width, UnityEngine.Screen.height);
            canvas = c.transform;
            status = Build.Own(Build.Size(Build.Add<StatusBar>("statusBar", canvas), 0, 32));

            var toolBar = Build.Size(Build.Add<ToolBar>("toolBar", canvas), 0, 48);
            var menu = Build.Tip(Build.Button<ToolButton>("MenuButton", toolBar.transform, null, "\uE5D2"), "TIP_MENU", status);
            var info = Build.Tip(Build.Button<ToolButton>("InfoButton", toolBar.transform, null, "\uE88E"), "TIP_INFO", status);
            // aboutDialog enables OK only and starts inactive. The infoPanel reaches it through
            // its aboutDialog field.
            var about = DialogObj("aboutDialog", canvas, true, false, typeof(AboutDialog));
            about.gameObject.SetActive(false);
            Build.Set(toolBar, "buttons", new[] { menu, info },
                "menuPanel", Menu<MenuPanel>("menuPanel", canvas, scene, "MenuOpen", "LABEL_MENU_OPEN", "MenuSave", "LABEL_MENU_SAVE",
                    "MenuSaveAs", "LABEL_MENU_SAVE_AS", "MenuExport", "LABEL_MENU_EXPORT", "MenuUndo", "LABEL_MENU_UNDO",
                    "MenuRedo", "LABEL_MENU_REDO", "MenuQuit", "LABEL_MENU_QUIT"),
                "infoPanel", Build.Set(Menu<InfoPanel>("infoPanel", canvas, scene, "InfoHelp", "LABEL_INFO_HELP", "InfoAbout", "LABEL_INFO_ABOUT"),
                    "aboutDialog", about));

            var navBar = Build.Size(Build.Add<NavBar>("navBar", canvas), 0, 72);
            Build.Tip(Build.Button<VrmCCButton>("btnBack", navBar.transform, "LABEL_NAV_BACK"), "TIP_BACK", status);
            Build.Tip(Build.Button<VrmCCButton>("btnNext", navBar.transform, "LABEL_NAV_NEXT"), "TIP_NEXT", status);
            Build.Own(navBar);
            // Other code reads these fields back, as ListScene does with navBar.
            Build.Set(scene, "sceneLoader", loader, "canvas", c, "navBar", navBar);
            return scene;
        }

        private static T Menu<T>(string name, Transform canvas, SceneBase scene, params string[] items) where T : MenuBase
        {
            var panel = Build.Add<T>(name, canvas, "scene", scene);
            var list = new List<MenuItem>();
            // Items come in pairs of object name and label key, such as "MenuOpen",
            // "LABEL_MENU_OPEN". A trailing odd item is dropped.
            for (var i = 0; i + 1 < items.Length; i += 2)
                list.Add(Build.Button<MenuItem>(items[i], panel.transform, items[i + 1]));
            Build.Set(panel, "items", list.ToArray());
            // Menu panels start closed.
            panel.gameObject.SetActive(false);
            return panel;
        }

        /// <summary>
        /// A Dialog: a backdrop that reports clicks outside it, title, message, icon, image (a
        /// busy mark), OK (its label is okText) and Cancel.
        /// </summary>
        private static DialogT DialogObj(string name, Transform parent, bool ok, bool cancel, params System.Type[] extra) => Build.Local(() =>
        {
            var dialog = Build.Add<DialogT>(name, parent, "enableOk", ok, "enableCancel", cancel);
            var t = dialog.transform;
            // The backdrop takes clicks outside the dialog and sends them to the dialog's
            // ScreenPointed.
            Build.Add<Button>("backdrop", t).onClick.AddPersistentListener(dialog, "ScreenPointed");
            foreach (var text in new[] { "title", "message" })
                Build.Add(Build.Text(text, t, null).gameObject, typeof(LocalizedText));
            Build.Text("icon", t, null, "\uE88E");
            // The image starts hidden, and only RenderingDialog shows it.
            Build.Add<Image>("image", t).gameObject.SetActive(false);
            var okButton = Build.Button<Button>("okButton", t, "BTN_CONTROL_OK");
            Build.Button<Button>("cancelButton", t, "BTN_CONTROL_CANCEL");
            // okText is whatever object is the OK button's first child.
            Build.Set(dialog, "okText", okButton.transform.GetChild(0).gameObject);
            // Extra components, such as AboutDialog, go on the dialog's own object.
            foreach (var type in extra)
                Build.Own(Build.Add(dialog.gameObject, type));
            return Build.Fill(dialog);
        });

        /// <summary>The export progress dialog of a screen: busy mark first, a done icon at the end.</summary>
        private static void RenderingDialog(Transform canvas)
        {
            // This dialog enables Cancel only.
            var dialog = Build.Set(DialogObj("renderingDialog", canvas, false, true), "screenClickDisabled", true);
            ((Text)Build.Get(dialog, "icon")).text = "\uE86C";
            ((Text)Build.Get(dialog, "icon")).gameObject.SetActive(false);
            Build.Get<GameObject>(dialog, "image").SetActive(true);
            dialog.gameObject.SetActive(false);
        }

        private static TabGroup Tabs(Transform parent, params string[] tabs)
        {
            var group = Build.Add<TabGroup>("tabGroup", parent);
            var list = new List<Toggle>();
            // Tabs come in pairs of object name and label key, as in Menu.
            for (var i = 0; i + 1 < tabs.Length; i += 2)
                list.Add(Build.Button<Toggle>(tabs[i], group.transform, tabs[i + 1]));
            return Build.Set(group, "tabs", list.ToArray());
        }

        private static void TimelinePart(Transform canvas, StatusBar status)
        {
            var timeline = Build.Size(Build.Add<Timeline>("timeline", canvas), 0, 216);
            Build.Local(() =>
            {
                var t = timeline.transform;
                // One frame cell, copied 60 times into frameContainer; its whole tile selects it.
                var frame = Build.Add<TimelineFrame>("frameTemplate", t);
                // The Button sits on the frame's root, so the whole tile selects the frame.
                Build.Set(frame, "select", frame.gameObject.AddComponent<Button>());
                Build.Size(Build.Add<Image>("image", frame.transform), 64, 64);
                Build.Add<Toggle>("check", frame.transform);
                Build.Text("startMark", frame.transform, "LABEL_FRAME_START");
                Build.Obj("selectedMark", frame.transform, typeof(Image));
                // The template is inactive, so only its copies show.
                Build.Own(frame).gameObject.SetActive(false);
                Build.Obj("frameContainer", t);

                var play = Build.Tip(Build.Add<IconToggle>("playToggle", t), "TIP_PLAY", status);
                // The play toggle starts with offIcon shown and onIcon hidden.
                Build.Text("onIcon", play.transform, null, "\uE034").gameObject.SetActive(false);
                Build.Text("offIcon", play.transform, null, "\uE037");
                Build.Tip(Build.Button<Button>("settingsButton", t, "LABEL_TIMELINE_SETTINGS"), "TIP_FRAME_SETTINGS", status);
                Build.Tip(Build.Button<Button>("resetButton", t, "LABEL_TIMELINE_RESET"), "TIP_FRAME_RESET", status);
                return Build.Own(play);
            });
            Build.Own(timeline);
        }

        private static void FrameStatusPart(Transform canvas)
        {
            var status = Build.Add<FrameStatus>("frameStatus", canvas);
            Build.Text("label", status.transform, "LABEL_FRAME");
            Build.Own(Build.Button<FrameStatusToggle>("frameSelectedToggle", status.transform, "LABEL_FRAME_IN_USE"));
            Build.Own(Build.Button<FrameStatusToggle>("frameStartToggle", status.transform, "LABEL_FRAME_START"));
            Build.Own(status);
        }

        private static void ControlPanelPart(Transform canvas) => Build.Local(() =>
        {
            var panel = Build.Add<ControlPanel>("controlPanel", canvas);
            var t = panel.transform;
            var direction = Build.Obj("directionGroup", t).transform;
            Build.Text("label", direction, "LABEL_CONTROL_DIRECTION");
            // The option order gives down 0, up 1, left 2, right 3.
            NewDropdown("directionSelector", direction, "LABEL_DIRECTION_DOWN", "LABEL_DIRECTION_UP", "LABEL_DIRECTION_LEFT", "LABEL_DIRECTION_RIGHT");
            var sideView = Build.Obj("sideViewGroup", t);
            Build.Text("label", sideView.transform, "LABEL_CONTROL_MOTION");
            // The option indices follow ControlPanelMotions.
            NewDropdown("sideViewSelector", sideView.transform, ControlPanelMotions.Select(m => "LABEL_MOTION_" + MotionLabels[m]).ToArray());
            sideView.SetActive(false);
            Build.Obj("hLine", t, typeof(Image));
            var blend = Build.Obj("blendScrollView", t);
            Build.Text("label", blend.transform, "LABEL_CONTROL_EXPRESSION");
            // The four expression sliders run from 0 to 1, and their group starts hidden.
            foreach (var (name, key) in new[] { ("sliderJoy", "JOY"), ("sliderAngry", "ANGRY"), ("sliderSorrow", "SORROW"), ("sliderFun", "FUN") })
                NewSlider(name, blend.transform, "LABEL_CONTROL_" + key, 0, 1);
            blend.SetActive(false);
            NewToggle("outline", t, "LABEL_CONTROL_OUTLINE", false);
            NewToggle("wait", t, "LABEL_CONTROL_WAIT", false);
            // The stable time runs from 0 to 3.
            NewSlider("sliderStableTime", t, "LABEL_CONTROL_STABLE_TIME", 0, 3);
            NewToggle("springBone", t, "LABEL_CONTROL_SPRING_BONE", true);
            return Build.Fill(panel);
        });

        private static void FrameSettingsPart(string name, Transform canvas, SceneBase scene, string altName, FrameSettingMotion motion) => Build.Local(() =>
        {
            var dialog = Build.Add<FrameSettingsDialog>(name, canvas, "scene", scene, "altName", altName);
            var t = dialog.transform;
            Build.Text("title", t, "LABEL_FRAME_SETTINGS_TITLE");
            var presets = NewDropdown("presetSelector", t);
            // Each preset shows as width and height, so a preset of 48 by 48 reads "48 x 48".
            presets.AddOptions(motion.preset.Select(p => p.size.width + " x " + p.size.height).ToList());
            Build.Text("label", presets.transform, "LABEL_FRAME_SETTINGS_PRESET");
            foreach (var (field, key) in new[] { ("width", "WIDTH"), ("height", "HEIGHT"), ("numStatusFrame", "STATUS_FRAMES"), ("numAttackFrame", "ATTACK_FRAMES") })
            {
                var input = Build.Add<InputWithLabel>(field, t);
                Build.Text("label", input.transform, "LABEL_FRAME_SETTINGS_" + key);
                // The fields are read-only, so they only show the chosen preset.
                Build.Add<InputField>("inputField", input.transform, "readOnly", true);
                Build.Own(input);
            }
            Build.Button<Button>("okButton", t, "BTN_CONTROL_OK");
            Build.Button<Button>("cancelButton", t, "BTN_CONTROL_CANCEL");
            Build.Fill(dialog).gameObject.SetActive(false);
            return dialog;
        });

        /// <summary>
        /// VRMLoader (blank controller, outline forced), the render cameras under VRMRenderer
        /// (CaughtCamera direction or FaceCamera, field of view, pitch, the motion's layer), the
        /// rendered textures and the ground: 100 spring-bone colliders laid out by GroundCollider.
        /// </summary>
        private static void Rig(bool timeline)
        {
            var target = Build.Obj("lookAtTarget", null);
            // The look-at target is at (0, 1.4, 2).
            target.transform.position = new Vector3(0, 1.4f, 2);
            Build.Add<VRMLoader>("vrmLoader", null, "lookAtTarget", target, "animatorController", AnimatorController, "forceMToonOutline", true);
            Build.Add<RenderedTextures>("renderedTextures", null);
            var renderer = Build.Add<VRMRenderer>("vrmRenderer", null);
            var t = renderer.transform;
            // The four direction cameras share field of view 20 and pitch 10, with yaw 180, 0, 90
            // and 270, and each sees only its own layer.
            Caught(NewCamera("frontCamera", t, "Down", 20, 10, 180), "down");
            Caught(NewCamera("backCamera", t, "Up", 20, 10, 0), "up");
            Caught(NewCamera("leftCamera", t, "Left", 20, 10, 90), "left");
            Caught(NewCamera("rightCamera", t, "Right", 20, 10, 270), "right");
            Caught(NewCamera("fieldDamageCamera", t, "FieldDamage", 20, 10, 180), "fieldDamage");
            // The side view is pitched 5 and turned to yaw 115.
            Caught(NewCamera("sideViewCamera", t, "SideView", 20, 5, 115), "sideView");
            var face = NewCamera("faceCamera", t, "Face", 20, 0, 180);
            // The face camera looks level from (0, 1.4, 1.2). The picture camera below is wider
            // (25) from (0, 1.2, 2.2), with fixHeight -0.3 instead of 0.
            face.transform.position = new Vector3(0, 1.4f, 1.2f);
            Build.Set(face.gameObject.AddComponent<FaceCamera>(), "fixHeight", 0f);
            var picture = NewCamera("pictureCamera", t, "Picture", 25, 0, 180);
            picture.transform.position = new Vector3(0, 1.2f, 2.2f);
            Build.Set(picture.gameObject.AddComponent<FaceCamera>(), "fixHeight", -0.3f);
            Build.Fill(renderer, timeline ? new string[0] : new[] { "timeline" });

            var ground = Build.Add<VRMSpringBoneColliderGroup>("groundCollider", null);
            ground.transform.position = new Vector3(0, -0.2f, 0);
            // There are 100 spheres with default values, and GroundCollider lays them out.
            ground.Colliders = Enumerable.Range(0, 100).Select(_ => new VRMSpringBoneColliderGroup.SphereCollider()).ToArray();
            ground.gameObject.AddComponent<GroundCollider>();
        }

        private static Camera NewCamera(string name, Transform parent, string layer, float fieldOfView, float pitch, float yaw)
        {
            var camera = Build.Add<Camera>(name, parent, "fieldOfView", fieldOfView, "cullingMask", Mask(layer),
                "backgroundColor", Color.clear, "clearFlags", CameraClearFlags.SolidColor, "enabled", false);
            camera.transform.rotation = Quaternion.Euler(pitch, yaw, 0);
            return camera;
        }

        private static void Caught(Camera camera, string directionType)
            => Build.Set(camera.gameObject.AddComponent<CaughtCamera>(), "directionType", directionType);

        /// <summary>
        /// NameToLayer returns -1 for an unregistered name, and in C# 1 &lt;&lt; -1 is 1 &lt;&lt;
        /// 31, the bit of layer 31.
        /// </summary>
        private static int Mask(string layer) => 1 << LayerMask.NameToLayer(layer);

        private static Toggle NewToggle(string name, Transform parent, string key, bool isOn)
            => Build.Set(Build.Button<Toggle>(name, parent, key), "isOn", isOn);

        private static void NewSlider(string name, Transform parent, string key, float min, float max)
        {
            var slider = Build.Add<Slider>(name, parent, "maxValue", max, "minValue", min);
            Build.Text("label", slider.transform, key);
            // Commands' "set" sends a pointer up after a slider's value, for this helper.
            slider.gameObject.AddComponent<SliderPointerUpHelper>();
        }

        /// <summary>A dropdown with its caption and one option per label key (localized when the texts are loaded).</summary>
        private static Dropdown NewDropdown(string name, Transform parent, params string[] keys)
        {
            var dropdown = Build.Add<Dropdown>(name, parent);
            dropdown.captionText = Build.Text("caption", dropdown.transform, null);
            var texts = LocalizationManager.instance;
            // The options are localized only if LocalizationManager.instance exists when the scene
            // is built. Otherwise the raw keys become the option texts, and "set" by text must use
            // those.
            dropdown.AddOptions(keys.Select(k => texts != null ? texts.GetLocalizedValue(k) : k).ToList());
            return dropdown;
        }
    }
}
