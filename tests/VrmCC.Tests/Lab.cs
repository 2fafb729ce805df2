/*
 * Holds the shared test setup. Reset clears the engine, SceneLoader's non-public static Loaded
 * flag (through reflection), the localization instance and standard input, and can delete a test's
 * folder. TempDir, Add and Near give each test its own folder, a component on a new GameObject and
 * a distance check. Tests run one at a time.
 */
using System;
using System.IO;
using System.Reflection;
using SELLEREN.VrmCC.Localization;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SELLEREN.VrmCC.Tests
{
    // The engine is global: every test starts from a reset engine and the project's statics.
    public static class Lab
    {
        public static void Reset(string removeDir = null)
        {
            Engine.Reset();
            typeof(SceneLoader).GetProperty("Loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            LocalizationManager.instance = null;
            Console.SetIn(new StringReader(""));
            if (removeDir != null && Directory.Exists(removeDir))
            {
                Directory.Delete(removeDir, true);
            }
        }

        public static string TempDir()
        {
            // A fresh GUID gives each call its own folder.
            var dir = Path.Combine(Path.GetTempPath(), "vrmcc-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static T Add<T>(string name = null) where T : Component
            => new GameObject(name ?? typeof(T).Name).AddComponent<T>();

        public static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
        {
            Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");
        }
    }
}
