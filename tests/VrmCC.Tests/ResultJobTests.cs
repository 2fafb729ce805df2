/*
 * Covers the result screen, project files, quitting, the info menu and the back button through the
 * App harness. Watch steps the engine frame by frame and records which texture an image shows.
 * Sorted fetches the start-rotated frames from RenderedTextures, so animation checks become set
 * and index comparisons between the two. Export tests reuse SheetNames and Written from
 * ModelJobTests to compare expected and written file names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SELLEREN.VrmCC.Data;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SELLEREN.VrmCC.Tests
{
    // Jobs 17-21 and 23: the result screen, projects, quit, info and going back.
    public class ResultJobTests
    {
        // The textures the character image shows over the next frames.
        private static List<Texture2D> Watch(App app, int frames, string image = "character")
        {
            // One texture is recorded per step, in order, so index searches can find when playback
            // returns to the standing pose.
            var seen = new List<Texture2D>();
            for (var i = 0; i < frames; i++)
            {
                Engine.Step();
                seen.Add(app.Get<Image>(image).sprite.texture);
            }
            return seen;
        }

        private static Texture2D[] Sorted(string motion, int count)
            => Enumerable.Range(0, count).Select(i => App.One<RenderedTextures>().SortedTexture(motion, i)).ToArray();

        [Fact]
        public void Job17_ResultScreen_WalksWithTheArrowsAndPlaysMotionsOnceOnSpace()
        {
            using var app = new App();
            app.ToResultScene();
            Assert.Equal("ResultScene", app.Active);
            // Standing still, the character shows the first sorted down frame.
            Assert.Same(Sorted("down", 1)[0], app.Get<Image>("character").sprite.texture);

            var field = app.Find("fieldPreview/field").transform;
            var x = field.localPosition.x;
            app.Do("key RightArrow 30");
            // Thirty right-arrow presses move the field 30 units to the left, while the character
            // shows right-walk frames.
            Assert.Equal(x - 30, field.localPosition.x, 3);
            Assert.Contains(app.Get<Image>("character").sprite.texture, Sorted("right", 3));

            app.Do("set previewSelector 1", "key Space 1");
            var seen = Watch(app, 150);
            var damage = Sorted("fieldDamage", 3);
            // Every fieldDamage frame must appear somewhere in the recording.
            Assert.Subset(seen.ToHashSet(), damage.ToHashSet());
            // Finds the first damage frame, then the first standing frame after it. From that
            // point on, only the standing frame may appear.
            var back = seen.FindIndex(seen.FindIndex(damage.Contains), t => t == Sorted("down", 1)[0]);
            Assert.True(back > 0);
            Assert.All(seen.Skip(back), t => Assert.Same(Sorted("down", 1)[0], t));     // once, then the standing pose

            app.Do("set previewSelector 2", "set exportPanel/sideViewSelector 1", "key Space 1");
            seen = Watch(app, 100);
            // All advance frames play, and the recording ends on a wait frame.
            Assert.Subset(seen.ToHashSet(), Sorted("advance", 3).ToHashSet());
            Assert.Contains(seen.Last(), Sorted("wait", 3));

            app.Do("set previewSelector 3");
            Assert.Same(Sorted("face", 1)[0], app.Get<Image>("face").sprite.texture);
            Assert.Same(Sorted("picture", 1)[0], app.Get<Image>("picture").sprite.texture);
            // On this preview the picture is fully opaque.
            Assert.Equal(1f, app.Get<Image>("picture").color.a);
            app.NoEngineErrors();
        }

        [Fact]
        public void Job18_ResultExport_WritesTheCheckedCategoriesOrAllFromTheMenu()
        {
            using var app = new App();
            app.ToResultScene();
            var dir = Directory.CreateDirectory(Path.Combine(app.Data, "out")).FullName;
            app.Do("set directory " + dir, "set baseName Hero");
            app.Press("exportButton");
            Engine.Step();
            // Cancelling one step after pressing export must write nothing and leave the export
            // button enabled.
            app.Do("click renderingDialog/cancelButton");
            Assert.Empty(Directory.GetFiles(dir));
            Assert.True(app.Enabled("exportButton"));
            app.Do("set exportSideView off", "set exportFaceAndPicture off", "click exportButton");
            // With side view and face-and-picture unchecked, only the first five names are
            // written: the walk and field-damage sheets, with 3 frames each.
            Assert.Equal(ModelJobTests.SheetNames("Hero", 3, 3, 3, 3).Take(5).OrderBy(f => f), ModelJobTests.Written(dir));
            Assert.Equal((144, 48), App.PngSize(Path.Combine(dir, "Hero_walk_left_3.png")));
            Assert.Equal((144, 48), App.PngSize(Path.Combine(dir, "Hero_fielddamage_3.png")));

            var picked = Directory.CreateDirectory(Path.Combine(app.Data, "picked")).FullName;
            app.Answer(picked);
            app.Do("click renderingDialog/okButton", "click openDirectoryButton");
            // The folder passed to Answer is taken into the directory field.
            Assert.Equal(picked, app.Get<InputField>("directory").text);

            var all = Directory.CreateDirectory(Path.Combine(app.Data, "all")).FullName;
            app.Answer(Path.Combine(all, "All.png"));
            app.Do("click MenuButton", "click MenuExport");
            // Exporting from the menu writes all 25 sheets, named from the answered file's base
            // name, into that file's folder. The folder picked earlier stays empty.
            Assert.Equal(ModelJobTests.SheetNames("All", 3, 3, 3, 3).OrderBy(f => f), ModelJobTests.Written(all));
            Assert.Equal((192, 64), App.PngSize(Path.Combine(all, "All_status_ailment_3.png")));
            Assert.Empty(Directory.GetFiles(picked));
            app.NoEngineErrors();
        }

        [Fact]
        public void Job19_Projects_SaveAsSaveAndOpenWithItsChecks()
        {
            using var app = new App();
            app.ToModelScene();
            var m = app.Manager;
            var file = Path.Combine(app.Data, "project.json");
            app.Do("set FrameCheck21 off");
            app.Answer(file);
            app.Do("click MenuButton", "click MenuSaveAs");
            var json = JObject.Parse(File.ReadAllText(file));
            // The saved JSON records dataVersion 1.0.0 and a useIn value per frame, 0 for the
            // unchecked frame 20. Saving also sets ProjectPath and clears IsModified.
            Assert.Equal("1.0.0", (string)json["projectMeta"]["dataVersion"]);
            Assert.Equal(0, (int)json["frameSettings"]["down"]["useIn"][20]);
            Assert.Equal((file, false), (m.ProjectPath, m.IsModified));

            app.Do("set FrameCheck11 off", "click MenuButton", "click MenuSave");
            Assert.Equal(0, (int)JObject.Parse(File.ReadAllText(file))["frameSettings"]["down"]["useIn"][10]);

            // Saving into a folder that does not exist shows an error and keeps the previous
            // project path.
            app.Answer(Path.Combine(app.Data, "missing", "p.json"));
            app.Do("click MenuButton", "click MenuSaveAs");
            Assert.Equal("DIALOG_TITLE_ERROR", app.DialogTitle);
            app.Do("click Dialog/okButton");
            Assert.Equal(file, m.ProjectPath);

            json["projectMeta"]["dataVersion"] = "0.9.0";
            var old = Path.Combine(app.Data, "old.json");
            File.WriteAllText(old, json.ToString());
            var junk = Path.Combine(app.Data, "junk.json");
            File.WriteAllText(junk, "{not json");
            // A file with an older dataVersion and a file that is not JSON both fail to open, and
            // the loaded frame settings stay as they were.
            foreach (var bad in new[] { old, junk })
            {
                app.Answer(bad);
                app.Do("click MenuButton", "click MenuOpen");
                Assert.Equal("DIALOG_TITLE_FAILURE", app.DialogTitle);
                app.Do("click Dialog/okButton");
            }
            Assert.True(m.IsFrameInUse("down", 0) && !m.IsFrameInUse("down", 20));

            var copy = Path.Combine(app.Data, "copy.json");
            File.Copy(file, copy);
            // With unsaved changes, Open warns first. After OK, the answered copy is loaded, so
            // frame 1 is off again and frame 10 is off as it was saved.
            app.Do("set FrameCheck2 on", "click MenuButton", "click MenuOpen");
            Assert.Equal("DIALOG_MESSAGE_PROJECT_WARN", app.DialogMessage);
            app.Answer(copy);
            app.Do("click Dialog/okButton");
            Assert.False(m.IsFrameInUse("down", 1) || app.Get<Toggle>("FrameCheck2").isOn);
            Assert.False(m.IsFrameInUse("down", 10));
            Assert.Equal((copy, false), (m.ProjectPath, m.IsModified));
            app.NoEngineErrors();
        }

        [Fact]
        public void Job20_Quit_AsksAboutUnsavedChangesFirst()
        {
            using (var app = new App())
            {
                app.Do("click MenuButton", "click MenuQuit");
                // With nothing changed, quitting happens at once.
                Assert.True(Application.HasQuit);
            }

            using (var app = new App())
            {
                app.ToModelScene();
                // After an edit, quitting waits for confirmation in a dialog.
                app.Do("set FrameCheck21 off", "quit");
                Assert.False(Application.HasQuit);
                Assert.Equal("DIALOG_MESSAGE_PROJECT_CLOSE_WARN", app.DialogMessage);
                app.Do("click Dialog/okButton");
                Assert.True(Application.HasQuit);
            }
        }

        [Theory]
        [InlineData("ja", "ja")]
        [InlineData("zh-CN", "zh-cn")]
        [InlineData("de", "en-us")]
        public void Job21_Info_OpensTheHelpPageForTheLanguageAndShowsAbout(string culture, string page)
        {
            using var app = new App(culture);
            var output = new StringWriter();
            var console = Console.Out;
            // Help writes its address to the console, so console output is captured here and
            // restored even if the click throws.
            Console.SetOut(output);
            try
            {
                app.Do("click InfoButton", "click InfoHelp");
            }
            finally
            {
                Console.SetOut(console);
            }
            // The page code follows the culture, and an unlisted one such as de falls back to
            // en-us.
            Assert.Contains($"https://support.product.example/hc/{page}/articles/12358083816857", output.ToString());
            if (culture != "ja")
            {
                return;
            }

            app.Do("click InfoButton", "click InfoAbout");
            Assert.Equal(Application.productName + " (Bundle)", app.Text("aboutDialog/title"));
            Assert.Equal(Application.companyName + "\nver " + Application.version, app.Text("aboutDialog/message"));
            app.Do("click aboutDialog/okButton");
            Assert.False(app.Shown("aboutDialog"));
            // Clicking InfoButton twice opens and then closes the menu.
            app.Do("click InfoButton", "click InfoButton");
            Assert.False(app.Shown("InfoAbout"));
        }

        [Fact]
        public void Job23_Back_ReturnsToTheEarlierScreenKeepingTheProject()
        {
            using var app = new App();
            app.ToModelScene();
            app.Do("set FrameCheck21 off", "click btnBack");
            Assert.Equal("ListScene", app.Active);
            // Back keeps the selection and model info of the current project, here the bundled
            // model.
            Assert.True(app.Shown("Thumbnail/selectedFrame"));
            Assert.Equal("actor02", app.Text("modelInfoTitle"));
            Assert.True(app.Enabled("btnNext"));

            app.Do("click btnNext");
            Assert.Equal("ModelScene", app.Active);
            // Returning through Next keeps the project's edit to frame 20.
            Assert.False(app.Get<Toggle>("FrameCheck21").isOn);
            // Next then Back from ModelScene comes back to ModelScene, with two scenes loaded.
            app.Do("click btnNext", "click btnBack");
            Assert.Equal("ModelScene", app.Active);
            Assert.False(app.Get<Toggle>("FrameCheck21").isOn);
            Assert.Equal(2, UnityEngine.SceneManagement.SceneManager.sceneCount);
            app.NoEngineErrors();
        }
    }
}
