using System;
using System.Linq;
using CroodsLibs;
using GameStart;
using UnityEngine;
using Xunit;

// The world map (tasks and their locks, task and tribe info, visits, tribe power) and the sea (the port, the boat
// voyage, sea boxes, islands), from the home scene as `-- home` starts it.
[Collection("Player")]
public class MapTests : PlayerTest
{

    static TribeInst My { get { return AccountInfo.MyTribe; } }

    void Start(float wait = 3)
    {
        Scenes.Start("home", data);
        commands = new Commands(false);
        Run("wait " + wait);
    }

    // A saved game in which these tasks were won (what the ends of their battles do offline), started again.
    void StartWon(params int[] tasks)
    {
        Start();
        foreach (int task in tasks) TaskInfo.Instance.FinishTask(My.ID, task, 3, 0);
        Run("quit");
        Scenes.Reset();
        Start();
    }

    // Tasks 1 and 2 won and the home at grade 2: the map opens the port and its sea route; the Crossroads' dialog is closed.
    void ReachThePort()
    {
        StartWon(1, 2);
        UpgradeHome();
        Run("click BtnMap OnClickMap", "wait 3", "click UIGodDialog(Clone) OnClick", "wait 1");
    }

    // Goes forward until the boat is past the spot, dealing with each box on the way.
    void SailTo(TaskInst route, int spot, bool pay = true)
    {
        for (int i = 0; route.CurRootSpot < spot && i < 30; i++)
        {
            Run("click BtnBoat OnClickBoatForward", "wait 3");
            DealWithTheSea(pay);
        }
    }

    [Fact]
    public void MapShowsTheChapterAndATaskOpensItsDialogOnceThenItsInfo()
    {
        Start();
        string map = Run("click BtnMap OnClickMap", "wait 2", "show");
        Assert.Equal(Common.GameState.Map, Common.Instance.CurGameState);
        foreach (LocalData.TaskData task in LocalDataManager.Instance.DataBank.MainTaskList)
            Assert.Contains(task.PrefabName + "(Clone) [UITaskItem]", map);
        Assert.Contains("UILabelTitle: MyTribe", map);
        Assert.Contains("UILabelTitle: River Clan", map);

        Assert.Contains("UILabelWords: The river folk took our fishing spot.", Run("click PrefabTask1(Clone)/ChildTribeIcon(Clone) OnClickTask", "wait 1", "show"));
        Assert.Contains("UILabelWords: Come and take it back if you dare.", Run("click UIGodDialog(Clone) OnClick", "wait 1", "show"));
        string info = Run("click UIGodDialog(Clone) OnClick", "wait 1", "show");
        Assert.DoesNotContain("UIGodDialog", info);
        Assert.Contains("TaskInfo(Clone) [UITaskTribeInfo]", info);
        Assert.Contains("UILabelName: River Clan", info);
        Assert.Contains("UILabelInfo: Win the river folk over", info);
        Assert.Contains("UILableHeroExp: +10", info);
        Assert.Contains("UILabelNums: 100\n      UILabelName: Money", info.Replace("\r", ""));
        Assert.Contains("UILabelNums: 100\n      UILabelName: Woods", info.Replace("\r", ""));

        // the opening dialog plays once: the next click opens the info at once
        string again = Run("click TaskInfo(Clone) OnClickClose", "wait 1", "click PrefabTask1(Clone)/ChildTribeIcon(Clone) OnClickTask", "wait 1", "show");
        Assert.DoesNotContain("UIGodDialog", again);
        Assert.Contains("TaskInfo(Clone) [UITaskTribeInfo]", again);

        string home = Run("click TaskRoot/ChildTribeIcon(Clone) OnClickTribe", "wait 1", "show");
        Assert.Contains("TribeHomeInfo(Clone) [UITaskTribeInfo]", home);
        Assert.Contains("UILabelName: " + My.Name, home);
        Assert.Contains("UILabelInfo: ChanceToHave", home);
    }

    [Fact]
    public void LocksHoldTasksByParentAndHomeGradeUntilTheyAreMet()
    {
        Start();
        Run("click BtnMap OnClickMap", "wait 2");
        // locked by its parent: drawn without its title and not clickable
        UIChildTribeIcon wolf = GameObject.Find("PrefabTask2(Clone)/ChildTribeIcon(Clone)").GetComponent<UIChildTribeIcon>();
        Assert.False(wolf.IsEnable);
        Assert.Empty(wolf.UIBtnClick.onClick);
        // the port wants home grade 2: the lock dialog's "go home" closes the map
        string locked = Run("click PrefabTask4(Clone)/PortIcon(Clone) OnClick", "wait 1", "show");
        Assert.Contains("LableTitle: TaskLockedByHomeGrade", locked);
        Assert.Contains("GoHome", locked);
        Run("click ConfirmDlg2Btn(Clone) OnClickYes", "wait 1");
        Assert.Equal(Common.GameState.Home, Common.Instance.CurGameState);

        // task 1 won: its children open, and the Empty one finishes by itself with its dialog
        TaskInfo.Instance.FinishTask(My.ID, 1, 3, 0);
        string map = Run("click BtnMap OnClickMap", "wait 2", "show");
        Assert.True(wolf.IsEnable);
        Assert.Contains("UILabelTitle: Wolf Clan", map);
        Assert.NotNull(My.FindTaskInstByProtoID(3));
        Assert.Contains("UILabelWords: New lands lie beyond the hills.", map);

        // home grade 2 but task 2 not won: the port only warns, and gets no instance
        Run("click UIGodDialog(Clone) OnClick", "click BtnBack OnClickBackToHome", "wait 1");
        UpgradeHome();
        Assert.Equal(2, My.GetHomeGrade());
        string port = Run("click BtnMap OnClickMap", "wait 2", "click PrefabTask4(Clone)/PortIcon(Clone) OnClick", "wait 0.5", "show");
        Assert.Contains("LableWarningText: PortLocked", port);
        Assert.Null(My.FindTaskInstByProtoID(4));
        // a sea route only tells its name
        Assert.Contains("LableWarningText: Sea route", Run("click PrefabTask5(Clone)/PortIcon(Clone) OnClick", "wait 0.5", "show"));
    }

    [Fact]
    public void AVassalIsVisitedAndLeftAndItsPowerRefilledWithResourcesOrDiamonds()
    {
        StartWon(1);
        TribeInst river = My.ChildTribeInstList.Single();
        string info = Run("click BtnMap OnClickMap", "wait 2", "click UIGodDialog(Clone) OnClick", "click PrefabTask1(Clone)/ChildTribeIcon(Clone) OnClickTribe", "wait 1", "show");
        Assert.Contains("TribeFriendlyInfo(Clone) [UITaskTribeInfo]", info);
        Assert.Contains("UILabelName: River Clan", info);
        Assert.Contains("UILabelPower: 100%", info);

        string there = Run("click TribeFriendlyInfo(Clone) OnClickVisitTribe", "wait 5", "show");
        Assert.Equal(river.ID, WorldManager.Instance.MyTribeInstID);
        Assert.Contains("UILabelTribeName: River Clan", there);
        Assert.False(HomeManager.Instance.MyPool.gameObject.activeSelf);
        // the map button brings the own village back before the map opens
        Run("click BtnMap OnClickMap", "wait 5", "click BtnBack OnClickBackToHome", "wait 1");
        Assert.Equal(My.ID, WorldManager.Instance.MyTribeInstID);
        Assert.True(HomeManager.Instance.MyPool.gameObject.activeSelf);
        Assert.Equal(Common.GameState.Home, Common.Instance.CurGameState);

        // a battle took its power: the refill costs the resource its warrior's product names
        river.UserPowerByBattleAvatar(1);
        StorageInst need = river.GetPowerRecoverResources();
        int money = My.Money;
        string low = Run("click BtnMap OnClickMap", "wait 2", "click PrefabTask1(Clone)/ChildTribeIcon(Clone) OnClickTribe", "wait 1", "show");
        Assert.Contains("UILabelPower: " + (100 - CommonManager.Instance.PerTribePower) + "%", low);
        Run("click TribePowerInfoRoot/BtnAddPower OnClickAddPower", "wait 1");
        Assert.Equal(CommonManager.Instance.MaxTribePower, river.Power);
        Assert.Equal(money - need.Count, My.Money);

        // full power pays diamonds for the same refill
        river.UserPowerByBattleAvatar(1);
        int diamonds = My.Diamond;
        Run("click TribeFriendlyInfo(Clone) OnClickClose", "wait 1", "click PrefabTask1(Clone)/ChildTribeIcon(Clone) OnClickTribe", "wait 1",
            "click TribePowerInfoRoot/BtnFullPower OnClickFullPower", "wait 1");
        Assert.Equal(CommonManager.Instance.MaxTribePower, river.Power);
        Assert.Equal(diamonds - CommonManager.Instance.ConvertMoneyToDiamond(need.MyData.Money * need.Count), My.Diamond);
    }

    [Fact]
    public void PowerShortfallsOfferDiamondsOrTheStoreAndPowerComesBackByTime()
    {
        StartWon(1);
        TribeInst river = My.ChildTribeInstList.Single();
        river.UserPowerByBattleAvatar(1);
        int low = river.Power;
        My.UseStorage((int)LocalData.ProductType.Money, My.Money);
        string offer = Run("click BtnMap OnClickMap", "wait 2", "click UIGodDialog(Clone) OnClick", "click PrefabTask1(Clone)/ChildTribeIcon(Clone) OnClickTribe", "wait 1",
            "click TribePowerInfoRoot/BtnAddPower OnClickAddPower", "wait 1", "show");
        Assert.Contains("UIDiamondInstead(Clone) [UIDiamondInstead]", offer);
        Assert.Equal(low, river.Power);
        int diamonds = My.Diamond;
        Run("click UIDiamondInstead(Clone) OnClickConfirm", "wait 1");
        Assert.Equal(CommonManager.Instance.MaxTribePower, river.Power);
        Assert.True(My.Diamond < diamonds);

        // no diamonds for full power: the store is offered
        river.UserPowerByBattleAvatar(1);
        My.UseDiamond(My.Diamond);
        string store = Run("click TribeFriendlyInfo(Clone) OnClickClose", "wait 1", "click PrefabTask1(Clone)/ChildTribeIcon(Clone) OnClickTribe", "wait 1",
            "click TribePowerInfoRoot/BtnFullPower OnClickFullPower", "wait 1", "show");
        Assert.Contains("LableTitle: NotEnoughDiamond", store);
        Assert.Equal(low, river.Power);

        // a vassal below full power when the village starts regains it once its time is up, with a warning
        river.LastUpdatePowerTimeOA = DateTime.Now.AddSeconds(-river.GetTotalPowerTime()).ToOADate();
        Run("quit");
        Scenes.Reset();
        Start(1.5f);
        Assert.Equal(CommonManager.Instance.MaxTribePower, My.ChildTribeInstList.Single().Power);
        Assert.Contains("LableWarningText: TribeHasFullPower", Run("show"));
    }

    [Fact]
    public void TheBoatSailsFromThePortPastItsBoxesToTheIslandAndIsPaid()
    {
        ReachThePort();
        TaskInst port = My.FindTaskInstByProtoID(4), route = My.FindTaskInstByProtoID(5);
        Assert.NotNull(port);
        Assert.NotNull(route);
        Assert.Contains("UILabelWords: A boat waits at the harbour.", Run("click PrefabTask4(Clone)/PortIcon(Clone) OnClick", "wait 1", "show"));
        string info = Run("click UIGodDialog(Clone) OnClick", "wait 1", "show");
        Assert.Contains("UILabelName: Harbour", info);
        Assert.Contains("UILabelName: Sea route", info);
        Assert.Contains("UILabelButton: GoSea", info);
        Assert.Contains("UILabelNums: 200\n      UILabelName: Woods", info.Replace("\r", ""));

        Run("click UIPortInfo(Clone) OnClickBoat", "wait 1");
        Assert.Equal(MapType.Boat, Common.Instance.CurMapType);
        Assert.NotNull(UIManager.Instance.CurTaskBoard.CurBoat);
        BoxInst[] boxes = route.BoxInstList.ToArray();
        Assert.Contains(boxes, b => b.MyType == BoxType.Treature && b.ProductIDs[0] == (int)LocalData.ProductType.Diamond);
        BoxInst pirate = boxes.Single(b => b.MyType == BoxType.Pirate);
        Assert.Contains(boxes, b => b.MyType == BoxType.PKTribe);
        // the pirate is paid the goods it asks; woods come from the store
        int woods = My.Woods - (pirate.ProductIDs[0] == (int)LocalData.ProductType.Woods ? pirate.ProductNums[0] : 0);

        SailTo(route, route.MyData.RootStep);
        Run("wait 3");
        DealWithTheSea();
        Assert.Equal(1, route.FinishStars);
        Assert.Equal(3, port.FinishStars);
        Assert.All(route.BoxInstList, b => Assert.Equal(BoxType.PKTribe, b.MyType));
        Assert.Equal(woods + 200, My.Woods);
        Assert.Equal(MapType.Task, Common.Instance.CurMapType);
        // the rival's island the boat passed, with its title
        IslandInst island = IslandInfo.Instance.GetIslandsByTribe(My.ID, 5).Single();
        Assert.True(island.TargetID > 0);
        Assert.Contains("UILabelTitle: " + TribeInfo.Instance.GetTribeInst(island.TargetID).Name, Run("show"));
    }

    [Fact]
    public void PiratesComeFirstRivalsAreSearchedForDiamondsAndAResetCostsDiamonds()
    {
        ReachThePort();
        TaskInst route = My.FindTaskInstByProtoID(5);
        Run("click PrefabTask4(Clone)/PortIcon(Clone) OnClick", "wait 1", "click UIGodDialog(Clone) OnClick", "wait 1", "click UIPortInfo(Clone) OnClickBoat", "wait 1");
        BoxInst pirate = route.BoxInstList.Single(b => b.MyType == BoxType.Pirate);
        BoxInst pk = route.BoxInstList.Single(b => b.MyType == BoxType.PKTribe);

        // up to the pirate: the boat does not pass it while it is neither paid nor fought
        SailTo(route, pirate.Position, false);
        Assert.Equal(pirate.Position, route.CurRootSpot);
        Assert.Contains("LableTitle: PirateTitle", Run("click ConfirmDlg2Btn(Clone) OnClickClose", "wait 1", "click BtnBoat OnClickBoatForward", "wait 3", "show"));
        Assert.Equal(pirate.Position, route.CurRootSpot);
        // out of the boat, a pirate is not to be dealt with
        Run("click ConfirmDlg2Btn(Clone) OnClickClose", "click BtnReturnTaskMode OnClickReturnTaskMode", "wait 1");
        UIRootBoxItem item = UnityEngine.Player.SceneObjects().Select(o => o.GetComponent<UIRootBoxItem>()).Single(b => b != null && b.MyInst == pirate);
        int n = UnityEngine.Player.SceneObjects().Where(o => o.activeInHierarchy && o.name == item.name).ToList().IndexOf(item.gameObject) + 1;
        Assert.Contains("LableWarningText: PirateOnlyInBoat", Run("click " + item.name + "#" + n + " OnClickBox", "wait 0.5", "show"));

        // the rival's island: its battle info searches another rival for the diamonds of the time left
        Run("click PrefabTask4(Clone)/PortIcon(Clone) OnClick", "wait 1", "click UIGodDialog(Clone) OnClick", "wait 1", "click UIPortInfo(Clone) OnClickBoat", "wait 1");
        DealWithTheSea();
        SailTo(route, pk.Position);
        IslandInst island = IslandInfo.Instance.GetIslandByTribeAndPosition(My.ID, 5, pk.Position);
        string rival = Run("click PrefabUIIsland5_" + pk.Position + "(Clone) OnClickTribe", "wait 1", "show");
        Assert.Contains("TribeBattleInfo(Clone) [UITaskTribeInfo]", rival);
        Assert.Contains("UILabelName: " + TribeInfo.Instance.GetTribeInst(island.TargetID).Name, rival);
        int cost = CommonManager.Instance.ConvertTimeToDiamond(island.GetResetPKTribeCountdown()), diamonds = My.Diamond;
        Assert.True(cost > 0);
        string found = Run("click TribeBattleInfo(Clone) OnClickResetPKTribe", "wait 1", "show");
        Assert.InRange(diamonds - My.Diamond, cost - 1, cost);
        Assert.False(Found("TribeBattleInfo(Clone)"));
        Assert.Contains("UILabelTitle: " + TribeInfo.Instance.GetTribeInst(island.TargetID).Name, found);

        // a finished voyage waits: the port offers a reset for diamonds, and refuses it without them
        SailTo(route, route.MyData.RootStep);
        Run("wait 3");
        DealWithTheSea();
        Assert.Equal(1, route.TotalFinishCount);
        string waiting = Run("click PrefabTask4(Clone)/PortIcon(Clone) OnClick", "wait 1", "show");
        Assert.DoesNotContain("GoSea", waiting);
        Assert.Contains("UILabelDiamonds: " + route.GetResetBoatDiamonds(), waiting);
        diamonds = My.Diamond;
        My.UseDiamond(diamonds);
        Assert.Contains("LableTitle: NotEnoughDiamond", Run("click UIPortInfo(Clone) OnClickReset", "wait 1", "show"));
        Assert.Equal(0, route.ResetCountToday);
        My.Diamond = diamonds;
        int price = route.GetResetBoatDiamonds();
        string open = Run("click ConfirmDlg(Clone) OnClickClose", "wait 1", "click PrefabTask4(Clone)/PortIcon(Clone) OnClick", "wait 1", "click UIPortInfo(Clone) OnClickReset", "wait 1",
            "click UIPortInfo(Clone) OnClickClose", "click PrefabTask4(Clone)/PortIcon(Clone) OnClick", "wait 1", "show");
        Assert.InRange(diamonds - My.Diamond, price - 1, price);
        Assert.Equal(1, route.ResetCountToday);
        Assert.Equal(0, route.CurRootSpot);
        Assert.NotEmpty(route.BoxInstList);
        Assert.DoesNotContain(route.BoxInstList, b => b.MyType == BoxType.Treature && b.ProductIDs[0] == (int)LocalData.ProductType.Diamond);
        Assert.Contains("UILabelButton: GoSea", open);

        // a pirate fought: its battle starts
        Run("click PrefabTask4(Clone)/PortIcon(Clone) OnClick", "wait 1", "click UIPortInfo(Clone) OnClickBoat", "wait 1");
        pirate = route.BoxInstList.Single(b => b.MyType == BoxType.Pirate);
        SailTo(route, pirate.Position, false);
        Run("click ConfirmDlg2Btn(Clone) OnClickYes", "wait 8");
        Assert.Equal("battle", Application.loadedLevelName);
        Assert.Equal(CombatType.Pirate, BattleInfo.Instance.CurCombatType);
    }

    [Fact]
    public void ATradeBoatTakesGoodsForMoneyWithDiamondsForWhatIsMissing()
    {
        ReachThePort();
        // home grade 3 (tribe grade 2 first) brings trade boats on the route
        My.AddExp(20);
        Run("click BtnBack OnClickBackToHome", "wait 1");
        UpgradeHome();
        Assert.Equal(3, My.GetHomeGrade());
        TaskInst route = My.FindTaskInstByProtoID(5);
        Run("click BtnMap OnClickMap", "wait 2", "click PrefabTask4(Clone)/PortIcon(Clone) OnClick", "wait 1", "click UIGodDialog(Clone) OnClick", "wait 1",
            "click UIPortInfo(Clone) OnClickBoat", "wait 1");
        BoxInst trade = route.BoxInstList.Single(b => b.MyType == BoxType.Trade);
        StorageInst goods = trade.Products.Single();
        int pay = trade.Rewards.Single(r => r.ProductID == (int)LocalData.ProductType.Money).Count;
        SailTo(route, trade.Position);
        string offer = Run("show");
        Assert.Contains("ConfirmDlgTrade(Clone) [ConfirmDlg]", offer);
        Assert.Contains("LableTitle: TradeTitle", offer);
        int money = My.Money, diamonds = My.Diamond, store = My.GetRemainProductStorage(goods.ProductID);
        Run("click ConfirmDlgTrade(Clone) OnClickYes", "wait 1");
        DealWithTheSea();
        Assert.Equal(money + pay, My.Money);
        if (store >= goods.Count) Assert.Equal(store - goods.Count, My.GetRemainProductStorage(goods.ProductID));
        else Assert.True(My.Diamond < diamonds);
        Assert.DoesNotContain(trade, route.BoxInstList);
    }

    [Fact]
    public void OnlineTheServerOpensThePortAndAnswersTheVoyageAndTheRivalSearch()
    {
        server = new ServerStandIn();
        commands = server.ReachHome(data, "sailor", "secret", "click BtnNew OnClickRegister");
        // the port, its sea route, the voyage's steps and the island at the rival's spot are the server's
        IslandInst island = SailToTheRivalsIsland();
        Assert.False(My.FindTaskInstByProtoID(5).IsLocal);
        Assert.False(island.IsLocal);
        // a new search the server answers
        Click("PrefabUIIsland5_" + island.Position + "(Clone)", "OnClickTribe");
        int diamonds = My.Diamond;
        Run("click TribeBattleInfo(Clone) OnClickResetPKTribe");
        Until(() => Run("show").Contains("UILabelTitle: " + TribeInfo.Instance.GetTribeInst(island.TargetID)?.Name) && My.Diamond < diamonds);
    }
}
