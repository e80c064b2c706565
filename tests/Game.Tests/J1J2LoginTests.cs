using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CroodsLibs;
using GameStart;
using UnityEngine;
using Xunit;

// Jobs J1 (log in) and J2 (register) from the login scene, against the server stand-in run as its own process.
[Collection("Player")]
public class J1J2LoginTests : IDisposable
{
    readonly string data = Path.Combine(Path.GetTempPath(), "J1J2LoginTests-" + Guid.NewGuid().ToString("N"));
    Process server;
    int loginPort;
    Commands commands;

    public J1J2LoginTests() { Scenes.Reset(); }

    public void Dispose()
    {
        Scenes.Reset();
        server?.Kill(true);
        server?.Dispose();
        if (Directory.Exists(data)) Directory.Delete(data, true);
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

    void StartServer(string options = "")
    {
        loginPort = FreePort();
        var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "GameServer.dll")}\" --login-port {loginPort} --game-port {FreePort()} {options}")
            { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        var listening = new ManualResetEventSlim();
        server = new Process { StartInfo = info };
        server.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("listening")) listening.Set(); };
        server.Start();
        server.BeginOutputReadLine();
        Assert.True(listening.Wait(TimeSpan.FromSeconds(60)), "the server stand-in did not start");
    }

    // Runs frames until the condition holds, at most the given game time; the replies come on the network's threads.
    void Until(Func<bool> done, float seconds = 30)
    {
        for (float t = 0; !done(); t += 0.1f)
        {
            Assert.True(t < seconds, "timed out");
            commands.Execute("wait 0.1", TextWriter.Null);
            Thread.Sleep(10);
        }
    }

    string Shown()
    {
        var screen = new StringWriter();
        commands.Execute("show", screen);
        return screen.ToString();
    }

    // Starts at login pointed at the stand-in and waits for the login server's connection.
    void OpenLogin()
    {
        Scenes.Start("login", data);
        NetworkDispatcher.Instance.DebugServerPort = loginPort.ToString();
        commands = new Commands(false);
        Until(() => CommonNetwork.Instance.CurConnectState == CommonNetwork.ConnectState.ConnectToLogin);
    }

    void Type(string name, string password, string click)
    {
        foreach (string line in new[] { "click BtnSDK OnClickSDK", "input UIInputUsername " + name, "input UIInputPassword " + password, click })
            commands.Execute(line, TextWriter.Null);
    }

    // Home has set up its world with the player's tribe.
    static bool AtHome() { return Application.loadedLevelName == "home" && WorldManager.Instance != null && WorldManager.Instance.MyTribeInstID != 0; }

    void RegisterAndReachHome(string name, string password)
    {
        OpenLogin();
        Type(name, password, "click BtnNew OnClickRegister");
        Until(AtHome);
    }

    [Fact]
    public void RegisterThenLogInReachesHomeWithTheTribeFromTheReply()
    {
        StartServer();
        RegisterAndReachHome("alice", "secret");
        TribeInst tribe = AccountInfo.MyTribe;
        Assert.Equal("alice" + Localization.Get("HomeOf"), tribe.Name);
        Assert.False(tribe.IsLocal);
        Assert.Equal(tribe.ID, WorldManager.Instance.MyTribeInstID);
        // the tasks, missions and orders the record listed came after it, and completed it
        Assert.True(tribe.IsIntegrity);
        Assert.Equal(tribe.TaskInstIDList.Count, tribe.TaskInstList.Count);
        Assert.Equal(tribe.MissionInstIDList.Count, tribe.MissionInstList.Count);
        Assert.Contains("UILabelTribeName: " + tribe.Name, Shown());

        Scenes.Reset();
        OpenLogin();
        Type("alice", "secret", "click BtnStart OnClickLogin");
        Until(AtHome);
        Assert.Equal(tribe.ID, AccountInfo.TribeInstID);
        Assert.Equal(tribe.Name, AccountInfo.MyTribe.Name);
        Assert.Contains("UILabelTribeName: " + tribe.Name, Shown());
    }

    [Fact]
    public void WrongPasswordShowsTheServersErrorTextAndAnEmptyFieldIsRefusedAtLogin()
    {
        StartServer();
        RegisterAndReachHome("bob", "secret");
        Scenes.Reset();
        OpenLogin();
        Type("bob", "wrong", "click BtnStart OnClickLogin");
        // 0x65000002: the login server's "wrong password" code, shown with the client's text for it
        Until(() => Shown().Contains("LableWarningText: " + NetworkDefine.ErrorStrings[0x65000002]));
        commands.Execute("wait 3", TextWriter.Null);
        Assert.Equal("login", Application.loadedLevelName);
        Assert.Equal(CommonNetwork.ConnectState.ConnectToLogin, CommonNetwork.Instance.CurConnectState);

        commands.Execute("input UIInputPassword", TextWriter.Null);
        commands.Execute("click BtnStart OnClickLogin", TextWriter.Null);
        commands.Execute("input UIInputUsername", TextWriter.Null);
        commands.Execute("input UIInputPassword secret", TextWriter.Null);
        commands.Execute("click BtnNew OnClickRegister", TextWriter.Null);
        Assert.Equal(2, Shown().Split("LableWarningText: PleaseInputUserAndPsw").Length - 1);
    }

    [Fact]
    public void VersionBelowTheServersMinimumShowsTheUpdateDialog()
    {
        StartServer("--min-version " + (int.Parse(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "version.txt")).Trim()) + 1));
        OpenLogin();
        Until(() => Shown().Contains("LableTitle: VersionTooLow"));
        Assert.Contains("LableTips: PleaseGoToUpdate", Shown());
    }
}
