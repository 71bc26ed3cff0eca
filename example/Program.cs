// Parade の始まり: Unity の役をして、シーン 0 を読み、フレームを進め、打ち込まれた命令をタッチ、キー、ボタンに変える。
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Parade.Example
{
    /// <summary>
    /// Runs the game from the console. Main reads the --data folder and the --debug flag and starts
    /// the engine. It then passes each input line to Host.Run and prints the answer until "quit",
    /// end of input or Engine.QuitRequested, and finally sends the application-quit event.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = "./parade-data";
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else if (args[i] == "--debug") Debug.isDebugBuild = true;
            Start(Path.GetFullPath(data), Console.WriteLine);
            Console.WriteLine("Parade is running (data: " + data + "). Commands: wait S, tap, swipe up|down|left|right, click NAME, back, pause, resume, show, log on|off, quit");
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                // Only missing arguments and unreadable numbers are caught and reported; any other
                // exception ends the program.
                try { Console.Write(Host.Run(line)); }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) { Console.WriteLine("cannot read: " + line); }
            }
            Engine.SendApplicationQuit();
            return 0;
        }

        /// テストと同じ起動: データフォルダ、シーン、シーン 0
        public static void Start(string dataPath, Action<string> print)
        {
            // The engine is reset before the printers are connected, and Register comes before
            // LoadScene so scene 0 has a builder.
            Engine.Reset(dataPath);
            Host.Print = print;
            Engine.Printer = Host.Show;
            Scenes.Register();
            Engine.LoadScene(0);
        }
    }
}
