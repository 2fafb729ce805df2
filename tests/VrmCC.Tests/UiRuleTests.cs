/*
 * Tests which menu items and which export button are enabled as the app moves through its states,
 * driving it only by text commands. The menu test goes from no project to model scene, an edit,
 * Save As with Undo, then scene moves. The export test toggles folder, name and categories on the
 * result scene.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace SELLEREN.VrmCC.Tests
{
    public class MenuRuleTests
    {
        private static readonly string[] Items = { "MenuOpen", "MenuSave", "MenuSaveAs", "MenuExport", "MenuUndo", "MenuRedo", "MenuQuit" };

        /// <summary>
        /// Opens the menu and reads which items are enabled. It strips the "Menu" prefix, so
        /// "MenuSaveAs" becomes "SaveAs", and keeps the order of Items, which the array asserts
        /// depend on. It then closes the menu so the next command starts with it shut.
        /// </summary>
        private static string[] Usable(App app)
        {
            app.Do("click MenuButton");
            var usable = Items.Where(app.Enabled).Select(i => i.Substring(4)).ToArray();
            app.Do("click MenuButton");
            return usable;
        }

        [Fact]
        public void MenuItems_AreEnabledByProjectPathModelSceneAndHistory()
        {
            using var app = new App();
            Assert.Equal(new[] { "Open", "Quit" }, Usable(app));
            app.ToModelScene();
            Assert.Equal(new[] { "Open", "SaveAs", "Export", "Quit" }, Usable(app));
            app.Do("set FrameCheck21 off");
            Assert.Equal(new[] { "Open", "SaveAs", "Export", "Undo", "Quit" }, Usable(app));
            app.Answer(Path.Combine(app.Data, "p.json"));
            // Save As gives the project a path, which enables Save, and Undo reverts the
            // FrameCheck21 edit, which enables Redo.
            app.Do("click MenuButton", "click MenuSaveAs", "click MenuButton", "click MenuUndo");
            Assert.Equal(new[] { "Open", "Save", "SaveAs", "Export", "Redo", "Quit" }, Usable(app));
            app.Do("click btnNext");
            Assert.Equal(new[] { "Open", "Save", "SaveAs", "Export", "Quit" }, Usable(app));
            app.Do("click btnBack", "click btnBack");
            Assert.Equal(new[] { "Open", "Save", "SaveAs", "Quit" }, Usable(app));
        }
    }

    public class ResultExportButtonTests
    {
        [Fact]
        public void ExportButton_NeedsAFolderAValidNameAndACheckedCategory()
        {
            using var app = new App();
            app.ToResultScene();
            Assert.False(app.Enabled("exportButton"));
            app.Do("set directory " + app.Data, "set baseName Hero");
            Assert.True(app.Enabled("exportButton"));
            // A slash in the name is enough to disable export.
            app.Do("set baseName He/ro");
            Assert.False(app.Enabled("exportButton"));
            app.Do("set baseName Hero2");
            Assert.True(app.Enabled("exportButton"));
            app.Do("set exportWalk off", "set exportFieldDamage off", "set exportSideView off");
            Assert.True(app.Enabled("exportButton"));
            // All four categories are now off, so the button disables; turning any one back on
            // enables it.
            app.Do("set exportFaceAndPicture off");
            Assert.False(app.Enabled("exportButton"));
            app.Do("set exportSideView on");
            Assert.True(app.Enabled("exportButton"));
            app.Do("set directory");
            Assert.False(app.Enabled("exportButton"));
            // Only enablement was checked, so no PNG may have been written.
            Assert.Empty(Directory.GetFiles(app.Data, "*.png"));
        }
    }
}
