/*
 * Drives the list screen end to end through the App harness. Each test builds an App, optionally
 * writing model files into its data folder first through the before callback. It then issues
 * string commands such as click, set and hover, and reads back scene names, widget text, enabled
 * and shown states, and cache rows through app.Manager. Group 0 holds the bundled model and group
 * 1 holds files from the user VRM folder. Most tests end with NoEngineErrors, so a passing
 * assertion cannot hide an engine error logged along the way.
 */
using System.IO;
using System.Linq;
using SELLEREN.VrmCC.Data;
using SELLEREN.VrmCC.Ui;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace SELLEREN.VrmCC.Tests
{
    // Jobs 1-7 and 22: the list screen, driven as the Player's commands drive it.
    public class ListJobTests
    {
        /// <summary>
        /// Actor is the hash of the bundled placeholder file, the single row expected in group 0
        /// and in the bundled tab's listing.
        /// </summary>
        private static readonly string Actor = VrmFiles.Md5(VrmFiles.Placeholder);

        [Theory]
        [InlineData("en")]
        [InlineData("ja")]
        [InlineData("zh-CN")]
        public void Job01_Start_OpensListSceneBesideOneManagerSceneInTheSystemLanguage(string culture)
        {
            using var app = new App(culture);
            Assert.Equal("ListScene", app.Active);
            Assert.Equal(2, SceneManager.sceneCount);
            Assert.True(SceneManager.GetSceneByName("ManagerScene").isLoaded);
            // Only the first two letters of the culture select the localized strings, so "zh-CN"
            // is checked against "zh".
            var language = culture.Substring(0, 2);
            Assert.Equal(App.Localized(language, "LABEL_NAV_NEXT"), app.Text("btnNext/label"));
            Assert.Equal(App.Localized(language, "LABEL_LIST_TAB_USER"), app.Text("tabUser/label"));

            // Going to the model scene and back must still leave exactly two scenes loaded, the
            // list scene and the manager scene.
            app.ToModelScene();
            app.Do("click btnBack");
            Assert.Equal("ListScene", app.Active);
            Assert.Equal(2, SceneManager.sceneCount);
            app.NoEngineErrors();
        }

        [Fact]
        public void Job02_ModelList_ReadsBothFoldersIntoTheCacheAndSkipsAnUnreadableFile()
        {
            // A single pixel in a known colour. After caching, the stored thumbnail is decoded
            // back into this texture and checked for the same colour.
            var colour = new Color32(200, 40, 10, 255);
            var thumb = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            thumb.SetPixels32(new[] { colour });
            using var app = new App(before: data =>
            {
                VrmFiles.Make(Path.Combine(data, "VRM", "hero.vrm"), thumb.EncodeToPNG(), "title", "Hero");
                // Neither a file that is not a model nor one without VRM data may produce a row,
                // so group 1 must hold only the hero model.
                File.WriteAllText(Path.Combine(data, "VRM", "broken.vrm"), "not a model");
                VrmFiles.WithoutVrm(Path.Combine(data, "VRM", "plain.vrm"));
            });
            var bundled = app.Manager.SelectVrm(0).Single();
            Assert.Equal(("actor02", Actor, VrmFiles.Placeholder), (bundled.Title, bundled.Hash, bundled.Path));

            var user = app.Manager.SelectVrm(1).Single();
            Assert.Equal(("Hero", VrmFiles.Md5(app.UserVrm("hero.vrm"))), (user.Title, user.Hash));
            thumb.LoadImage(user.Thumb);
            // The cached thumbnail is 200 pixels wide. Index 200 * 100 + 100 is row 100, column
            // 100, near its middle, and it must still carry the source colour.
            Assert.Equal((200, colour), (thumb.width, thumb.GetPixels32()[200 * 100 + 100]));
            // The screen starts on the bundled tab, so only Actor is listed even though a user
            // model exists.
            Assert.Equal(new[] { Actor }, app.Listed);
            Assert.Equal(200, (int)app.Get<UnityEngine.UI.Image>("Thumbnail/image").sprite.rect.width);
            Assert.True(app.Enabled("tabUser"));
            app.NoEngineErrors();
        }

        [Fact]
        public void Job03_Tabs_ListTheTabsGroupAndShowImportOnTheUserTabOnly()
        {
            using var app = new App(before: data =>
            {
                VrmFiles.Make(Path.Combine(data, "VRM", "a.vrm"), "title", "A");
                VrmFiles.Make(Path.Combine(data, "VRM", "b.vrm"), "title", "B");
            });
            Assert.False(app.Shown("importButton"));
            app.Do("set tabUser on");
            Assert.True(app.Shown("importButton"));
            // Both sides are sorted, because the order in which the two user files are listed is
            // not asserted.
            Assert.Equal(new[] { VrmFiles.Md5(app.UserVrm("a.vrm")), VrmFiles.Md5(app.UserVrm("b.vrm")) }.OrderBy(h => h), app.Listed.OrderBy(h => h));
            app.Do("set tabBundled on");
            Assert.False(app.Shown("importButton"));
            Assert.Equal(new[] { Actor }, app.Listed);
        }

        [Fact]
        public void Job04_Reload_EmptiesTheCacheAndReadsBothFoldersAgain()
        {
            using var app = new App();
            // This stale row has no file behind it. After the refresh, group 1 holds only the
            // newly added file, which shows that the refresh empties the cache before reading the
            // folders again.
            app.Manager.InsertVrm(new VrmCCMeta { Valid = true, Hash = "stale", Group = 1, Title = "gone" });
            var added = VrmFiles.Make(app.UserVrm("late.vrm"), "title", "Late");
            app.Do("set tabUser on", "click refresh");
            Assert.Equal(new[] { "Late" }, app.Manager.SelectVrm(1).Select(r => r.Title));
            Assert.Equal(new[] { VrmFiles.Md5(added) }, app.Listed);
            // The bundled folder is read again as well and still yields exactly one row.
            Assert.Single(app.Manager.SelectVrm(0));
        }

        [Fact]
        public void Job05_Select_MarksTheThumbnailFillsTheModelInfoAndEnablesNext()
        {
            using var app = new App(before: data => VrmFiles.Make(Path.Combine(data, "VRM", "hero.vrm"),
                "title", "Hero", "version", "2.1", "author", "Ann", "contactInformation", "https://example.com/ann",
                "reference", "Ref", "allowedUserName", "OnlyAuthor", "violentUssageName", "Allow",
                "sexualUssageName", "Disallow", "commercialUssageName", "Allow", "otherPermissionUrl", "https://example.com/other",
                "licenseName", "CC_BY", "otherLicenseUrl", "https://example.com/license"));
            Assert.False(app.Enabled("btnNext"));
            app.Do("set tabUser on", "click Thumbnail");

            // There are twelve labels under modelInfo, in the same order as the expected values.
            // Violent, Sexual and Commercial show a glyph string instead of the Allow or Disallow
            // text, and both Allow values share the same glyph.
            var texts = new[] { "Title", "Version", "Author", "Contact/label", "Reference", "Range", "Violent", "Sexual",
                "Commercial", "Other/label", "Type", "Detail/label" }.Select(n => app.Text("modelInfo" + n));
            Assert.Equal(new[] { "Hero", "2.1", "Ann", "https://example.com/ann", "Ref", "OnlyAuthor", "\uE86C", "\uE14B",
                "\uE86C", "https://example.com/other", "CC_BY", "https://example.com/license" }, texts);
            Assert.True(app.Shown("Thumbnail/selectedFrame"));
            Assert.True(app.Enabled("btnNext"));
            // The selection is also recorded in the manager, keyed by the file's hash.
            Assert.Equal(VrmFiles.Md5(app.UserVrm("hero.vrm")), app.Manager.SelectedModelHash());
        }

        [Fact]
        public void Job06_Import_CopiesAVrmOnceReplacesOneOfTheSameNameAndLeavesTheUiUsableAfterACancelOrANonVrm()
        {
            using var app = new App();
            var source = VrmFiles.Make(Path.Combine(app.Data, "in", "hero.vrm"), "title", "Hero");
            var copy = Path.Combine(app.Data, "in", "hero2.vrm");
            File.Copy(source, copy);
            var junk = Path.Combine(app.Data, "in", "junk.vrm");
            File.WriteAllText(junk, "junk");
            var plain = VrmFiles.WithoutVrm(Path.Combine(app.Data, "in", "plain.vrm"));
            app.Do("set tabUser on");

            // Answer supplies the path that the next file dialog yields, here for the first
            // import.
            app.Answer(source);
            app.Do("click importButton");
            Assert.True(File.Exists(app.UserVrm("hero.vrm")));
            Assert.Equal(new[] { VrmFiles.Md5(source) }, app.Listed);

            // Each case must leave a single user row and usable buttons: a copy with the same
            // content under another name, a non-model file, a file without VRM data, and an empty
            // answer standing for a cancel.
            foreach (var answer in new[] { copy, junk, plain, "" })
            {
                app.Answer(answer);
                app.Do("click importButton");
                Assert.Single(app.Manager.SelectVrm(1));
                Assert.True(app.Enabled("importButton"));
                Assert.True(app.Enabled("tabBundled"));
            }
            // Only hero.vrm is in the user folder, so the same-content copy was not added under
            // its own name.
            Assert.Equal(new[] { "hero.vrm" }, Directory.GetFiles(Path.Combine(app.Data, "VRM")).Select(Path.GetFileName));

            // A different model with the same file name replaces the existing one. The single row
            // then carries the new title and the hash of the replaced file.
            app.Answer(VrmFiles.Make(Path.Combine(app.Data, "other", "hero.vrm"), "title", "Other"));
            app.Do("click importButton");
            Assert.Equal(new[] { ("Other", VrmFiles.Md5(app.UserVrm("hero.vrm"))) }, app.Manager.SelectVrm(1).Select(r => (r.Title, r.Hash)));
            app.NoEngineErrors();
        }

        [Fact]
        public void Job07_Next_OpensModelSceneAndAsksBeforeChangingTheProjectModel()
        {
            using var app = new App(before: data => VrmFiles.Make(Path.Combine(data, "VRM", "hero.vrm"), "title", "Hero"));
            app.ToModelScene();
            Assert.Equal("ModelScene", app.Active);
            // After ToModelScene, the project model is the bundled one.
            Assert.Equal(Actor, app.Manager.ProjectModelHash());

            // Choosing another model and pressing Next stays on the list scene until the change is
            // confirmed in the dialog.
            app.Do("click btnBack", "set tabUser on", "click Thumbnail", "click btnNext");
            Assert.Equal("ListScene", app.Active);
            Assert.Equal("DIALOG_MESSAGE_MODEL_CHANGE", app.DialogMessage);
            app.Do("click Dialog/okButton");
            Assert.Equal("ModelScene", app.Active);
            Assert.Equal(VrmFiles.Md5(app.UserVrm("hero.vrm")), app.Manager.ProjectModelHash());
            app.NoEngineErrors();
        }

        [Fact]
        public void Job22_ToolTips_ShowTheLocalizedTipWhileHovered()
        {
            using var app = new App("ja");
            app.Do("hover refresh");
            Assert.Equal(App.Localized("ja", "TIP_RELOAD"), app.Text("statusBar/tip"));
            app.Do("hover btnNext");
            Assert.Equal(App.Localized("ja", "TIP_NEXT"), app.Text("statusBar/tip"));
            // A hover with no target clears the tip to an empty string.
            app.Do("hover");
            Assert.Equal("", app.Text("statusBar/tip"));
        }
    }
}
