/*
 * Drives the login scene against a server process that ServerStandIn starts. StartServer must run
 * first, because OpenLogin and RegisterAndReachHome go through that server and replace the command
 * runner. One test registers, resets the scenes and logs in again to the same tribe. Another
 * checks the wrong-password text and the refusal of empty fields. A third sets the server's
 * minimum version just above the client's.
 */
using System;
using System.IO;
using CroodsLibs;
using GameStart;
using UnityEngine;
using Xunit;

// Log in and register from the login scene, against the server stand-in run as its own process.
[Collection("Player")]
public class LoginTests : PlayerTest
{

    /// <summary>
    /// Options go to the server process, for example "--min-version 13".
    /// </summary>
    void StartServer(string options = "") { server = new ServerStandIn(options); }

    void OpenLogin() { commands = server.OpenLogin(data); }

    void Type(string name, string password, string click) { ServerStandIn.Type(commands, name, password, click); }

    void RegisterAndReachHome(string name, string password) { commands = server.ReachHome(data, name, password, "click BtnNew OnClickRegister"); }

    static bool AtHome() { return ServerStandIn.AtHome(); }

    [Fact]
    public void RegisterThenLogInReachesHomeWithTheTribeFromTheReply()
    {
        StartServer();
        RegisterAndReachHome("alice", "secret");
        TribeInst tribe = AccountInfo.MyTribe;
        // The tribe name is the user name followed by the localized "HomeOf" text.
        Assert.Equal("alice" + Localization.Get("HomeOf"), tribe.Name);
        Assert.False(tribe.IsLocal);
        Assert.Equal(tribe.ID, WorldManager.Instance.MyTribeInstID);
        // the tasks and missions the record listed came after it, and completed it
        Assert.True(tribe.IsIntegrity);
        Assert.Equal(tribe.TaskInstIDList.Count, tribe.TaskInstList.Count);
        Assert.Equal(tribe.MissionInstIDList.Count, tribe.MissionInstList.Count);
        Assert.Contains("UILabelTribeName: " + tribe.Name, Run("show"));

        // The scenes are reset while the server keeps running, so the account registered above is
        // still there for the login.
        Scenes.Reset();
        OpenLogin();
        Type("alice", "secret", "click BtnStart OnClickLogin");
        Until(AtHome);
        Assert.Equal(tribe.ID, AccountInfo.TribeInstID);
        Assert.Equal(tribe.Name, AccountInfo.MyTribe.Name);
        Assert.Contains("UILabelTribeName: " + tribe.Name, Run("show"));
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
        Until(() => Run("show").Contains("LableWarningText: " + NetworkDefine.ErrorStrings[0x65000002]));
        // After the wait, the client is still in the login scene and still connected to the login
        // server.
        commands.Execute("wait 3", TextWriter.Null);
        Assert.Equal("login", Application.loadedLevelName);
        Assert.Equal(CommonNetwork.ConnectState.ConnectToLogin, CommonNetwork.Instance.CurConnectState);

        // Giving "input" no text empties the field. Login is tried with an empty password, then
        // register with an empty username.
        commands.Execute("input UIInputPassword", TextWriter.Null);
        commands.Execute("click BtnStart OnClickLogin", TextWriter.Null);
        commands.Execute("input UIInputUsername", TextWriter.Null);
        commands.Execute("input UIInputPassword secret", TextWriter.Null);
        commands.Execute("click BtnNew OnClickRegister", TextWriter.Null);
        // Each of the two refused attempts adds one warning, and the split yields one more piece
        // than there are matches.
        Assert.Equal(2, Run("show").Split("LableWarningText: PleaseInputUserAndPsw").Length - 1);
    }

    [Fact]
    public void VersionBelowTheServersMinimumShowsTheUpdateDialog()
    {
        // The client's version is read from version.txt. For example, 12 makes the server's
        // minimum 13.
        StartServer("--min-version " + (int.Parse(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "version.txt")).Trim()) + 1));
        OpenLogin();
        Until(() => Run("show").Contains("LableTitle: VersionTooLow"));
        Assert.Contains("LableTips: PleaseGoToUpdate", Run("show"));
    }
}
