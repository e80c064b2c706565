using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GameStart;
using UnityEngine;
using Xunit;

// The server stand-in run as its own process on free ports, and the client's way from the login scene to home, for the online jobs' tests.
public sealed class ServerStandIn : IDisposable
{
    readonly Process process;
    public readonly int LoginPort = FreePort();

    public ServerStandIn(string options = "")
    {
        var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "GameServer.dll")}\" --login-port {LoginPort} --game-port {FreePort()} {options}")
            { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        var listening = new ManualResetEventSlim();
        process = new Process { StartInfo = info };
        process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("listening")) listening.Set(); };
        process.Start();
        process.BeginOutputReadLine();
        Assert.True(listening.Wait(TimeSpan.FromSeconds(60)), "the server stand-in did not start");
    }

    public void Dispose()
    {
        process.Kill(true);
        process.Dispose();
    }

    // The client reads the game port as a signed 16-bit value, so the ports are taken below 32768.
    static int FreePort()
    {
        for (var random = new System.Random(); ; )
        {
            var probe = new TcpListener(IPAddress.Loopback, random.Next(20000, 32768));
            try { probe.Start(); return ((IPEndPoint)probe.LocalEndpoint).Port; }
            catch (SocketException) { }
            finally { probe.Stop(); }
        }
    }

    /// <summary>Runs frames until the condition holds, for at most a minute on the clock: the replies come on the network's threads.</summary>
    public static void Until(Commands commands, Func<bool> done)
    {
        for (var clock = Stopwatch.StartNew(); !done(); Thread.Sleep(10))
        {
            Assert.True(clock.Elapsed < TimeSpan.FromMinutes(1), "timed out");
            commands.Execute("wait 0.1", TextWriter.Null);
        }
    }

    /// <summary>Starts at login pointed at this server and waits for the login server's connection.</summary>
    public Commands OpenLogin(string data)
    {
        Scenes.Start("login", data);
        NetworkDispatcher.Instance.DebugServerPort = LoginPort.ToString();
        var commands = new Commands(false);
        Until(commands, () => CommonNetwork.Instance.CurConnectState == CommonNetwork.ConnectState.ConnectToLogin);
        return commands;
    }

    /// <summary>Types the name and password and clicks the button given (BtnNew OnClickRegister or BtnStart OnClickLogin).</summary>
    public static void Type(Commands commands, string name, string password, string click)
    {
        foreach (string line in new[] { "click BtnSDK OnClickSDK", "input UIInputUsername " + name, "input UIInputPassword " + password, click })
            commands.Execute(line, TextWriter.Null);
    }

    /// <summary>Home has set up its world with the player's tribe.</summary>
    public static bool AtHome() { return Application.loadedLevelName == "home" && WorldManager.Instance != null && WorldManager.Instance.MyTribeInstID != 0; }

    /// <summary>From a fresh login scene to home, as the account given.</summary>
    public Commands ReachHome(string data, string name, string password, string click)
    {
        Commands commands = OpenLogin(data);
        Type(commands, name, password, click);
        Until(commands, AtHome);
        return commands;
    }
}
