// Stand-in for the native file dialog (StandaloneFileBrowser): the SFB facade and ExtensionFilter.
// The panels are answered by an SFB.IStandaloneFileBrowser, by default the console dialog.
using System;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        // Stand-in's own: the dialog that answers the panels; a host or test may replace it.
        public static IStandaloneFileBrowser Browser { get; set; } = new ConsoleFileBrowser();

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            return OpenFilePanel(title, directory, Filters(extension), multiselect);
        }

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            return Browser.OpenFilePanel(title, directory, extensions, multiselect);
        }

        public static void OpenFilePanelAsync(string title, string directory, string extension, bool multiselect, Action<string[]> cb)
        {
            Browser.OpenFilePanelAsync(title, directory, Filters(extension), multiselect, cb);
        }

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            Browser.OpenFilePanelAsync(title, directory, extensions, multiselect, cb);
        }

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            return Browser.OpenFolderPanel(title, directory, multiselect);
        }

        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb)
        {
            Browser.OpenFolderPanelAsync(title, directory, multiselect, cb);
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            return SaveFilePanel(title, directory, defaultName, Filters(extension));
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            return Browser.SaveFilePanel(title, directory, defaultName, extensions);
        }

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, string extension, Action<string> cb)
        {
            Browser.SaveFilePanelAsync(title, directory, defaultName, Filters(extension), cb);
        }

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb)
        {
            Browser.SaveFilePanelAsync(title, directory, defaultName, extensions, cb);
        }

        // A single extension becomes one unnamed filter; none (null or "") means any file.
        private static ExtensionFilter[] Filters(string extension)
        {
            return string.IsNullOrEmpty(extension) ? null : new[] { new ExtensionFilter("", extension) };
        }
    }
}
