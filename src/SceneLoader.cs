/*
 * Loads ManagerScene additively once per process and switches content scenes by loading them
 * additively. Removing the old scene is left to the new scene's SceneBase.StartScene, which calls
 * OnUnloadScene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SELLEREN.VrmCC
{
    public class SceneLoader : MonoBehaviour
    {
        /// <summary>
        /// This flag is static, so it is shared by every SceneLoader. Loaders in later scenes see
        /// it set and do not load ManagerScene a second time.
        /// </summary>
        private static bool Loaded { get; set; }

        private void Awake()
        {
            if (Loaded) return;
            Loaded = true;
            SceneManager.LoadScene("ManagerScene", LoadSceneMode.Additive);
        }

        public void ChangeScene(string scene)
        {
            // Asking for the scene that is already active does nothing.
            if (SceneManager.GetActiveScene().name == scene) return;
            SceneManager.LoadScene(scene, LoadSceneMode.Additive);
        }

        public void OnUnloadScene(string scene)
        {
            StartCoroutine(Unload(scene));
        }

        private IEnumerator Unload(string scene)
        {
            var unload = SceneManager.UnloadSceneAsync(scene, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
            yield return unload;
            yield return Resources.UnloadUnusedAssets();
        }
    }
}
