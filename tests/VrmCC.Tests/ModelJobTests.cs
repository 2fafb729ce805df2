/*
 * Exercises the model screen through the App harness. Each test reaches ModelScene, drives
 * toggles, sliders, drags and menu items by object name, then checks DataManager settings, the
 * loader's two model copies, the render cameras, the timeline textures and exported files. Frame
 * checks go through Used, which reduces the per-frame in-use array to the indices marked 1.
 * SheetNames and Written are shared with the result screen tests: the first builds the expected
 * export base names, the second lists what a folder actually holds, and both are compared sorted.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SELLEREN.VrmCC.Data;
using SELLEREN.VrmCC.Ui;
using UnityEngine;
using SELLEREN.VrmCC.Player;
using UnityEngine.UI;
using VRM;
using Xunit;

namespace SELLEREN.VrmCC.Tests
{
    // Jobs 8-16: the model screen.
    public class ModelJobTests
    {
        /// <summary>
        /// For example, an in-use array of [1, 0, 1] gives [0, 2]. Any value other than 1 counts as
        /// unused.
        /// </summary>
        private static List<int> Used(DataManager m, string motion)
            => m.FrameInUseList(motion).Select((v, i) => v == 1 ? i : -1).Where(i => i >= 0).ToList();

        [Fact]
        public void Job08_ModelSceneStart_LoadsTwoCopiesFitsTheCamerasAndRendersTheTimeline()
        {
            using var app = new App();
            app.Do("click Thumbnail");
            app.Press("btnNext");
            // The model loads over several engine steps, so the camera-setting dialog is awaited
            // with Within rather than checked at once.
            Assert.True(App.Within(30, () => app.DialogMessage == "DIALOG_MESSAGE_CAMERA_SETTING"));
            Commands.Settle();
            var loader = App.One<VRMLoader>();
            Assert.NotNull(loader.PreviewModel);
            Assert.NotNull(loader.RenderModel);
            // The preview and render copies are separate objects, so a setting can be checked on
            // the render copy on its own.
            Assert.NotSame(loader.PreviewModel.Instance.gameObject, loader.RenderModel.Instance.gameObject);
            var ground = App.All<VRMSpringBoneColliderGroup>().Single(g => g.name == "groundCollider");
            // Every spring bone in both copies must list the scene's groundCollider group.
            foreach (var model in new[] { loader.PreviewModel, loader.RenderModel })
            {
                var springs = model.Instance.GetComponentsInChildren<VRMSpringBone>(true);
                Assert.NotEmpty(springs);
                Assert.All(springs, s => Assert.Contains(ground, s.ColliderGroups));
            }

            var renderer = App.One<VRMRenderer>();
            Assert.True(app.Manager.IsCameraAutoFit());
            // With auto-fit on, each render camera sits at the position the manager stores for its
            // motion.
            foreach (var motion in Animations.Motions)
            {
                Lab.Near(renderer.RenderCamera(motion).transform.position, app.Manager.CameraPositionAndAngle(motion).position);
            }
            var front = renderer.RenderCamera("down").transform.position;
            // The front camera lies on the positive z side. The left and right cameras are the
            // front position turned -90 and 90 degrees about the vertical axis, so all three share
            // the same distance and height.
            Assert.True(front.z > 0.5f);
            Lab.Near(Quaternion.AngleAxis(-90, Vector3.up) * front, renderer.RenderCamera("left").transform.position);
            Lab.Near(Quaternion.AngleAxis(90, Vector3.up) * front, renderer.RenderCamera("right").transform.position);

            var timeline = App.One<Timeline>();
            // The walk timeline has 60 slots, and each is rendered at 48 by 48.
            Assert.Equal(60, timeline.NumFrame);
            Assert.All(Enumerable.Range(0, 60).Select(timeline.TextureAt), t => Assert.Equal((48, 48), (t.width, t.height)));
            Assert.False(app.Shown("Dialog"));
            Assert.True(app.Enabled("shutterButton") && app.Enabled("tabFace") && app.Enabled("FrameCheck5") && app.Enabled("MenuButton"));
            app.NoEngineErrors();
        }

        [Fact]
        public void Job09_Workspaces_SwitchPanelsAndTimelineAndRenderAgain()
        {
            using var app = new App();
            app.ToModelScene();
            app.Do("set tabSideView on");
            Assert.True(app.Shown("sideViewGroup") && !app.Shown("directionGroup"));
            // Opening the side-view workspace selects the advance motion, whose frames are 64
            // wide.
            Assert.Equal("advance", App.One<FrameStatus>().CurrentMotion);
            Assert.Equal(64, App.One<Timeline>().TextureAt(0).width);

            app.Do("set tabFace on");
            Assert.False(app.Shown("timeline"));
            Assert.True(app.Shown("blendScrollView"));
            var face = app.Get<Image>("facePreview").sprite;
            // Each sprite rectangle is 2 pixels smaller than its texture: 288 on a 290-wide face
            // texture, and 924 on a 926-high picture texture.
            Assert.Equal((288f, 288f, 290), (face.rect.width, face.rect.height, face.texture.width));
            app.Do("set tabPicture on");
            var picture = app.Get<Image>("picturePreview").sprite;
            Assert.Equal((720f, 924f, 926), (picture.rect.width, picture.rect.height, picture.texture.height));
            // On the picture tab, the face preview stays in place with alpha 0.
            Assert.Equal(0f, app.Get<Image>("facePreview").color.a);

            app.Do("set tabFieldDamage on");
            Assert.True(app.Shown("timeline") && !app.Shown("blendScrollView") && !app.Shown("directionGroup"));
            Assert.Equal("fieldDamage", App.One<FrameStatus>().CurrentMotion);
            app.NoEngineErrors();
        }

        [Fact]
        public void Job10_Motion_DropdownsPickTheMotionAndRenderIt()
        {
            using var app = new App();
            app.ToModelScene();
            // The up camera has no target texture until its motion is picked. After direction 1 is
            // selected, it renders into a 48-wide texture.
            var back = App.One<VRMRenderer>().RenderCamera("up");
            Assert.Null(back.targetTexture);
            app.Do("set directionSelector 1");
            Assert.Equal("up", App.One<FrameStatus>().CurrentMotion);
            Assert.Equal(48, back.targetTexture.width);

            app.Do("set tabSideView on", "set sideViewSelector 4");
            Assert.Equal("damage", App.One<FrameStatus>().CurrentMotion);
            // Side-view entry 4 is damage. The toggle FrameCheck6 pairs with timeline index 5, so
            // toggle names count from 1 while frame indices count from 0.
            Assert.True(app.Get<Toggle>("FrameCheck6").isOn);
            Assert.Equal(64, App.One<Timeline>().TextureAt(5).height);
            app.NoEngineErrors();
        }

        [Fact]
        public void Job11_TimelineFrames_CheckStartResetSelectAndPlay()
        {
            using var app = new App();
            app.ToModelScene();
            var m = app.Manager;
            app.Do("set FrameCheck21 off", "set FrameCheck2 on");
            // The default down frames are 0, 10 and 20. Turning off FrameCheck21 (frame 20) and
            // turning on FrameCheck2 (frame 1) leaves 0, 1 and 10.
            Assert.Equal(new[] { 0, 1, 10 }, Used(m, "down"));
            // StartFrame counts among the used frames. Position 2 is the third used frame, frame
            // 10, and its slot Frame11 shows the start mark.
            Assert.Equal(2, m.StartFrame("down"));
            Assert.True(app.Shown("Frame11/startMark"));

            app.Do("set FrameCheck31 on");      // a 4th frame passes the walk preset's 3
            Assert.Equal("DIALOG_MESSAGE_OVER_LIMIT", app.DialogMessage);
            // When the limit is exceeded, the toggle is switched back off.
            Assert.False(app.Get<Toggle>("FrameCheck31").isOn);
            app.Do("click Dialog/okButton", "click Frame2", "set frameStartToggle on");
            // Frame2 is frame 1, the second used frame, so StartFrame becomes 1 and frameIndex
            // shows the 1-based "2".
            Assert.Equal(1, m.StartFrame("down"));
            Assert.Equal("2", app.Text("frameIndex"));
            Assert.Same(App.One<Timeline>().TextureAt(1), app.Get<Image>("preview").sprite.texture);

            // Turning off all three used frames is refused at the last one with a dialog, so frame
            // 1 stays in use.
            app.Do("set FrameCheck1 off", "set FrameCheck11 off", "set FrameCheck2 off");
            Assert.Equal("DIALOG_MESSAGE_NOT_ALLOW_ZERO", app.DialogMessage);
            Assert.Equal(new[] { 1 }, Used(m, "down"));
            app.Do("click Dialog/okButton", "click resetButton");
            // Reset restores frames 0, 10 and 20, and StartFrame 1 again points at frame 10.
            Assert.Equal(new[] { 0, 10, 20 }, Used(m, "down"));
            Assert.Equal(1, m.StartFrame("down"));

            app.Do("click playToggle");
            var shown = new HashSet<string>();
            // During 90 steps of playback, only the used frames appear, shown 1-based. Ordering by
            // length and then by text gives "1", "11", "21".
            for (var i = 0; i < 90; i++)
            {
                Engine.Step();
                shown.Add(app.Text("frameIndex"));
            }
            Assert.Equal(new[] { "1", "11", "21" }, shown.OrderBy(s => s.Length).ThenBy(s => s));
            app.Do("click playToggle");
            Assert.True(app.Enabled("frameSelectedToggle"));
            app.NoEngineErrors();
        }

        [Fact]
        public void Job12_FramePresets_ApplyToTheWholeGroupAndRenderAgain()
        {
            using var app = new App();
            app.ToModelScene();
            // Choosing preset 1 and cancelling, then reopening and pressing OK, must keep preset 0
            // committed.
            app.Do("click settingsButton", "set walkFrameSettings/presetSelector 1", "click walkFrameSettings/cancelButton",
                "click settingsButton", "click walkFrameSettings/okButton");
            Assert.Equal(0, app.Manager.SelectedPreset("down"));     // reopened, the dialog shows and keeps the committed preset
            app.Do("click settingsButton", "set walkFrameSettings/presetSelector 1");
            // Preset 1's width already shows as 144 in the dialog before it is committed.
            Assert.Equal("144", app.Get<InputField>("walkFrameSettings/width/inputField").text);
            app.Do("click walkFrameSettings/okButton");
            Assert.False(app.Shown("walkFrameSettings"));
            foreach (var motion in new[] { "down", "up", "left", "right" })
            {
                Assert.Equal(1, app.Manager.SelectedPreset(motion));
                // Preset 1 applies to all four walk directions with frames 0, 8, 15 and 23, while
                // fieldDamage keeps preset 0. FrameCheck24 (frame 23) is then on and timeline
                // frames are 144 wide.
                Assert.Equal(new[] { 0, 8, 15, 23 }, Used(app.Manager, motion));
            }
            Assert.Equal(0, app.Manager.SelectedPreset("fieldDamage"));
            Assert.Equal(144, App.One<Timeline>().TextureAt(0).width);
            Assert.True(app.Get<Toggle>("FrameCheck24").isOn);
            app.NoEngineErrors();
        }

        [Fact]
        public void Job13_ControlPanel_ChangesTheModelAndKeepsExpressionsPerWorkspace()
        {
            using var app = new App();
            app.ToModelScene();
            var m = app.Manager;
            var render = App.One<VRMLoader>().RenderModel.Instance;
            app.Do("set tabFace on");
            var sprite = app.Get<Image>("facePreview").sprite;
            app.Do("set sliderJoy 0.7");
            // The slider writes the face workspace's joy value and the render copy's blend shape
            // proxy, and a new face sprite is rendered.
            Assert.Equal(0.7f, m.BlendShape("face").joy, 3);
            Assert.Equal(0.7f, render.GetComponent<VRMBlendShapeProxy>().GetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Joy)), 3);
            Assert.NotSame(sprite, app.Get<Image>("facePreview").sprite);

            app.Do("set outline on", "set wait off", "set sliderStableTime 1.5", "set springBone off");
            Assert.True(m.Outline("Face").enabled);
            Assert.False(m.Wait("Face"));
            Assert.Equal(1.5f, m.StableTime("face"), 3);
            Assert.False(m.SpringBone("face"));
            // The spring bone setting is kept per workspace: off for face, still on for picture.
            // While on the face tab, every spring bone on the render copy is disabled.
            Assert.True(m.SpringBone("picture"));
            Assert.All(render.GetComponentsInChildren<VRMSpringBone>(true), s => Assert.False(s.enabled));

            app.Do("set tabPicture on", "set sliderJoy 0.2", "set tabFace on");
            Assert.Equal(0.2f, m.BlendShape("picture").joy, 3);
            // Back on the face tab, the slider shows face's 0.7 again, not picture's 0.2.
            Assert.Equal(0.7f, app.Get<Slider>("sliderJoy").value, 3);
            app.NoEngineErrors();
        }

        [Fact]
        public void Job14_Cameras_ShutterStoresTheOrbitedAndPannedViewAndResetReturnsThePreview()
        {
            using var app = new App();
            app.ToModelScene();
            var m = app.Manager;
            var front = App.One<VRMRenderer>().RenderCamera("down").transform;
            var fitted = front.position;
            var up = m.CameraPositionAndAngle("up");

            // After the two drags, the shutter stores the preview view for the down camera and
            // moves that camera there. The stored view for up must stay unchanged, and undo
            // becomes available.
            app.Do("drag previewCameraController 0 20 0", "drag previewCameraController 1 10 0", "click shutterButton");
            Assert.True((front.position - fitted).magnitude > 0.1f);
            var (position, rotation) = m.CameraPositionAndAngle("down");
            Lab.Near(front.position, position);
            // Panned right, the orbit centre (the rig at 0.8) sits right of the stored camera's view.
            Assert.True((Quaternion.Inverse(rotation) * new Vector3(-position.x, 0.8f - position.y, -position.z)).x > 0.1f);
            Assert.Equal(up, m.CameraPositionAndAngle("up"));
            Assert.True(m.CanUndo());

            app.Do("drag previewCameraController 0 -45 0", "click cameraResetButton");
            // Reset puts the preview back at the down camera's stored position, discarding the
            // later drag.
            Lab.Near(front.position, App.One<PreviewCameraController>().CameraPositionAndRotation().Position);
            app.NoEngineErrors();
        }

        [Fact]
        public void Job15_UndoRedo_MenuItemsStepTheEditsWhenPossible()
        {
            using var app = new App();
            app.ToModelScene();
            var m = app.Manager;
            app.Do("click MenuButton");
            // Undo is disabled before any edit. The menu is clicked again to close it before the
            // edits are made.
            Assert.False(app.Enabled("MenuUndo"));
            app.Do("click MenuButton", "set FrameCheck21 off", "set springBone off", "click MenuButton");
            Assert.True(app.Enabled("MenuUndo"));
            Assert.False(app.Enabled("MenuRedo"));

            // Undo steps back one edit at a time, newest first: the spring bone change, then frame
            // 20.
            app.Do("click MenuUndo");
            Assert.True(m.SpringBone("down") && app.Get<Toggle>("springBone").isOn);
            Assert.False(m.IsFrameInUse("down", 20));
            app.Do("click MenuButton", "click MenuUndo");
            Assert.True(m.IsFrameInUse("down", 20) && app.Get<Toggle>("FrameCheck21").isOn);
            app.Do("click MenuButton");
            Assert.False(app.Enabled("MenuUndo"));
            // After two undos nothing is left to undo and redo becomes enabled. Redo then repeats
            // the frame change.
            Assert.True(app.Enabled("MenuRedo"));
            app.Do("click MenuRedo");
            Assert.False(m.IsFrameInUse("down", 20) || app.Get<Toggle>("FrameCheck21").isOn);
            app.NoEngineErrors();
        }

        /// <summary>
        /// Expected export base names: four walk sheets and a field-damage sheet with their frame
        /// counts, eighteen side-view sheets, then a face image and an upper-body image, 25 in all.
        /// The upper-body name joins without a separator, for example charaupperbodyHero.
        /// </summary>
        public static string[] SheetNames(string name, int down, int walk, int damage, int sideView) => new[]
        {
            $"{name}_walk_down_{down}", $"{name}_walk_up_{walk}", $"{name}_walk_left_{walk}", $"{name}_walk_right_{walk}",
            $"{name}_fielddamage_{damage}",
        }.Concat(new[]
        {
            "advance", "wait", "chant", "defend", "damage", "evade", "thrust", "swing", "projectile", "skill", "magic",
            "item", "escape", "win", "near_fallen", "status_ailment", "sleep", "fallen",
        }.Select(s => $"{name}_{s}_{sideView}")).Concat(new[] { "charaface_" + name, "charaupperbody" + name }).ToArray();

        /// <summary>
        /// Returns file names without their extension, sorted, so they compare directly with a
        /// sorted SheetNames.
        /// </summary>
        public static string[] Written(string dir) => Directory.GetFiles(dir).Select(Path.GetFileNameWithoutExtension).OrderBy(f => f).ToArray();

        [Fact]
        public void Job16_Export_WritesTheTwentyFiveSheetsAndStopsOnCancel()
        {
            using var app = new App();
            app.ToModelScene();
            app.Do("set FrameCheck21 off");
            var dir = Directory.CreateDirectory(Path.Combine(app.Data, "out")).FullName;
            app.Answer(Path.Combine(dir, "Hero.png"));
            app.Do("click MenuButton", "click MenuExport");
            // With frame 20 off, down exports 2 frames. Each sheet is frame width times frame
            // count: 2 × 48 = 96 for down, 3 × 48 = 144 for field damage, and 3 × 64 = 192 for
            // side view.
            Assert.Equal(SheetNames("Hero", 2, 3, 3, 3).OrderBy(f => f), Written(dir));
            Assert.Equal((96, 48), App.PngSize(Path.Combine(dir, "Hero_walk_down_2.png")));
            Assert.Equal((144, 48), App.PngSize(Path.Combine(dir, "Hero_fielddamage_3.png")));
            Assert.Equal((192, 64), App.PngSize(Path.Combine(dir, "Hero_near_fallen_3.png")));
            Assert.Equal((288, 288), App.PngSize(Path.Combine(dir, "charaface_Hero.png")));
            Assert.Equal((720, 924), App.PngSize(Path.Combine(dir, "charaupperbodyHero.png")));
            // The rendering dialog shown after the export is closed before the next run.
            app.Do("click renderingDialog/okButton");

            var other = Directory.CreateDirectory(Path.Combine(app.Data, "cancelled")).FullName;
            app.Answer(Path.Combine(other, "Hero.png"));
            app.Do("click MenuButton");
            // Pressing export and stepping once lets the cancel arrive while rendering is under
            // way. No file may be written, and the menu and shutter must stay usable.
            app.Press("MenuExport");
            Engine.Step();
            app.Do("click renderingDialog/cancelButton");
            Assert.Empty(Directory.GetFiles(other));
            Assert.True(app.Enabled("MenuButton") && app.Enabled("shutterButton"));
            app.NoEngineErrors();
        }
    }
}
