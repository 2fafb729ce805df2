// Stand-in for the native file dialog: a console dialog implementing the project's
// SFB.IStandaloneFileBrowser. Each panel prints one line saying what it asks for and reads the
// answer from the next line of standard input; an empty line or the end of input cancels.
using System;
using System.IO;
using System.Linq;

namespace SFB
{
    public class ConsoleFileBrowser : IStandaloneFileBrowser
    {
        public string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            var answer = Ask("open file", directory, null, extensions);
            if (answer == null)
            {
                return new string[0];
            }

            var parts = new[] { answer };
            return parts.Select(p => p.Trim()).Where(p => p.Length > 0).Select(p => Resolve(directory, p)).ToArray();
        }

        public void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            cb(OpenFilePanel(title, directory, extensions, multiselect));
        }

        public string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            var answer = Ask("open folder", directory, null, null);
            if (answer == null)
            {
                return new string[0];
            }

            var parts = new[] { answer };
            return parts.Select(p => p.Trim()).Where(p => p.Length > 0).Select(p => Resolve(directory, p)).ToArray();
        }

        public void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb)
        {
            cb(OpenFolderPanel(title, directory, multiselect));
        }

        public string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            var answer = Ask("save file", directory, defaultName, extensions);
            if (answer == null)
            {
                return "";
            }

            // Like a native save dialog, a name without an extension gets the first filter's one.
            var first = extensions?.SelectMany(f => f.Extensions ?? new string[0]).FirstOrDefault(e => e != "*" && e != "");
            if (first != null && !Path.HasExtension(answer))
            {
                answer += "." + first;
            }

            return Resolve(directory, answer);
        }

        public void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb)
        {
            cb(SaveFilePanel(title, directory, defaultName, extensions));
        }

        // Prints e.g. `[file dialog] save file (png) in /home/x/Documents as NewActor:` and
        // returns the next input line, or null when it is empty or the input has ended.
        private static string Ask(string kind, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            var line = "[file dialog] " + kind;
            if (extensions != null && extensions.Length > 0)
            {
                line += " (" + string.Join("; ", extensions.Select(f =>
                    string.Join(",", f.Extensions ?? new string[0]))) + ")";
            }

            line += " in " + directory;
            if (!string.IsNullOrEmpty(defaultName))
            {
                line += " as " + defaultName;
            }

            Console.Out.WriteLine(line + ":");
            Console.Out.Flush();
            var answer = Console.In.ReadLine();
            return string.IsNullOrWhiteSpace(answer) ? null : answer.Trim();
        }

        // A relative answer is taken from the panel's start folder, as a native dialog would.
        private static string Resolve(string directory, string path)
        {
            return Path.GetFullPath(string.IsNullOrEmpty(directory) ? path : Path.Combine(directory, path));
        }
    }
}
