// Stands in for the Unity player: starts the build at its first scene (or the one named) and runs its frames until quit.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace GameStart
{
    public static class Program
    {
        /// <summary>Player [scene] [--data folder] [--server port]: scene login (default), home, battle or loading; the login server's port; commands from standard input.</summary>
        public static void Main(string[] args)
        {
            string scene = "login", data = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData"), port = null;
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--data" && i + 1 < args.Length) data = Path.GetFullPath(args[++i]);
                else if (args[i] == "--server" && i + 1 < args.Length) port = args[++i];
                else scene = args[i];
            Console.WriteLine("Persistent data folder: " + data);
            Scenes.Start(scene, data);
            // The server address is a setting of NetworkDispatcher (127.0.0.1 and the stand-in's login port by default).
            if (port != null) NetworkDispatcher.Instance.DebugServerPort = port;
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
