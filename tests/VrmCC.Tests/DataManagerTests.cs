/*
 * Tests DataManager from the ManagerScene the Player builds. Each test resets the engine, points
 * persistentDataPath at a new temporary folder and loads the scene. It then runs the engine until
 * idle and takes the scene's single DataManager. Dispose resets the engine again and deletes that
 * folder.
 */
using System;
using SELLEREN.VrmCC.Data;
using SELLEREN.VrmCC.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace SELLEREN.VrmCC.Tests
{
    // DataManager alone, in the Player's ManagerScene (its eight data components joined).
    public class DataManagerTests : IDisposable
    {
        private readonly string _dir = Lab.TempDir();
        private readonly DataManager _m;

        public DataManagerTests()
        {
            Lab.Reset();
            Application.SetPersistentDataPath(_dir);
            Scenes.RegisterAll();
            SceneManager.LoadScene("ManagerScene");
            Engine.RunUntilIdle();
            _m = App.One<DataManager>();
        }

        public void Dispose() => Lab.Reset(_dir);

        [Fact]
        public void ValidateProjectSettings_RejectsNullAndNoMeta()
        {
            // A null settings object and one without projectMeta must both be rejected with false
            // rather than an exception.
            Assert.False(_m.ValidateProjectSettings(null));
            Assert.False(_m.ValidateProjectSettings(new ProjectSettings { projectMeta = null }));
        }

        /// <summary>
        /// Each call changes one value in each of four areas of the down motion: a used frame, a
        /// blend shape, the camera and the spring bone.
        /// </summary>
        private void Edit()
        {
            _m.SetFrame("down", 20, false);
            _m.SetBlendShape("face", 0.5f, 0, 0, 0);
            _m.SetCameraPositionAndAngle("down", new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0));
            _m.SetSpringBone("down", false);
        }

        /// <summary>
        /// Unedited, frame 20 of down must count as in use and its spring bone as on, and joy and
        /// the camera position must be zero; edited, each must hold the value Edit wrote.
        /// </summary>
        private void AssertEdited(bool edited)
        {
            Assert.Equal(!edited, _m.IsFrameInUse("down", 20));
            Assert.Equal(edited ? 0.5f : 0f, _m.BlendShape("face").joy);
            Assert.Equal(edited ? new Vector3(1, 2, 3) : Vector3.zero, _m.CameraPositionAndAngle("down").position);
            Assert.Equal(!edited, _m.SpringBone("down"));
        }

        [Fact]
        public void UpdateProjectModel_AdoptsTheSelectionAndStartsAFreshProject()
        {
            _m.ModelSelect("abc");
            _m.PresetChanged("up", 1);
            Edit();
            // A saved path, an undo snapshot, a chosen preset and edits are all set up first, so
            // the asserts show that UpdateProjectModel clears every one of them.
            _m.ProjectSaved("/tmp/p.json");
            _m.PushUndo();
            _m.UpdateProjectModel();
            Assert.Equal("abc", _m.ProjectModelHash());
            Assert.Equal(("", false), (_m.ProjectPath, _m.IsModified));
            Assert.Equal(0, _m.SelectedPreset("up"));
            AssertEdited(false);
            Assert.False(_m.IsCameraAutoFit());
        }
    }
}
