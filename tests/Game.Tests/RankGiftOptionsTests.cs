/*
 * Drives the game's scenes through typed commands (click, input, wait, show) and checks two
 * things: the labels in the text that show returns, and the TribeInst and manager state behind
 * them. Offline tests start home straight from the local data with Home. Online tests start a
 * ServerStandIn process, register accounts and log back in through Online before checking
 * anything. Shown and Typed look only at active scene objects, so a closed panel reads as null.
 * Most steps depend on their order of clicks and waits, because panels open and replies arrive
 * only after frames have run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CroodsLibs;
using GameStart;
using UnityEngine;
using Xunit;
using static CroodsLibs.LocalData;

// The rank board, the friendship board, the gift card and renaming, the tutorial helper, god dialogs and reminders,
// and the options, through the Player's scenes and typed commands; the online parts against the server stand-in.
[Collection("Player")]
public class RankGiftOptionsTests : PlayerTest
{
    /// <summary>
    /// MoneyMine is the proto ID the tutorial pointer's first target must carry, and RiverClan is
    /// the proto ID looked up among the tribe's child tribes after task 1 is finished.
    /// </summary>
    const int MoneyMine = 131, RiverClan = 2;

    /// <summary>
    /// Read through LocalDataManager.Instance on every access, so it always returns the data bank
    /// of the scene currently loaded.
    /// </summary>
    static LocalData Bank { get { return LocalDataManager.Instance.DataBank; } }


    /// <summary>
    /// Starts the home scene offline from the test's data folder and runs three seconds of frames,
    /// so the world and top bar are set up before the tribe is read from AccountInfo.
    /// </summary>
    TribeInst Home()
    {
        Scenes.Start("home", data);
        Run("wait 3");
        return AccountInfo.MyTribe;
    }

    // Registers the accounts in turn, then logs the last one in again (its tribe now has a rank from the day before).
    TribeInst Online(params string[] names)
    {
        // Kept in the field so the rest of the test uses this same server process and its ports.
        server = new ServerStandIn();
        foreach (string name in names)
        {
            // Each registration needs a fresh login scene, so the scenes are reset before every
            // account; commands is overwritten each time, and only the last login's Commands stays
            // in use.
            Scenes.Reset();
            commands = server.ReachHome(data, name, "secret", "click BtnNew OnClickRegister");
        }
        Scenes.Reset();
        // Only the last name logs in again; with Online("alice", "bob") that is bob, whose tribe
        // the board ranks second under alice.
        commands = server.ReachHome(data, names.Last(), "secret", "click BtnStart OnClickLogin");
        return AccountInfo.MyTribe;
    }

    static T Shown<T>() where T : Component
    {
        // Returns the first component of type T found on any active scene object, or null when
        // none is active.
        return UnityEngine.Player.SceneObjects().Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    [Fact]
    public void RankBoardListsTheServersTribesClaimsYesterdaysRewardAndVisitsARankedTribe()
    {
        // Bob's diamonds are taken before the claim so the gain can be measured.
        TribeInst bob = Online("alice", "bob");
        int diamonds = bob.Diamond;
        Run("click UITribeInfo OnClickRank", "wait 1");
        // The board is filled from the server's reply, which comes on the network's threads, so
        // frames run until alice's row appears before the text is read.
        Until(() => Run("show").Contains("UILabelName: aliceHomeOf"));
        string shown = Run("show");
        Assert.Contains("UILabelRank: 1", shown);
        Assert.Contains("UILabelName: bobHomeOf", shown);
        Assert.Contains("UILabelRank: 2", shown);
        Assert.Contains("UILabelYestedayRank: 2", shown);
        Run("click RewardItem(Clone)/BtnGet OnClick", "wait 1");
        // The diamond gain must equal the Count of the first reward entry for rank 2, bob's rank
        // from the day before.
        Assert.Equal(diamonds + Bank.GetRewardsByRank(2)[0].Count, bob.Diamond);
        Assert.Contains("UILabelRewardTips: RankRewardGeted", Run("show"));
        Assert.NotNull(Shown<UIGetReward>());

        // Visiting alice's listed tribe replaces the tribe WorldManager shows, so the wait ends
        // once its current tribe is no longer bob's and is named aliceHomeOf.
        Run("click TribeBarItem(Clone) OnClickVisit");
        Until(() => WorldManager.Instance.MyTribeInstID != bob.ID && WorldManager.Instance.MyTribeInst.Name == "aliceHomeOf");
        Assert.Contains("UILabelTribeName: aliceHomeOf", Run("wait 1", "show"));
    }

    [Fact]
    public void RankRewardNeedsARankAndIsClaimedOncePerDay()
    {
        TribeInst tribe = Home();
        // A fresh offline tribe has no rank yet, so the board shows NoRankReward, and
        // GetRankReward(0) gives nothing.
        Assert.Contains("UILabelRewardTips: NoRankReward", Run("click UITribeInfo OnClickRank", "wait 1", "show"));
        Assert.Empty(tribe.GetRankReward(0));

        // Setting LastRank gives the tribe a rank from the day before; the board is closed and
        // reopened below so that it reads the new value.
        tribe.LastRank = 1;
        // The expected balance is taken before the claim: current diamonds plus the Count of rank
        // 1's first reward entry.
        int diamonds = tribe.Diamond + Bank.GetRewardsByRank(1)[0].Count;
        Run("click BtnClose OnClickBtnClose", "wait 0.1", "click UITribeInfo OnClickRank", "wait 1");
        // The board shows one active RewardItem(Clone) for each entry in rank 1's reward list.
        Assert.Equal(Bank.GetRewardsByRank(1).Count, UnityEngine.Player.SceneObjects().Count(o => o.activeInHierarchy && o.name == "RewardItem(Clone)"));
        Run("click RewardItem(Clone)/BtnGet OnClick", "wait 1");
        Assert.Equal(diamonds, tribe.Diamond);
        // After one claim CanGetRankReward is false, and a second GetRankReward(1) returns nothing
        // and leaves the balance as it was.
        Assert.False(tribe.CanGetRankReward());
        Assert.Empty(tribe.GetRankReward(1));
        Assert.Equal(diamonds, tribe.Diamond);
    }

    // The vassal a won first task gives (the battle result's TaskInfo.FinishTask), with the friendship of one finished order.
    TribeInst Vassal(TribeInst tribe)
    {
        // Calling FinishTask for task 1 directly makes the River Clan a child tribe without
        // fighting the battle.
        TaskInfo.Instance.FinishTask(tribe.ID, 1, 3, 0);
        TribeInst child = tribe.FindChildTribeInstByProtoID(RiverClan);
        // Adds one star's worth of friendship, which the board then shows as 10/50 at grade 1.
        child.AddFriendship(CommonManager.Instance.FriendshipPerStar);
        return child;
    }

    [Fact]
    public void FriendshipBoardShowsTheVassalsGradesAndClaimsTheReachedGradesReward()
    {
        TribeInst child = Vassal(Home());
        int diamonds = child.Diamond;
        string shown = Run("click UITribeInfo OnClickPopGrade", "wait 1", "show");
        Assert.Contains("UILabelTribeTitle: River ClanFriendship", shown);
        Assert.Contains("UILabelFriendship: 10/50", shown);
        Assert.Contains("UILabelName: PopGrade2", shown);
        Assert.Contains("UILabelName: PopGrade1", shown);
        // Grade 1 is reached and grade 2 is not, so exactly one claim button is active.
        Assert.Equal(1, UnityEngine.Player.SceneObjects().Count(o => o.activeInHierarchy && o.name == "BtnGetReward"));
        Run("click BtnGetReward OnClickGetReward", "wait 0.5");
        // PopGradeRewardLogs lists the grades already claimed; after the claim it holds only 1,
        // and the button is no longer found.
        Assert.Equal(new[] { 1 }, child.PopGradeRewardLogs);
        Assert.Equal(diamonds + Bank.TribePopGrowthList.First(g => g.Grade == 1).Rewards.First().Count, child.Diamond);
        Assert.Null(GameObject.Find("BtnGetReward"));
    }

    [Fact]
    public void FriendshipRaisesThePopGradeWithAWarningAndEachReachedGradePaysOnce()
    {
        TribeInst child = Vassal(Home());
        Assert.Equal(1, child.PopGrade);
        // Going from grade 1, adding 40 friendship lifts the vassal to grade 2, and the
        // PopGradeUpgrade warning appears after one frame.
        child.AddFriendship(40);
        Assert.Equal(2, child.PopGrade);
        Assert.Contains("LableWarningText: PopGradeUpgrade", Run("wait 0.1", "show"));
        // Grade 3 is not reached and cannot be claimed. Grade 2 pays on the first call and gives
        // nothing on the second. Grade 1, not claimed in this test, can still be claimed.
        Assert.False(child.CanGetPopGradeReward(3));
        Assert.NotEmpty(child.GetPopGradeRewards(2));
        Assert.Empty(child.GetPopGradeRewards(2));
        Assert.True(child.CanGetPopGradeReward(1));
    }

    string GiftCard(string code)
    {
        // Opens the gift card dialog, types the code into InputBox and confirms it; the caller
        // gets back Run's output.
        return Run("click UITribeInfo OnClickGiftCard", "wait 0.5", "input InputBox " + code, "click InputDlg(Clone) OnClickYes", "wait 0.5");
    }

    [Fact]
    public void GiftCardCodeTheServerKnowsGivesItsRewardsOnceElseCDKeyExpired()
    {
        server = new ServerStandIn();
        // Registering alone reaches home with a tribe the server knows; no second login is needed
        // here.
        commands = server.ReachHome(data, "carol", "secret", "click BtnNew OnClickRegister");
        TribeInst tribe = AccountInfo.MyTribe;
        int diamonds = tribe.Diamond;
        // Takes the first card in the local GiftcardDB; its Name is the code that gets typed.
        GiftcardData card = Bank.GiftcardDB.Values.First();
        GiftCard(card.Name);
        // The reward comes with the server's reply, so frames run until the diamonds have risen by
        // the Count of the card's first storage entry.
        Until(() => tribe.Diamond == diamonds + card.StorageInstList.First().Count);
        Assert.NotNull(Shown<UIGetReward>());
        Run("click UIGetReward(Clone) OnClickClose", "wait 0.5");
        // Both a reused code and an unknown one end in CDKeyExpired; three seconds pass between
        // the two codes.
        foreach (string code in new[] { card.Name, "NOTACODE" })
        {
            GiftCard(code);
            Until(() => Run("show").Contains("LableWarningText: CDKeyExpired"));
            Run("wait 3");
        }
        // After both failed tries the balance still holds only the first claim.
        Assert.Equal(diamonds + card.StorageInstList.First().Count, tribe.Diamond);
    }

    [Fact]
    public void GiftCardNeedsEightCharactersAndOfflineTheCodeIsDropped()
    {
        TribeInst tribe = Home();
        int diamonds = tribe.Diamond;
        // A three-letter code is refused with NeedInputMore, and the dialog stays open so the same
        // InputBox can be typed into again.
        string shown = GiftCard("ABC") + Run("show");
        Assert.Contains("LableWarningText: NeedInputMore", shown);
        Assert.NotNull(Shown<InputDlg>());
        // Offline, a code of the right length closes the dialog, but the diamonds do not change.
        Run("input InputBox " + Bank.GiftcardDB.Values.First().Name, "click InputDlg(Clone) OnClickYes", "wait 1");
        Assert.Null(Shown<InputDlg>());
        Assert.Equal(diamonds, tribe.Diamond);
    }

    [Fact]
    public void RenameTheTribeUpdatesTheTopBar()
    {
        TribeInst tribe = Home();
        string shown = Run("click UITribeInfo ChangeTribeName", "wait 0.5", "show");
        Assert.Contains("Tips: InputYourTribeName", shown);
        // The input box text begins with the first ten characters of the current name;
        // Substring(0, 10) needs a name at least ten characters long.
        Assert.Contains("InputBox: " + tribe.Name.Substring(0, 10), shown);
        shown = Run("input InputBox Rockhold", "click InputDlg(Clone) OnClickYes", "wait 0.5", "show");
        Assert.Equal("Rockhold", tribe.Name);
        Assert.Contains("UILabelTribeName: Rockhold", shown);
    }

    [Fact]
    public void RenameNeedsThreeCharactersAndANewName()
    {
        TribeInst tribe = Home();
        string name = tribe.Name;
        // Two letters typed into the dialog give NeedInputMore and leave the name unchanged.
        Assert.Contains("LableWarningText: NeedInputMore", Run("click UITribeInfo ChangeTribeName", "wait 0.5", "input InputBox ab", "click InputDlg(Clone) OnClickYes", "wait 0.1", "show"));
        Assert.Equal(name, tribe.Name);
        // ChangeName returns false for the current name, but it accepts "ab": the length check is
        // made only by the dialog.
        Assert.False(tribe.ChangeName(name));
        Assert.True(tribe.ChangeName("ab"));
    }

    // The object as typed: name#n among the active objects of its name.
    static string Typed(Component c)
    {
        // Only active objects are counted, in scene order; an object that is not active gives
        // IndexOf -1 and therefore #0.
        var same = UnityEngine.Player.SceneObjects().Where(o => o.activeInHierarchy && o.name == c.gameObject.name).ToList();
        // The index is 1-based: the second active object named SkillItem(Clone) gives
        // "SkillItem(Clone)#2".
        return c.gameObject.name + "#" + (same.IndexOf(c.gameObject) + 1);
    }

    [Fact]
    public void TutorialPointsAtTheMintThenAWorkerTalksAfterItsCoinsAreGathered()
    {
        Home();
        // HelperManager is searched for among all scene objects, active or not.
        HelperManager helper = UnityEngine.Player.SceneObjects().Select(o => o.GetComponent<HelperManager>()).First(h => h != null);
        UIHelpIndicator pointer = Shown<UIHelpIndicator>();
        Assert.Equal(1, helper.CurHelperData.ID);
        // The tutorial's first step points at the building whose proto ID is MoneyMine.
        Assert.Equal(MoneyMine, pointer.MyTarget.ProtoID);
        Run("click " + Typed(pointer.MyTarget) + " OnClick", "wait 0.5");
        // Clicking the target moves step 1 to PreFinish, makes step 2 current and removes the
        // pointer.
        Assert.Equal(HelperStage.PreFinish, Bank.HelperDB[1].MyStage);
        Assert.Equal(2, helper.CurHelperData.ID);
        Assert.Null(Shown<UIHelpIndicator>());

        // an hour of coins, then the gather starts step 2: the worker of its dialog stands still and talks
        ((Building)pointer.MyTarget).MyInst.StartWorkTimeOA -= 1.0 / 24;
        // The time fields count in days, so 1.0 / 24 is one hour and x / 86400.0 is x seconds; 3.5
        // seconds of frames let the coin item appear.
        Run("wait 3.5");
        BuildingProductItem coins = Shown<BuildingProductItem>();
        string shown = Run("click " + Typed(coins) + " OnClick", "wait 0.5", "show");
        // Step 2's dialog lines; the first line's RoleID finds the worker whose state is checked.
        List<DialogData> lines = Bank.DialogDB[Bank.HelperDB[2].DialogID];
        Assert.Contains("UILabelTalk: " + lines[0].Words, shown);
        Avatar worker = WorldManager.Instance.FindAvatarByProtoID(lines[0].RoleID);
        // While the dialog runs, the worker is in OutofControlState. Each tap on WorldLayer1 moves
        // one line on, and the second tap ends the dialog: step 2 reaches PreFinish, no helper
        // data stays current, and the worker leaves that state.
        Assert.IsType<OutofControlState>(worker.CurLiveStateMachine.CurState);
        Assert.Contains("UILabelTalk: " + lines[1].Words, Run("click WorldLayer1 OnClick", "wait 0.2", "show"));
        Assert.DoesNotContain("UILabelTalk", Run("click WorldLayer1 OnClick", "wait 0.2", "show"));
        Assert.Equal(HelperStage.PreFinish, Bank.HelperDB[2].MyStage);
        Assert.Null(helper.CurHelperData);
        Assert.IsNotType<OutofControlState>(worker.CurLiveStateMachine.CurState);
    }

    [Fact]
    public void MissionGodDialogSpeaksItsLinesBehindTheDialogMaskAndATapClosesIt()
    {
        Home();
        Run("click UITribeInfo OnClickMission", "wait 1");
        // The expected line is the first line of the DialogID belonging to the first mission item
        // shown.
        DialogData line = Bank.DialogDB[Shown<UIMissionItem>().MyMission.MyData.DialogID][0];
        Run("click MissinItem(Clone) OnClickGo", "wait 2");
        UIGodDialog dialog = Shown<UIGodDialog>();
        string shown = Run("show");
        Assert.Contains("UILabelWords: " + line.Words, shown);
        Assert.Equal(line.RoleID, dialog.GetComponentInChildren<UIAvatarItem>().MyAvatar.ProtoID);
        // While the god dialog shows, a mask dialog object is set and the top bar's tribe name is
        // hidden; tapping the dialog clears both.
        Assert.NotNull(Common.Instance.CurMaskDialogObj);
        Assert.DoesNotContain("UILabelTribeName", shown);
        shown = Run("click UIGodDialog(Clone) OnClick", "wait 0.5", "show");
        Assert.Null(Shown<UIGodDialog>());
        Assert.Null(Common.Instance.CurMaskDialogObj);
        Assert.Contains("UILabelTribeName", shown);
    }

    [Fact]
    public void FinishedUpgradeListsAReminderWhoseTapPointsAtTheBuilding()
    {
        Home();
        Building home = WorldManager.Instance.MyHome;
        // Opens the home building's menu and starts its upgrade; each panel needs half a second of
        // frames before its button can be clicked.
        Run("click " + Typed(home) + " OnClick", "wait 0.5", "click UIBuildingPopMenu(Clone) OnClickUpgrade", "wait 0.5", "click UIBuildingInfoUpgrade(Clone) OnClickDoUpgrade", "wait 0.5");
        // Moving the upgrade's start ten seconds back lets it finish during the following
        // two-second wait.
        home.MyInst.StartUpgradeTimeOA -= 10 / 86400.0;
        string shown = Run("wait 2", "show");
        Assert.Contains("UILabelTitle: " + RemindManager.RemindEvent.BuildingUpgrade, shown);
        RemindItem item = Shown<RemindItem>();
        Assert.Same(home, item.RemindTarget);
        Assert.Equal(RemindManager.RemindEvent.BuildingUpgrade, item.MyEvent);
        Run("click RemindItem(Clone) OnClick", "wait 0.1");
        Assert.Null(Shown<RemindItem>());
        // After the tap the reminder closes, and some active pointer targets the home building.
        Assert.Contains(UnityEngine.Player.SceneObjects().Where(o => o.activeInHierarchy).Select(o => o.GetComponent<UIHelpIndicator>()), i => i != null && i.MyTarget == home);
    }

    [Fact]
    public void OptionsToggleSoundAndMusicThenReturnToLogin()
    {
        // The server process is only needed for its login port, which the return to login connects
        // to; the home scene itself starts offline.
        server = new ServerStandIn();
        Home();
        NetworkDispatcher.Instance.DebugServerPort = server.LoginPort.ToString();
        AudioSource bgm = BGMusic.Instance.GetComponent<AudioSource>();
        string shown = Run("click UITribeInfo OnClickOption", "wait 0.5", "show");
        Assert.Contains("UILabelSound: DisableSound", shown);
        Assert.Contains("UIMaskDark(Clone) [UIBaseMask]", shown);
        Assert.True(bgm.isPlaying);
        // Turning sound off makes the button offer EnableSound. Turning music off stops the
        // background music and sets the volume to 0, and both choices are stored in PlayerPrefs as
        // 0 (GetInt's default 1 would show a missing key).
        Assert.Contains("UILabelSound: EnableSound", Run("click UIOption(Clone) OnClickSound", "click UIOption(Clone) OnClickMusic", "wait 0.1", "show"));
        Assert.False(bgm.isPlaying);
        Assert.Equal(0f, NGUITools.soundVolume);
        Assert.Equal(0, PlayerPrefs.GetInt("EnableSound", 1));
        Assert.Equal(0, PlayerPrefs.GetInt("EnableMusic", 1));
        Assert.Contains("LableWarningText: NotOpened", Run("click UIOption(Clone) OnClickPoint", "wait 0.1", "show"));
        // Turning sound back on starts the background music again, even though music was switched
        // off on its own.
        Run("click UIOption(Clone) OnClickSound");
        Assert.True(bgm.isPlaying);

        Run("click UIOption(Clone) OnClickReturnLogin");
        // The return is complete once the login scene has loaded and reached the ConnectToLogin
        // state.
        Until(() => Application.loadedLevelName == "login" && CommonNetwork.Instance.CurConnectState == CommonNetwork.ConnectState.ConnectToLogin);
    }

    [Fact]
    public void OptionsCloseByTheirMaskEscapeTogglesThemAtHomeAndExitQuits()
    {
        Home();
        // Tapping the dark mask closes the options panel and brings the top bar back.
        Run("click UITribeInfo OnClickOption", "wait 0.5", "click UIMaskDark(Clone) OnClick", "wait 0.1");
        Assert.Null(Shown<UIBattlePause>());
        Assert.Contains("UILabelTribeName: ", Run("show"));
        // At home, Escape opens the pause panel, and a second Escape closes it and clears
        // CurMaskObj.
        UnityEngine.Player.PressKey(KeyCode.Escape);
        Run("wait 0.1");
        Assert.NotNull(Shown<UIBattlePause>());
        UnityEngine.Player.PressKey(KeyCode.Escape);
        Run("wait 0.1");
        Assert.Null(Shown<UIBattlePause>());
        Assert.Null(Common.Instance.CurMaskObj);
        Run("click UITribeInfo OnClickOption", "wait 0.5", "click UIOption(Clone) OnClickExit");
        // Exit is seen through the Quit flag of the current Commands.
        Assert.True(commands.Quit);
    }
}
