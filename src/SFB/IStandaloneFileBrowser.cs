/*
 * Interface for native file and folder dialogs. Each panel comes in a blocking form that returns
 * the chosen paths and an async form that passes them to a callback.
 */
namespace SFB
{
    public interface IStandaloneFileBrowser
    {
        /// <summary>
        /// Open and folder panels return arrays so that multiselect can yield several paths, while
        /// save panels return a single path.
        /// </summary>
        string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect);

        void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, System.Action<string[]> cb);

        string[] OpenFolderPanel(string title, string directory, bool multiselect);

        void OpenFolderPanelAsync(string title, string directory, bool multiselect, System.Action<string[]> cb);

        string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions);

        void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, System.Action<string> cb);
    }
}
