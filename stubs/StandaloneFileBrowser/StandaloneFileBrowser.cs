// Stand-in for the native file dialog (StandaloneFileBrowser): the SFB facade and ExtensionFilter.
// The panels are answered by an SFB.IStandaloneFileBrowser, the console dialog.
namespace SFB
{
    public struct ExtensionFilter
    {
        public string[] Extensions;

        public ExtensionFilter(params string[] filterExtensions)
        {
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        // Stand-in's own: the dialog that answers the panels.
        public static IStandaloneFileBrowser Browser { get; } = new ConsoleFileBrowser();

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            return OpenFilePanel(title, directory, Filters(extension), multiselect);
        }

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            return Browser.OpenFilePanel(title, directory, extensions, multiselect);
        }

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            return Browser.OpenFolderPanel(title, directory, multiselect);
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            return SaveFilePanel(title, directory, defaultName, Filters(extension));
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            return Browser.SaveFilePanel(title, directory, defaultName, extensions);
        }

        // A single extension becomes one filter.
        private static ExtensionFilter[] Filters(string extension)
        {
            return new[] { new ExtensionFilter(extension) };
        }
    }
}
