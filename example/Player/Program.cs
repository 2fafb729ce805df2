using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace SELLEREN.VrmCC.Player
{
    /// <summary>
    /// The start: registers the scenes, loads ListScene and runs the frame loop, reading the
    /// user's commands from standard input (see Commands). Options: --data DIR (or VRMCC_DATA)
    /// for persistentDataPath, --lang en|ja|zh for the system language.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var data = Environment.GetEnvironmentVariable("VRMCC_DATA");
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data":
                        data = args[i + 1];
                        break;
                    case "--lang":
                        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(args[i + 1]);
                        break;
                    default:
                        Console.Error.WriteLine("usage: Player [--data DIR] [--lang en|ja|zh] < commands");
                        return 2;
                }
            }
            if (!string.IsNullOrEmpty(data))
                Application.SetPersistentDataPath(Path.GetFullPath(data));

            Scenes.RegisterAll();
            Scenes.Start();
            Commands.Settle();

            // A file dialog opened by a command reads its answer from the next line itself.
            string line;
            while (!Application.HasQuit && (line = Console.In.ReadLine()) != null)
            {
                if (Console.IsInputRedirected && line.Trim().Length > 0)
                    Console.WriteLine("> " + line.Trim());
                Commands.Run(line, Console.Out);
            }

            // End of input quits (an unsaved project asks first; with no more input, it ends anyway).
            if (!Application.HasQuit)
            {
                Application.Quit();
                Engine.RunUntilIdle();
            }
            return 0;
        }
    }
}
