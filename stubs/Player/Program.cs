// Stands in for the Unity player: starts the build at its first scene (or the one named) and runs its frames until quit.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace GameStart
{
    public static class Program
    {
        /// <summary>Player [scene] [--data folder]: scene login (default), home, battle or loading; commands from standard input.</summary>
        public static void Main(string[] args)
        {
            string scene = "login", data = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData");
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--data" && i + 1 < args.Length) data = Path.GetFullPath(args[++i]);
                else scene = args[i];
            Console.WriteLine("Persistent data folder: " + data);
            Scenes.Start(scene, data);
            // Lines are read aside so the frames go on while nothing is typed; the end of the input quits.
            var lines = new BlockingCollection<string>();
            new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.Add("quit"); }) { IsBackground = true }.Start();
            var commands = new Commands(true);
            while (!commands.Quit)
            {
                if (lines.TryTake(out string line)) commands.Execute(line, Console.Out);
                else commands.Frame();
            }
            commands.Stop();
        }
    }
}
