/*
 * Gives each editor scene a shared lifecycle. On Start it finds the DataManager among the root
 * objects of ManagerScene, makes its own scene active, and routes the navigation bar's back and
 * next events to virtual hooks that subclasses override. It keeps one dialog slot and shows a
 * warning before quitting or opening when the project has unsaved changes. Project files are read
 * and written as JSON inside coroutines. Interaction is disabled through the navigation bar before
 * a file panel opens, and each return path shown here enables it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SELLEREN.VrmCC.Ui;
using SELLEREN.VrmCC.Data;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using SFB;

namespace SELLEREN.VrmCC
{
    public class SceneBase : MonoBehaviour
    {
        /// <summary>
        /// StartScene compares this name with the active scene to decide whether to switch scenes,
        /// and it throws when the name is the empty string.
        /// </summary>
        [SerializeField] protected string sceneName;
        [SerializeField] protected SceneLoader sceneLoader;
        [SerializeField] protected Canvas canvas;
        [SerializeField] protected NavBar navBar;

        /// <summary>
        /// This is not serialized. StartScene fills it from ManagerScene, so OnApplicationQuit,
        /// OpenProject and SaveProject rely on Start having run first.
        /// </summary>
        protected DataManager dataManager;

        /// <summary>
        /// While this is non-null, ShowDialog returns without doing anything, so a second dialog
        /// request is dropped rather than queued.
        /// </summary>
        private GameObject _currentDialog;

        public string SceneName => sceneName;

        private void Awake()
        {
            // GetBounds in VRMLoader raises this to 240 while it samples poses and then sets it
            // back to 60.
            Application.targetFrameRate = 60;
        }

        private void Start()
        {
            StartScene();

            if (navBar != null)
            {
                navBar.onBack.AddListener(PrevScene);
            }

            if (navBar != null)
            {
                navBar.onNext.AddListener(NextScene);
            }
        }

        private void OnDestroy()
        {
            DestroyScene();
        }

        private void Update()
        {
            UpdateScene();
        }

        private void OnApplicationQuit()
        {
            // When there are unsaved changes the quit is cancelled and a warning with a cancel
            // button is shown. Accepting clears the modified flag before quitting again, so the
            // second pass through this handler takes the else branch.
            if (dataManager.IsModified)
            {
                Application.CancelQuit();

                ShowDialog("DIALOG_TITLE_PROJECT_WARN", "DIALOG_MESSAGE_PROJECT_CLOSE_WARN", () => {
                    dataManager.ClearModified();
                    Application.Quit();
                }, null, true);
            }
            else
            {
                Application.Quit();
            }
        }

        protected virtual void StartScene()
        {
            Scene managerScene = SceneManager.GetSceneByName("ManagerScene");
            // If several root objects carry a DataManager, the last one found wins. If none does,
            // dataManager stays null.
            foreach (var rootObject in managerScene.GetRootGameObjects())
            {
                var manager = rootObject.GetComponent<DataManager>();
                if (manager != null) dataManager = manager;
            }

            if (sceneName == "") throw new Exception("Set the SceneName.");

            // A scene loaded additively by SceneLoader.ChangeScene starts while the previous scene
            // is still active. That previous scene is unloaded asynchronously and this one becomes
            // active.
            if (SceneManager.GetActiveScene().name != sceneName)
            {
                sceneLoader.OnUnloadScene(SceneManager.GetActiveScene().name);
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
            }
        }

        protected virtual void DestroyScene()
        {
        }

        protected virtual void UpdateScene()
        {
        }

        protected virtual void PrevScene()
        {
        }

        protected virtual void NextScene()
        {
        }

        protected void GotoListScene()
        {
            ChangeScene("ListScene");
        }

        /// <summary>
        /// Unlike Start, this does not check navBar for null, so a scene without a navigation bar
        /// must override these two methods.
        /// </summary>
        protected virtual void AllInteractableDisable()
        {
            navBar.Enable(false);
        }

        protected virtual void AllInteractableEnable()
        {
            navBar.Enable(true);
        }

        protected virtual void UpdateProject()
        {
        }

        public virtual void OnExport()
        {
        }

        public virtual void UpdateVrmItems()
        {
        }

        /// <summary>
        /// The base version only waits for the end of the frame and then calls complete. The other
        /// parameters are for overrides.
        /// </summary>
        protected virtual IEnumerator AllRendering(bool forceAll, Action complete, string exportDir = "", string exportName = "")
        {
            yield return new WaitForEndOfFrame();
            complete();
        }

        protected virtual void ShowDialog(
            string titleLocalizedKey = null, string messageLocalizedKey = null, Action accepted = null, Action rejected = null,
            bool requireCancel = false, bool requireAccept = true, string icon = "", bool screenClickDisabled = false, string okLocalizedKey = null
        )
        {
            if (_currentDialog != null)
            {
                return;
            }

            // The "Dialog" prefab is loaded from Resources and parented to this scene's canvas, so
            // it is destroyed together with the scene.
            _currentDialog = Instantiate(Resources.Load("Dialog") as GameObject, canvas.transform);
            var dialog = _currentDialog.GetComponent<Dialog>();

            if (titleLocalizedKey != null) dialog.LocalizedTitle.SetKey(titleLocalizedKey);
            if (messageLocalizedKey != null) dialog.LocalizedMessage.SetKey(messageLocalizedKey);

            if (requireCancel) dialog.EnableCancel();
            if (requireAccept) dialog.EnableOk();

            if (!string.IsNullOrEmpty(icon)) dialog.ChangeIcon(icon);
            if (screenClickDisabled) dialog.DisableScreenClick();

            if (okLocalizedKey != null) dialog.LocalizedOkText.SetKey(okLocalizedKey);

            // Both handlers run the caller's action first and clear the slot afterwards. A
            // ShowDialog call made inside that action therefore finds the slot still taken and
            // returns.
            dialog.onAccepted.AddListener(() => {
                if (accepted != null)
                {
                    accepted();
                }

                Destroy(_currentDialog);
                _currentDialog = null;
            });

            dialog.onRejected.AddListener(() => {
                if (rejected != null)
                {
                    rejected();
                }

                Destroy(_currentDialog);
                _currentDialog = null;
            });
        }

        /// <summary>
        /// This closes the dialog without running either the accepted or the rejected action.
        /// </summary>
        protected virtual void CloseDialog()
        {
            if (_currentDialog == null)
            {
                return;
            }

            Destroy(_currentDialog);
            _currentDialog = null;
        }

        public DataManager DataManager()
        {
            return dataManager;
        }

        public virtual void ChangeScene(string scene)
        {
            // The new scene is loaded additively. Its own StartScene then unloads this scene.
            sceneLoader.ChangeScene(scene);
        }

        public void OpenProject()
        {
            if (dataManager.IsModified)
            {
                // Accepting discards the unsaved state and calls OpenProject again, which now
                // passes the IsModified check and opens the file panel.
                ShowDialog("DIALOG_TITLE_PROJECT_WARN", "DIALOG_MESSAGE_PROJECT_WARN", () => {
                    dataManager.ClearModified();
                    OpenProject();
                }, null, true);
            }
            else
            {
                AllInteractableDisable();

                // This asks for a single .json file and starts in the user's Documents folder.
                var paths = StandaloneFileBrowser.OpenFilePanel("", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "json", false);
                // A cancelled panel can yield either an empty array or an empty first path, and
                // both cases just enable interaction again.
                if (paths.Length < 1)
                {
                    AllInteractableEnable();
                    return;
                }

                if (string.IsNullOrEmpty(paths[0]))
                {
                    AllInteractableEnable();
                    return;
                }

                StartCoroutine(OpenProjectFile(paths[0], json => {
                    // A file that is no project JSON fails validation as null settings.
                    ProjectSettings settings = null;
                    try
                    {
                        settings = JsonUtility.FromJson<ProjectSettings>(json);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }

                    if (!dataManager.ValidateProjectSettings(settings))
                    {
                        // An invalid file only gets a failure dialog with an OK button. The
                        // current project is left untouched.
                        ShowDialog("DIALOG_TITLE_FAILURE", "BLANK", () => { }, null, false);
                    }
                    else
                    {
                        // The path is recorded and the scene is refreshed only when DataManager
                        // accepts the reset.
                        if (dataManager.ResetProjectSettings(settings))
                        {
                            dataManager.ProjectOpened(paths[0]);
                            UpdateProject();
                        }
                    }

                    AllInteractableEnable();
                }));
            }
        }

        /// <summary>
        /// This saves to the path stored by the last open or save. With no stored path it returns
        /// without asking for one.
        /// </summary>
        public void SaveProject()
        {
            AllInteractableDisable();

            // The path is captured here, so the completion callback records the same path that was
            // written.
            var path = dataManager.ProjectPath;
            if (string.IsNullOrEmpty(path))
            {
                AllInteractableEnable();
                return;
            }

            StartCoroutine(SaveProjectFile(
                path,
                () => {
                    dataManager.ProjectSaved(path);
                    AllInteractableEnable();
                })
            );
        }

        public void SaveAsProject()
        {
            AllInteractableDisable();

            // アプリケーション依存なのでパスはとりあえず
            var path = StandaloneFileBrowser.SaveFilePanel("", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "NewProject", "json");
            if (string.IsNullOrEmpty(path))
            {
                AllInteractableEnable();
                return;
            }

            StartCoroutine(SaveProjectFile(
                path,
                () => {
                    dataManager.ProjectSaved(path);
                    AllInteractableEnable();
                })
            );
        }

        public void Undo()
        {
            // UpdateProject runs after the state is restored so that the subclass can refresh its
            // view from it.
            dataManager.Undo();
            UpdateProject();
        }

        public void Redo()
        {
            dataManager.Redo();
            UpdateProject();
        }

        /// <summary>
        /// A missing or unreadable file is reported as an empty string, which the caller still
        /// parses and validates.
        /// </summary>
        private IEnumerator OpenProjectFile(string path, Action<string> complete)
        {
            // たまに起きている
            if (!File.Exists(path)) { complete(""); yield break;  }

            // 空のファイルを指定した場合への対処としてとりあえずここにyield returnを置いておく
            yield return null;

            string json;
            try
            {
                // Read errors are logged and turned into an empty string, which then fails
                // validation in OpenProject.
                json = File.ReadAllText(path);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                json = "";
            }

            complete(json);
        }

        private IEnumerator SaveProjectFile(string path, Action complete)
        {
            // The settings are serialized before the yield, so the file holds the project state
            // from the moment the save was requested. The false argument gives compact JSON.
            ProjectSettings settings = dataManager.MakeProjectSettings();
            var json = JsonUtility.ToJson(settings, false);

            // 空のファイルを指定した場合への対処としてとりあえずここにyield returnを置いておく
            yield return null;

            // A failed write shows the error dialog and leaves the project unsaved.
            try
            {
                File.WriteAllText(path, json);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                ShowDialog("DIALOG_TITLE_ERROR", "BLANK");
                // complete does not run on this path, so interaction is enabled again here, and
                // ProjectSaved is never called for the failed path.
                AllInteractableEnable();
                yield break;
            }

            complete();
        }
    }
}
