/*
 * The main menu, whose items are told apart by their GameObject name. MenuItemValidate enables
 * each known item based on data manager state and the current scene name. OnMenuTriggered maps the
 * same names to scene actions and then hides the panel. Items with any other name keep their
 * state, and clicking them only closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using SELLEREN.VrmCC.Data;

namespace SELLEREN.VrmCC.Ui
{
    public class MenuPanel : MenuBase
    {
        public override void MenuItemValidate(MenuItem item)
        {
            if (!item)
                return;

            if (!scene || !scene.DataManager())
                return;

            switch (item.name)
            {
                case "MenuOpen":
                    item.Interactable = true;
                    break;
                case "MenuSave":
                    // Save needs a project path, and a null or empty path disables it; Save As
                    // only needs a loaded model.
                    item.Interactable = !string.IsNullOrEmpty(scene.DataManager().ProjectPath);
                    break;
                case "MenuSaveAs":
                    item.Interactable = scene.DataManager().IsSetModel;
                    break;
                case "MenuExport":
                    // Export needs both a loaded model and the current scene to be ModelScene or
                    // ResultScene; for example, any other scene with a model loaded disables it.
                    item.Interactable
                        = (scene.SceneName == "ModelScene" ||
                          scene.SceneName == "ResultScene"
                        ) && scene.DataManager().IsSetModel;
                    break;
                case "MenuUndo":
                    // Undo and Redo are available only in ModelScene, and only when the data
                    // manager reports history in that direction.
                    item.Interactable = scene.SceneName == "ModelScene" && scene.DataManager().CanUndo();
                    break;
                case "MenuRedo":
                    item.Interactable = scene.SceneName == "ModelScene" && scene.DataManager().CanRedo();
                    break;
                case "MenuQuit":
                    item.Interactable = true;
                    break;
            }
        }

        protected override void OnMenuTriggered(MenuItem item)
        {
            switch (item.name)
            {
                case "MenuOpen":
                    scene.OpenProject();
                    break;
                case "MenuSave":
                    scene.SaveProject();
                    break;
                case "MenuSaveAs":
                    scene.SaveAsProject();
                    break;
                case "MenuExport":
                    scene.OnExport();
                    break;
                case "MenuUndo":
                    scene.Undo();
                    break;
                case "MenuRedo":
                    scene.Redo();
                    break;
                case "MenuQuit":
                    // Application.Quit is ignored in the Unity editor and only closes a built
                    // player.
                    Application.Quit();
                    break;
            }
            // The panel closes after every click, including clicks on items with unknown names.
            gameObject.SetActive(false);
        }
    }
}
