using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CroodsLibs;
using GameStart;
using UnityEngine;
using Xunit;
using static CroodsLibs.LocalData;

// Fighting a battle: from the map's task (offline and against the server stand-in), a raid on another player's village
// from the sea and that player's replay and revenge (two accounts on one stand-in), through the Player's scenes and typed
// commands; the fight is the game's own, frame by frame.
[Collection("Player")]
public class BattleTests : PlayerTest
{

    public BattleTests()
    {
        UnityEngine.Random.seed = 15;
        Scenes.Start("home", data);
        Run("wait 3");
    }

    static TribeInst Tribe { get { return AccountInfo.MyTribe; } }
    static BattleManager Battle { get { return BattleManager.Instance; } }

    new string Run(params string[] lines)
    {
        var screen = new StringWriter();
        foreach (string line in lines)
            if (server != null && line.StartsWith("wait "))
                // on the clock, a tenth at a time, so the server's replies come in between
                for (float t = float.Parse(line.Substring(5), CultureInfo.InvariantCulture); t > 0; t -= 0.1f) { commands.Execute("wait 0.1", screen); Thread.Sleep(10); }
            else commands.Execute(line, screen);
        return screen.ToString();
    }

    static Avatar[] Fighters(int team) { return WorldManager.Instance.TotalAvatarList.ToArray().Where(a => a.Team == team && a != Battle.MyHero).ToArray(); }

    // Task 1 from the map: its icon, the opening dialog, the battle button.
    void StartTaskOne()
    {
        Run("click BtnMap OnClickMap", "wait 3", "click PrefabTask1(Clone)/ChildTribeIcon(Clone)/UIBoxTitle(Clone)/BtnIcon OnClickTask", "wait 1");
        ClickDialogs();
        Run("click TaskInfo(Clone) OnClickBattleTribe", "wait 2");
        Assert.Equal("battle", Application.loadedLevelName);
    }

    void ClickDialogs()
    {
        for (int i = 0; i < 5 && GameObject.Find("UIGodDialog(Clone)") != null; i++) Run("click UIGodDialog(Clone) OnClick", "wait 1");
    }

    // Played as a player would: a warrior whenever the food allows, the hero's first skill whenever it is ready.
    void Fight()
    {
        for (int t = 0; Battle.CurBattleStage != BattleManager.BattleStage.Over; t++)
        {
            Assert.True(t < 130, "the battle did not end");
            Run("click BtnFighter(Clone) OnClickAction", "click BtnSkill(Clone) OnClickAction", "wait 1");
        }
    }

    // A defence as a raid the village held leaves it (the server sends such records): the Wolf Clan sent three spearmen
    // for 30 s, which is worth the defence diamonds.
    static CombatInst Defence()
    {
        TribeInst wolf = TribeInfo.Instance.GenerateTribeInst(0, 3, string.Empty, 0, 0, false);
        AvatarInst spearman = wolf.MasterAvatarInst;
        CombatInst c = CombatInfo.Instance.GenerateCombatInst(CombatType.PK, wolf.ID, Tribe.ID, CommonManager.Instance.CurDateTimeOA, 0);
        c.UpdateAvatarInsts(new[] { spearman.ProtoID }, new[] { 3 }, new[] { spearman.Grade });
        for (int i = 0; i < 3; i++)
            c.UpdateActionInst(new ActionInst { ActionTime = 1 + 2 * i, PlayerActionType = ActionType.CreateAvatar, TargetID = spearman.ID, TargetObjcetID = i + 1 });
        c.FinishCombat(30, false, 0);
        return c;
    }

    void OpenMessages()
    {
        Run("click BtnMap OnClickMap", "wait 3", "click UIMap(Clone) OnClickMessage", "wait 1");
    }

    [Fact]
    public void TaskBattleFromTheMapIsWonAndItsRewardsStored()
    {
        int money = Tribe.Money, woods = Tribe.Woods;
        StartTaskOne();
        Assert.Equal(CombatType.Task, BattleInfo.Instance.CurCombatType);
        Fight();

        // the enemy home fell: three stars; the win dialog and the conquered tribe's recruit come before the result
        Assert.Equal(3, BattleInfo.Instance.FinishStars);
        Assert.All(WorldManager.Instance.BuildingList.ToArray(), b => Assert.True(b.CurStateMachine.CurState is BuildingDestroyState));
        Assert.Contains(Tribe.FindTaskInstByProtoID(1).BindTribeInst.MasterAvatarInst.MyData.Name, Run("show"));
        ClickDialogs();
        Run("click UIAvatarRecruit(Clone) OnClickConfirm", "wait 3");
        CombatInst combat = Tribe.CombatInstList.Last();
        Assert.True(combat.AttackWin);
        Assert.Equal(3, combat.FinishStars);
        string result = Run("show");
        foreach (StorageInst s in combat.GetAttackRewards().Where(s => s.ProductID != (int)ProductType.HeroExp))
            Assert.Contains("UILabelNums: " + s.Count + Environment.NewLine + "      UILabelName: " + LocalDataManager.Instance.DataBank.ProductDB[s.ProductID].Name, result);

        Run("click GameResult(Clone) OnClickContinue", "wait 4");
        Assert.Equal("home", Application.loadedLevelName);
        TaskData task = LocalDataManager.Instance.DataBank.TaskDB[1];
        Assert.Equal(money + task.ResourceNum1, Tribe.Money);
        Assert.Equal(woods + task.ResourceNum2, Tribe.Woods);
        Assert.Equal(3, Tribe.FindTaskInstByProtoID(1).FinishStars);
        // the map reopens on the next task, with its dialog
        string home = Run("show");
        Assert.Contains("UILabelTitle: " + LocalDataManager.Instance.DataBank.TaskDB[2].Name, home);
        Assert.Contains("UILabelWords: " + LocalDataManager.Instance.DataBank.DialogDB[3][0].Words, home);
    }

    [Fact]
    public void AHeldDefenceIsWorthItsDiamondsOnce()
    {
        CombatInst defence = Defence();
        int diamonds = Tribe.Diamond;
        OpenMessages();
        Assert.Contains("UILabelDefenceDiamonds: +2", Run("show"));
        Assert.Contains("UILabelDiamonds: +2", Run("click CombatItem(Clone) OnClick", "wait 1", "show"));
        Run("click PopCombatFull(Clone) OnClickGetReward", "wait 1");
        Assert.Equal(diamonds + 2, Tribe.Diamond);
        Assert.Equal(0, defence.DefenceDiamonds);
        Assert.Empty(defence.GetDefenceRewards());
        Assert.Equal(diamonds + 2, Tribe.Diamond);
    }

    [Fact]
    public void AWarriorCostsFoodByTheTribesPowerComesOnTheNextTickAndIsRecorded()
    {
        StartTaskOne();
        BtnCreateFighterByFood button = GameObject.Find("BtnFighter(Clone)").GetComponent<BtnCreateFighterByFood>();
        int cost = button.MyInst.GetActualCost(button.MyInst.MyTribeInst.Power);
        Assert.Equal(cost.ToString(), button.UILabelCost.text);

        // short of food the click does nothing
        Assert.True(Battle.CurFood < cost);
        float food = Battle.CurFood;
        Run("click BtnFighter(Clone) OnClickAction", "wait 0.2");
        Assert.Empty(Fighters(0));
        // food comes back at FoodRecoverSpeed hundredths a second, up to MaxFood
        Run("wait 10");
        Assert.InRange(Battle.CurFood - food, Battle.FoodRecoverSpeed / 100 * 9.5f, Battle.FoodRecoverSpeed / 100 * 10.5f);

        food = Battle.CurFood;
        Run("click BtnFighter(Clone) OnClickAction", "wait 0.2");
        Assert.InRange(food - cost - Battle.CurFood, -1f, 0f);
        Avatar warrior = Assert.Single(Fighters(0));
        Assert.Equal(button.MyInst.ID, warrior.InstID);
        // the tribe's power fell, so the next one costs more
        Assert.True(button.MyInst.GetActualCost(button.MyInst.MyTribeInst.Power) > cost);
        Assert.Equal(button.MyInst.GetActualCost(button.MyInst.MyTribeInst.Power).ToString(), button.UILabelCost.text);
        ActionInst action = BattleInfo.Instance.CurCombatInst.ActionInstList.Single(a => a.PlayerActionType == ActionType.CreateAvatar);
        Assert.Equal(warrior.SequenceID, action.TargetObjcetID);
    }

    [Fact]
    public void ABattleIsLostOnTheTimerOrOnQuittingAndPausingFreezesIt()
    {
        StartTaskOne();
        Run("wait 5", "click BtnPause OnClickPause", "wait 1");
        float time = Battle.CurBattleTime;
        Vector3[] at = WorldManager.Instance.TotalAvatarList.ToArray().Select(a => a.CurPos).ToArray();
        Run("wait 3");
        Assert.Equal(time, Battle.CurBattleTime);
        Assert.Equal(at, WorldManager.Instance.TotalAvatarList.ToArray().Select(a => a.CurPos).ToArray());
        Run("click UIPause(Clone) OnClickQuit", "wait 2");
        Assert.Equal(BattleManager.BattleStage.Over, Battle.CurBattleStage);
        Assert.False(Tribe.CombatInstList.Last().AttackWin);
        Assert.Contains("UILabelTips: NotGetAnyReward", Run("show"));
        // it goes home by itself
        Run("wait 12");
        Assert.Equal("home", Application.loadedLevelName);

        StartTaskOne();
        Run("wait " + (Battle.SuperTime + 1));
        Assert.Equal(BattleManager.BattleStage.Over, Battle.CurBattleStage);
        CombatInst combat = Tribe.CombatInstList.Last();
        Assert.Equal(0, combat.FinishStars);
        // the countdown is checked once a second and ends with less than a second left
        Assert.InRange(combat.TotalTime, Battle.SuperTime - 1, Battle.SuperTime);
        Assert.Null(Tribe.FindTaskInstByProtoID(1));
    }

    [Fact]
    public void AutoPilotWinsThreeStarsAfterTwoSecondsAndLeavesTheResultByItself()
    {
        int money = Tribe.Money;
        // the tutorial's way in: BattleInfo with the auto-pilot option, from home
        BattleInfo.Instance.BeginTask(1, true);
        Run("wait 1");
        Assert.Equal(BattlePlayMode.AutoPilot, Battle.MyPlayMode);
        Run("wait 2");
        Assert.Equal(BattleManager.BattleStage.Over, Battle.CurBattleStage);
        Assert.Equal(3, BattleInfo.Instance.FinishStars);
        ClickDialogs();
        Run("click UIAvatarRecruit(Clone) OnClickConfirm", "wait 5");
        Assert.Equal("home", Application.loadedLevelName);
        Assert.Equal(money + LocalDataManager.Instance.DataBank.TaskDB[1].ResourceNum1, Tribe.Money);
    }

    [Fact]
    public void OnlineTaskBattleIsFinishedByTheServerAndItsRewardsReachTheTribe()
    {
        Scenes.Reset();
        server = new ServerStandIn();
        commands = server.ReachHome(data, "carol", "secret", "click BtnNew OnClickRegister");
        Run("wait 3");
        int money = Tribe.Money;

        StartTaskOne();
        // the server opened the combat record
        Until(() => BattleInfo.Instance.CurCombatInst != null);
        Assert.False(BattleInfo.Instance.CurCombatInst.IsLocal);
        Fight();
        ClickDialogs();
        Run("click UIAvatarRecruit(Clone) OnClickConfirm", "wait 3");
        // the rewards shown are the server's reply to the finish request
        Assert.Contains("UILabelNums: " + LocalDataManager.Instance.DataBank.TaskDB[1].ResourceNum1 + Environment.NewLine + "      UILabelName: Money", Run("show"));
        Run("click GameResult(Clone) OnClickContinue");
        Until(() => Application.loadedLevelName == "home" && Tribe.Money == money + LocalDataManager.Instance.DataBank.TaskDB[1].ResourceNum1);
        Until(() => Tribe.FindTaskInstByProtoID(1) != null && Tribe.FindTaskInstByProtoID(1).FinishStars == 3);
    }

    // The player leaves and the account given logs in (or registers) from its own device.
    void Enter(string name, string click)
    {
        Scenes.Reset();
        commands = server.ReachHome(Path.Combine(data, name), name, "secret", click);
    }

    // After the fight: the dialogs and the recruit up to the result with its rewards; the Money reward is returned.
    int Result()
    {
        Match m = null;
        Until(() => { ClickDialogs(); Run("click UIAvatarRecruit(Clone) OnClickConfirm"); return (m = Regex.Match(Run("show"), @"(?s)GameResult.*?UILabelNums: (\d+)\s+UILabelName: Money")).Success; });
        return int.Parse(m.Groups[1].Value);
    }

    [Fact]
    public void AnotherPlayersVillageIsRaidedFromTheSeaAndItsPlayerReplaysTheRaidAndTakesRevenge()
    {
        Scenes.Reset();
        server = new ServerStandIn();
        Enter("bea", "click BtnNew OnClickRegister");
        int b = Tribe.ID, money_b = Tribe.Money;

        // al sails to a rival's island; a new search finds bea's village (a player's, off line) before the NPC tribes
        Enter("al", "click BtnNew OnClickRegister");
        int a = Tribe.ID;
        IslandInst island = SailToTheRivalsIsland();
        string isle = "PrefabUIIsland5_" + island.Position + "(Clone)";
        Click(isle, "OnClickTribe");
        Run("click TribeBattleInfo(Clone) OnClickResetPKTribe");
        Until(() => island.TargetID == b && Run("show").Contains("UILabelTitle: beaHomeOf"));
        Click(isle, "OnClickTribe");
        Assert.Contains("UILabelName: beaHomeOf", Run("show"));
        // the server's PK check lets the raid start, and opens its record
        Run("click TribeBattleInfo(Clone) OnClickBattleTribe");
        Until(() => Application.loadedLevelName == "battle" && BattleInfo.Instance.CurCombatInst != null);
        Assert.Equal(CombatType.Island, BattleInfo.Instance.CurCombatType);
        Assert.Equal(b, Battle.TargetTribe.ID);
        int money = Tribe.Money;
        Fight();
        Assert.Equal(3, BattleInfo.Instance.FinishStars);
        int loot = Result();
        Run("click GameResult(Clone) OnClickContinue");
        Until(() => ServerStandIn.AtHome() && Tribe.Money == money + loot);

        // bea comes back: her village lost the loot, and her messages list the raid with al's warriors
        Enter("bea", "click BtnStart OnClickLogin");
        Until(() => Tribe.DefenseCombatInstList.Count == 1 && Tribe.DefenseCombatInstList[0].ActionInstList.Count == Tribe.DefenseCombatInstList[0].ActionInstIDList.Count);
        CombatInst raid = Tribe.DefenseCombatInstList[0];
        Assert.Equal(money_b - loot, Tribe.Money);
        Assert.True(raid.AttackWin);
        int sent = raid.ActionInstList.Count(x => x.PlayerActionType == ActionType.CreateAvatar);
        Assert.True(sent > 0);
        Assert.Equal(sent, raid.AvatarInstNums.Sum());
        string list = Run("click UITribeInfo OnClickMessage", "wait 1", "show");
        Assert.Contains("UILabelMessage: HomeLost", list);
        Assert.Contains("UILabelName: alHomeOf", list);
        Assert.Contains("LabelNumber: " + sent, list);

        // the replay fetches the raider's village and plays the record: al's warriors under their recorded numbers, to the
        // recorded end and stars; it stores nothing and waits for the player
        Run("click CombatItem(Clone) OnClickReplay");
        Until(() => Application.loadedLevelName == "battle" && Fighters(0).Length > 0);
        Assert.Equal(BattlePlayMode.Replay, Battle.MyPlayMode);
        Assert.Equal(a, Battle.AttackerTribe.ID);
        Assert.Subset(raid.ActionInstList.Where(x => x.PlayerActionType == ActionType.CreateAvatar).Select(x => x.TargetObjcetID).ToHashSet(), Fighters(0).Select(f => f.SequenceID).ToHashSet());
        Until(() => Battle.CurBattleStage == BattleManager.BattleStage.Over);
        Assert.InRange(Battle.CurBattleTime, raid.TotalTime - 1, raid.TotalTime + 1);
        Assert.Equal(raid.FinishStars, BattleInfo.Instance.FinishStars);
        Assert.Contains("UILabelTips: NotGetAnyReward", Run("wait 12", "show"));
        Run("click GameResult(Clone) OnClickContinue");
        Until(ServerStandIn.AtHome);
        Assert.Equal(money_b - loot, Tribe.Money);

        // the revenge: a tribe battle on al's village, won; the server stores its loot and stars, which come with her
        // village at the next login
        int stars = Tribe.Star;
        money = Tribe.Money;
        Run("click UITribeInfo OnClickMessage", "wait 1", "click CombatItem(Clone) OnClickRevenge");
        Until(() => Application.loadedLevelName == "battle" && BattleInfo.Instance.CurCombatInst != null);
        CombatInst revenge = BattleInfo.Instance.CurCombatInst;
        Assert.Equal(CombatType.PK, revenge.MyType);
        Assert.Equal(a, Battle.TargetTribe.ID);
        Fight();
        Assert.Equal(3, BattleInfo.Instance.FinishStars);
        loot = Result();
        Assert.Contains("UILabelNums: " + CommonManager.Instance.PKAttackWin + Environment.NewLine + "      UILabelName: Star", Run("show"));
        Run("click GameResult(Clone) OnClickContinue");
        Until(() => ServerStandIn.AtHome() && Tribe.Money == money + loot);
        Assert.True(revenge.AttackWin);
        Assert.False(revenge.IsLocal);
        Enter("bea", "click BtnStart OnClickLogin");
        Assert.Equal(money + loot, Tribe.Money);
        Assert.Equal(stars + CommonManager.Instance.PKAttackWin, Tribe.Star);
    }
}
