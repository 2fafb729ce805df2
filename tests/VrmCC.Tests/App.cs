using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SELLEREN.VrmCC.Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace SELLEREN.VrmCC.Tests
{
    // The Player's own scenes and commands on a reset engine, with persistentDataPath in a
    // temporary folder; file dialogs are answered through standard input.
    public sealed class App : IDisposable
    {
        public readonly string Data = Lab.TempDir();

        public App(string language = "en", Action<string> before = null)
        {
            Lab.Reset();
            CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(language);
            Application.SetPersistentDataPath(Data);
            before?.Invoke(Data);
            Scenes.RegisterAll();
            Scenes.Start();
            Commands.Settle();
        }

        public void Dispose() => Lab.Reset(Data);

        // Runs commands as the Player does; one it refuses (no such object, not interactable) fails.
        public void Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                var output = new StringWriter();
                Commands.Run(command, output);
                Assert.True(output.ToString().Length == 0, command + ": " + output);
            }
        }

        // The next lines a file dialog reads (an empty one cancels).
        public void Answer(params string[] lines) => Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));

        public GameObject Find(string name) => Commands.Find(name);

        // A click whose frames the test runs itself (to watch or interrupt what it starts).
        public void Press(string name)
            => ExecuteEvents.Execute(Find(name), new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

        // Steps frames until the condition holds; false if it never did within the frames.
        public static bool Within(int frames, Func<bool> condition)
        {
            for (var i = 0; i < frames && !condition(); i++)
            {
                Engine.Step();
            }
            return condition();
        }

        public T Get<T>(string name) where T : Component
            => (Find(name) ?? throw new Exception("no active " + name)).GetComponent<T>();

        public string Text(string name) => Get<Text>(name).text;

        public bool Shown(string name) => Find(name) != null;

        public bool Enabled(string name) => Get<Selectable>(name).IsInteractable();

        // Every component of type T in the loaded scenes, inactive ones included.
        public static List<T> All<T>() where T : Component
        {
            var list = new List<T>();
            foreach (var name in new[] { "ManagerScene", "ListScene", "ModelScene", "ResultScene" })
            {
                var scene = SceneManager.GetSceneByName(name);
                if (scene.isLoaded)
                {
                    list.AddRange(scene.GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<T>(true)));
                }
            }
            return list;
        }

        public static T One<T>() where T : Component => All<T>().Single();

        public DataManager Manager => One<DataManager>();

        public string Active => SceneManager.GetActiveScene().name;

        // The localization keys the open dialog shows, if a dialog is open.
        public string DialogMessage => DialogKey("message");

        public string DialogTitle => DialogKey("title");

        private string DialogKey(string part)
        {
            var dialog = Find("Dialog");
            return dialog == null ? null : (string)Build.Get(dialog.transform.Find(part).GetComponent<Localization.LocalizedText>(), "key");
        }

        public string UserVrm(string file) => Path.Combine(Data, "VRM", file);

        public void ToModelScene() => Do("click Thumbnail", "click btnNext");

        public void ToResultScene() => Do("click Thumbnail", "click btnNext", "click btnNext");

        public List<string> Listed => All<Ui.Thumbnail>().Where(t => t.gameObject.activeInHierarchy).Select(t => t.Hash).ToList();

        public static string Localized(string language, string key)
        {
            var path = Path.Combine(Application.streamingAssetsPath, "localizedText_" + language + ".json");
            var data = JsonUtility.FromJson<Localization.LocalizationData>(File.ReadAllText(path));
            return data.items.Single(i => i.key == key).value;
        }

        // Width and height from a PNG's header.
        public static (int, int) PngSize(string path)
        {
            var b = File.ReadAllBytes(path);
            return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
        }

        public void NoEngineErrors() => Assert.Empty(Engine.Exceptions.Select(e => e.ToString()));
    }
}
