/*
 * Drives the home scene offline through typed commands to check missions, vassal orders and store
 * purchases against the tribe's state. Each test calls StartHome, which opens home on the test's
 * own data folder. The local Run fails the test whenever a command finds no object or no handler,
 * so a misnamed button cannot pass silently. Tests that need a vassal add it, stop the commands,
 * reset and start home again, so the scene is rebuilt with the vassal in place. Dispose switches
 * the static test-payment flag off before the base reset, so a paid purchase cannot reach later
 * tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using anysdk;
using CroodsLibs;
using GameStart;
using MxNetwork;
using UnityEngine;
using Xunit;

// Missions, orders from vassal tribes and the store (paying with diamonds), played offline from the
// home scene with the Player's typed commands.
[Collection("Player")]
public class MissionOrderStoreTests : PlayerTest
{

    /// <summary>
    /// The flag is static, so the payment test's setting would otherwise stay on for every test
    /// that runs after it in the same process.
    /// </summary>
    public override void Dispose()
    {
        AnySDKIAP.TestPaysAsPaid = false;
        base.Dispose();
    }

    /// <summary>
    /// Read again on each access, so after a reset and restart it gives the current tribe rather
    /// than the one from before.
    /// </summary>
    static TribeInst Tribe { get { return AccountInfo.MyTribe; } }
    static LocalData Bank { get { return LocalDataManager.Instance.DataBank; } }

    void StartHome()
    {
        // Uses the test's data folder, so a restart in the same test reloads what the first run
        // saved.
        Scenes.Start("home", data);
        // A new Commands replaces the one stopped before a restart.
        commands = new Commands(false);
        Run("wait 3");
    }

    // Types the commands; every object they name must be there. Returns what was printed (the screen for show).
    new string Run(params string[] lines)
    {
        // Hides the base Run on purpose; the order-board test calls base.Run where the
        // missing-object message is the expected result.
        var screen = new StringWriter();
        foreach (string line in lines) commands.Execute(line, screen);
        // Turns a misspelled or inactive object name into a failure instead of a command that does
        // nothing.
        Assert.DoesNotContain("no active object", screen.ToString());
        Assert.DoesNotContain("no handler", screen.ToString());
        return screen.ToString();
    }

    // The village after a vassal tribe joined it (as winning task 1 makes the River Clan one) and the game was started again.
    TribeInst StartHomeWithVassal()
    {
        StartHome();
        // Adds the vassal with the same proto as the River Clan from task 1; the restart makes
        // home build its objects from the saved state.
        Tribe.AddNewChildTribe(2);
        commands.Stop();
        Scenes.Reset();
        StartHome();
        // Single fails if the village holds any vassal besides the one just added.
        return Tribe.ChildTribeInstList.Single();
    }

    static T[] Live<T>() where T : Component
    {
        // Keeps only objects active in the hierarchy, so hidden leftovers of closed windows are
        // not counted.
        return UnityEngine.Player.SceneObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).Where(c => c != null).ToArray();
    }

    static int Built(int proto) { return WorldManager.Instance.BuildListByProtoID[proto].size; }

    /// <summary>
    /// Single throws when no open mission, or more than one, has this proto, which catches
    /// duplicates as well.
    /// </summary>
    static MissionBase Mission(int proto) { return MissionManager.Instance.CurMissionList.ToArray().Single(m => m.MyInst.ProtoID == proto); }

    [Fact]
    public void MissionGoPointsTheWayAndTheBuiltMineEarnsItsReward()
    {
        StartHome();
        MissionBase build = MissionManager.Instance.CurMissionList[0];
        LocalData.MissionData mdata = build.MyData;
        Assert.Equal("MissionBuild", mdata.PrefabName);
        // one mission object per open main mission of the tribe
        Assert.Equal(Tribe.CurMissionInstList.Where(m => m.MyData.MyType == LocalData.MissionType.Main).Select(m => m.ProtoID).OrderBy(x => x),
            MissionManager.Instance.CurMissionList.ToArray().Select(m => m.MyInst.ProtoID).OrderBy(x => x));
        string board = Run("click BtnMission OnClickMission", "wait 1", "show");
        Assert.Contains("UILabelName: " + mdata.Name, board);
        Assert.Contains("UILabelCount: 1/" + mdata.TotalCount, board);

        // Go opens the god dialog with the first line of the mission's dialog.
        Assert.Contains("UILabelWords: " + Bank.DialogDB[mdata.DialogID][0].Words, Run("click BtnGo OnClickGo", "wait 1", "show"));
        Run("click UIGodDialog(Clone) OnClick", "wait 1");
        Assert.Equal(MissionStep.Dialog, build.MyInst.MyStep);
        // After the dialog the pointer sits on the store button, and once the store opens it sits
        // on the tab for the target building's type.
        Assert.Equal("BtnStore", Common.Instance.CurIndicator.transform.parent.name);
        Run("click BtnStore OnClickStore", "wait 1");
        UIStoreCatelog tab = Common.Instance.CurIndicator.transform.parent.GetComponent<UIStoreCatelog>();
        Assert.Equal((int)Bank.BuildingDB[mdata.TargetID].MyType, tab.MyArg);

        int buildings = Built(mdata.TargetID);
        // Buys the second item of the second tab, the money mine bought the same way in the store
        // test, and confirms its spot.
        string placed = Run("click BtnCatelog(Clone)#2 OnClickCatelog", "wait 1", "click StoreItem(Clone)#2 OnClickBuy", "wait 1",
            "click UIBuildingMove(Clone) OnClickMoveOK", "wait 1", "show");
        // Placing the building is what counts for the mission; one placement reaches Achieve.
        Assert.Equal(buildings + 1, Built(mdata.TargetID));
        Assert.Equal(MissionStep.Achieve, build.MyInst.MyStep);
        Assert.Contains("LableWarningText: MissionAchieved", placed);

        int money = Tribe.Money;
        // Claiming shows the finish dialog and pays the mission's money reward at once.
        string claimed = Run("click BtnMission OnClickMission", "wait 1", "click BtnConfirm OnClickGetReward", "wait 1", "show");
        Assert.Contains("UILabelWords: " + Bank.DialogDB[mdata.FinishDialogID][0].Words, claimed);
        Assert.Equal(MissionStep.Finished, build.MyInst.MyStep);
        Assert.Equal(money + mdata.RewardResources[(int)LocalData.ProductType.Money], Tribe.Money);
        Run("click UIGodDialog(Clone) OnClick", "wait 2");
        // The reward popup comes only after the finish dialog is clicked away.
        Assert.NotNull(GameObject.Find("UIGetRewardMission(Clone)"));
        Run("click UIGetRewardMission(Clone) OnClickClose", "wait 1");
        // Once the popup is closed, the mission is gone from the tribe's list, the manager's list
        // and every live mission item.
        Assert.DoesNotContain(build.MyInst, Tribe.CurMissionInstList);
        Assert.DoesNotContain(mdata.ID, MissionManager.Instance.CurMissionList.ToArray().Select(m => m.MyInst.ProtoID));
        Assert.DoesNotContain(build, Live<UIMissionItem>().Select(i => i.MyMission));
    }

    [Fact]
    public void ABuildCountsOnceWhenPutDownAndNotAgainWhenFinished()
    {
        StartHome();
        MissionBase build = MissionManager.Instance.CurMissionList[0];
        // Clearing the count lets the test check the exact value a single build adds.
        build.MyInst.ClearFinishCount();
        Run("click BtnStore OnClickStore", "wait 1", "click BtnCatelog(Clone)#2 OnClickCatelog", "wait 1", "click StoreItem(Clone)#2 OnClickBuy", "wait 1",
            "click UIBuildingMove(Clone) OnClickMoveOK", "wait 1");
        Assert.Equal(1, build.MyInst.FinishCount);
        // Finishing construction must not count the same building a second time.
        Run("click UIInBuild(Clone) OnClickFinish", "wait 1");
        Assert.Equal(1, build.MyInst.FinishCount);
        Assert.NotEqual(MissionStep.Achieve, build.MyInst.MyStep);
    }

    [Fact]
    public void TheWarriorMissionsPointerClosesOnceItsWarriorIsQueued()
    {
        StartHome();
        Tribe.AddNewChildTribe(2);
        MissionInfo.Instance.GenerateMissionInst(Tribe.ID, 16);
        commands.Stop();
        Scenes.Reset();
        StartHome();
        Mission(16).StartIndicator(false);
        Run("wait 1", "click BuildingWarrior(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1");
        Assert.Equal("Warrior_301", Common.Instance.CurIndicator.transform.parent.name);
        Run("click Warrior_301 OnClickWarriorProduce", "wait 1");
        // Queuing the warrior at Warrior_301 clears the pointer entirely.
        Assert.Null(Common.Instance.CurIndicator);
    }

    [Fact]
    public void MissionCountsUntilAchievedAndPaysOnceAndOnlyFromAchieve()
    {
        StartHome();
        MissionBase move = Mission(7);
        int money = Tribe.Money;
        // GetReward before Achieve is ignored: the step stays None and no money is added.
        move.GetReward();
        Assert.Equal(MissionStep.None, move.MyInst.MyStep);
        Assert.Equal(money, Tribe.Money);

        move.DoMissionAction(1);
        Assert.Equal(MissionStep.Achieve, move.MyInst.MyStep);
        // A second action after Achieve must not push the count past TotalCount.
        move.DoMissionAction(1);
        Assert.Equal(move.MyData.TotalCount, move.MyInst.FinishCount);
        // Two claims pay the money reward only once.
        move.GetReward();
        move.GetReward();
        Assert.Equal(MissionStep.Finished, move.MyInst.MyStep);
        Assert.Equal(money + move.MyData.RewardResources[(int)LocalData.ProductType.Money], Tribe.Money);
    }

    [Fact]
    public void AMissionListRefreshGoesOnAfterTheLastMissionMade()
    {
        StartHome();
        int[] open = Tribe.CurMissionInstList.Select(m => m.ProtoID).ToArray();
        // With nothing finished, a refresh adds no mission.
        Assert.Empty(Tribe.RefreshCurrentMissionInstList());
        MissionBase move = Mission(7);
        move.DoMissionAction(1);
        move.GetReward();
        List<MissionInst> fresh = Tribe.RefreshCurrentMissionInstList();
        // The next mission is the first one listed whose id is above every open id; with open ids
        // 3 and 7, that is the first listed id above 7.
        int next = Bank.MissionList.First(m => m.ID > open.Max()).ID;
        Assert.Equal(new[] { next }, fresh.Select(m => m.ProtoID));
        // The finished mission is replaced, so the number of open missions stays the same.
        Assert.Equal(open.Length, Tribe.CurMissionInstList.Count);
    }

    [Fact]
    public void TheVassalMasterBringsAnOrderThatDiamondsPayFor()
    {
        TribeInst vassal = StartHomeWithVassal();
        OrderInst order = OrderManager.Instance.CurOrderList.ToArray().Single();
        Assert.Equal(vassal.ID, order.OrderTribeInstID);
        Assert.Equal(OrderType.Product, order.MyType);
        // The order is carried by the avatar of the vassal's master.
        Avatar carrier = Live<Avatar>().Single(a => a.CurOrderID == order.ID);
        Assert.Equal(vassal.MasterInstID, carrier.MyInst.ID);

        string popup = Run("click UIAvatarIcon(Clone) OnClick", "wait 1", "show");
        Assert.Contains("UILabelName: " + vassal.Name, popup);
        // Maps each wanted product id to its count.
        Dictionary<int, int> wanted = CommonManager.Instance.ConvertStorageListToDict(order.Products);
        // none in store, whichever goods the order's seed (its id) picked
        foreach (int product in wanted.Keys) Tribe.UseStorage(product, Tribe.GetRemainProductStorage(product));
        Dictionary<int, int> missing = Tribe.ShortOfStorage(wanted);
        Assert.NotEmpty(missing);
        // Each product is converted to diamonds separately and then summed, so rounding happens
        // per product; the button must show the same sum.
        int cost = missing.Sum(kv => CommonManager.Instance.ConvertMoneyToDiamond(Bank.ProductDB[kv.Key].Money * kv.Value));
        Assert.Contains("UILabelBtn: " + cost, Run("click UIOrderInfo(Clone) OnClickConfirmOrder", "wait 1", "show"));

        int diamonds = Tribe.Diamond, money = Tribe.Money, friendship = vassal.Friendship;
        // Paying with diamonds takes the cost, pays the money reward and adds one star's
        // friendship.
        Run("click UIDiamondInstead(Clone) OnClickConfirm", "wait 1");
        Assert.Equal(diamonds - cost, Tribe.Diamond);
        Assert.Equal(money + order.Rewards.Single(r => r.ProductID == (int)LocalData.ProductType.Money).Count, Tribe.Money);
        Assert.Equal(friendship + CommonManager.Instance.FriendshipPerStar, vassal.Friendship);
        Assert.Equal(OrderState.Finished, order.MyStatus);
        Run("click UIGetRewardMission(Clone) OnClickClose", "wait 1");
        // Closing the reward popup drops the finished order, the same vassal orders again, and the
        // same avatar carries the new order.
        Assert.Null(OrderInfo.Instance.GetOrderInst(order.ID));
        OrderInst next = OrderManager.Instance.CurOrderList.ToArray().Single();
        Assert.Equal(vassal.ID, next.OrderTribeInstID);
        Assert.Equal(next.ID, carrier.CurOrderID);
    }

    [Fact]
    public void TheOrderBoardOpensFromHomeGrade3AndARejectedOrderGoesAfterItsTime()
    {
        TribeInst vassal = StartHomeWithVassal();
        // base.Run, since the board button is missing below this grade and the local Run would
        // fail on exactly this message.
        Assert.Contains("no active object named BtnOrder", base.Run("click BtnOrder OnClickOrder"));
        // Two upgrades raise the home to the grade that shows the order board.
        Tribe.GetHomeInst().Upgrade(true);
        Tribe.GetHomeInst().Upgrade(true);
        OrderInst order = OrderManager.Instance.CurOrderList[0];
        Avatar carrier = Live<Avatar>().Single(a => a.CurOrderID == order.ID);
        string board = Run("click BtnOrder OnClickOrder", "wait 1", "show");
        Assert.Contains("OrderInfoRoot [UIPopOrderInfo]", board);
        Assert.Contains("UILabelName: " + vassal.Name, board);

        // The slash path picks OrderInfoRoot under the order window.
        Run("click UIOrder(Clone)/OrderInfoRoot OnClickCancelOrder", "wait 1");
        Assert.Equal(OrderState.Rejected, order.MyStatus);
        // Rejecting sends the carrier away, clears its order id and shows the order as a rejected
        // item.
        Assert.True(carrier.IsWalkAway);
        Assert.Equal(0, carrier.CurOrderID);
        Assert.Single(Live<UIOrderItem>(), i => i.MyInst == order && i.name == "RejectItem(Clone)");
        Run("wait 2");
        // Two seconds later the rejected order is still the only order.
        Assert.Same(order, OrderManager.Instance.CurOrderList.ToArray().Single());

        // an hour-old rejection (as after a restart) is dropped at the next tick, and the tribe orders again
        order.RejectTimeOA = DateTime.Now.AddSeconds(-CommonManager.Instance.RejectOrderDeleteTime).ToOADate();
        // Moving the rejection time back by the full delete time makes the next tick drop it, so
        // it goes within 1.5 seconds.
        Run("wait 1.5");
        Assert.Null(OrderInfo.Instance.GetOrderInst(order.ID));
        OrderInst next = OrderManager.Instance.CurOrderList.ToArray().Single();
        Assert.Equal(OrderState.None, next.MyStatus);
        Assert.Single(Live<UIOrderItem>(), i => i.MyInst == next);
        // The new order is shown and carried by an avatar that is not walking away.
        Assert.Single(Live<Avatar>(), a => a.CurOrderID == next.ID && !a.IsWalkAway);
    }

    [Fact]
    public void AnOrderTheStorageCoversIsPaidFromItWithoutDiamonds()
    {
        StartHomeWithVassal();
        OrderInst order = OrderManager.Instance.CurOrderList[0];
        // Adding exactly the wanted counts is enough to make the order achieved.
        foreach (StorageInst p in order.Products) Tribe.AddStorage(p.ProductID, p.Count);
        Assert.True(order.Achieved);
        int diamonds = Tribe.Diamond;
        // Stock before delivery, so each product can be checked to drop by exactly its ordered
        // count.
        var before = order.Products.ToDictionary(p => p.ProductID, p => Tribe.GetRemainProductStorage(p.ProductID));
        Run("click UIAvatarIcon(Clone) OnClick", "wait 1", "click UIOrderInfo(Clone) OnClickConfirmOrder", "wait 1");
        // Full storage means the diamond dialog never opens and no diamonds are taken.
        Assert.Null(GameObject.Find("UIDiamondInstead(Clone)"));
        Assert.Equal(diamonds, Tribe.Diamond);
        Assert.Equal(OrderState.Finished, order.MyStatus);
        foreach (StorageInst p in order.Products) Assert.Equal(before[p.ProductID] - p.Count, Tribe.GetRemainProductStorage(p.ProductID));
    }

    [Fact]
    public void StoreTabsListTheGoodsDiamondsNeedAPaymentAndABuildingGoesToBeBuilt()
    {
        StartHome();
        string tabs = Run("click BtnStore OnClickStore", "wait 1", "show");
        foreach (string tab in new[] { "Treasure", "BuildingProduction", "BuildingFactory", "BuildingWarrior", "BuildingDefense", "Makeup" })
            Assert.Contains("UILabelName: " + tab, tabs);

        string treasure = Run("click BtnCatelog(Clone)#1 OnClickCatelog", "wait 1", "show");
        foreach (LocalData.GoodsData g in Bank.GoodsDB[(int)LocalData.StoreType.Treasure]) Assert.Contains("ItemNameBig: " + g.Name, treasure);
        int diamonds = Tribe.Diamond;
        // 60 diamonds are paid for in money outside the game: without that payment nothing is credited
        Run("click StoreItem(Clone)#1 OnClickBuy", "wait 1");
        // The unpaid purchase leaves diamonds as they were and keeps the store open.
        Assert.Equal(diamonds, Tribe.Diamond);
        Assert.True(Live<UIStoreContentBase>().Single().IsOpened);

        int mine = CommonManager.Instance.MoneyProductionProtoID, buildings = Built(mine), woods = Tribe.Woods;
        Run("click UIContent(Clone) OnClickReturn", "wait 1", "click BtnCatelog(Clone)#2 OnClickCatelog", "wait 1", "click StoreItem(Clone)#2 OnClickBuy", "wait 1");
        Assert.Equal(buildings + 1, Built(mine));
        // The mine's wood price is its ProduceResources entry for woods; buying it takes that much
        // wood and closes the store.
        Assert.Equal(woods - Bank.ProductDB[mine].ProduceResources[(int)LocalData.ProductType.Woods], Tribe.Woods);
        Assert.Empty(Live<UIStoreContentBase>());
    }

    [Fact]
    public void MissingResourcesArePaidWithDiamondsAndTooFewDiamondsLeadToTheDiamondTab()
    {
        StartHome();
        int price = Bank.ProductDB[CommonManager.Instance.MoneyProductionProtoID].ProduceResources[(int)LocalData.ProductType.Woods];
        // Leaves half the price, rounded down, in store; with a price of 7 the tribe keeps 3 and
        // lacks 4.
        Tribe.UseStorage((int)LocalData.ProductType.Woods, Tribe.Woods - price / 2);
        // The diamonds cover only the missing part, valued at the wood's money price.
        int cost = CommonManager.Instance.ConvertMoneyToDiamond(Bank.ProductDB[(int)LocalData.ProductType.Woods].Money * (price - price / 2));
        int diamonds = Tribe.Diamond, buildings = WorldManager.Instance.BuildingList.size;
        string asked = Run("click BtnStore OnClickStore", "wait 1", "click BtnCatelog(Clone)#2 OnClickCatelog", "wait 1", "click StoreItem(Clone)#2 OnClickBuy", "wait 1", "show");
        Assert.Contains("UILabelBtn: " + cost, asked);
        Run("click UIDiamondInstead(Clone) OnClickConfirm", "wait 1");
        Assert.Equal(diamonds - cost, Tribe.Diamond);
        // The wood in store is used up as well, so nothing is left.
        Assert.Equal(0, Tribe.Woods);
        Assert.Equal(buildings + 1, WorldManager.Instance.BuildingList.size);
        // Placing and finishing the mine closes its windows before the next purchase.
        Run("click UIBuildingMove(Clone) OnClickMoveOK", "wait 1", "click UIInBuild(Clone) OnClickFinish", "wait 1");

        // a sawmill (paid in money), with no money and no diamonds
        Tribe.UseDiamond(Tribe.Diamond);
        // With money and diamonds both at zero, the diamond dialog cannot pay for the sawmill.
        Tribe.UseStorage((int)LocalData.ProductType.Money, Tribe.Money);
        string refused = Run("click BtnStore OnClickStore", "wait 1", "click BtnCatelog(Clone)#2 OnClickCatelog", "wait 1", "click StoreItem(Clone)#1 OnClickBuy", "wait 1",
            "click UIDiamondInstead(Clone) OnClickConfirm", "wait 1", "show");
        // The refused purchase adds no building.
        Assert.Equal(buildings + 1, WorldManager.Instance.BuildingList.size);
        Assert.Contains("NotEnoughDiamond", refused);
        // Yes opens the Treasure tab with the 60-diamond pack as its only item.
        Run("click ConfirmDlg(Clone) OnClickYes", "wait 1");
        UIStoreContentBase shop = Live<UIStoreContentBase>().Single();
        Assert.Equal(LocalData.StoreType.Treasure, shop.MyStoreType);
        Assert.Equal(new[] { "diamond_60" }, Live<UIStoreItem>().Select(i => i.MyData.Code));
    }

    [Fact]
    public void AnUnpaidAnswerCreditsNothingAndAPaidOneIsCreditedWhenTheServerReportsTheOrderComplete()
    {
        StartHome();
        Run("click BtnStore OnClickStore", "wait 1", "click BtnCatelog(Clone)#1 OnClickCatelog", "wait 1");
        LocalData.GoodsData diamonds60 = Live<UIStoreItem>().First().MyData;
        // The same keys the store passes to the payment call: product code and price.
        var pay = new Dictionary<string, string> { ["Product_Id"] = diamonds60.Code, ["Product_Price"] = diamonds60.Price.ToString() };
        int diamonds = Tribe.Diamond;
        // With the flag off, the answer is unpaid: the store stays open and nothing is credited.
        AnySDKIAP.payForProduct(pay);
        Assert.True(Live<UIStoreContentBase>().Single().IsOpened);
        Assert.Equal(diamonds, Tribe.Diamond);

        AnySDKIAP.TestPaysAsPaid = true;
        AnySDKIAP.payForProduct(pay);
        // A paid answer only shows the success message and closes the store; diamonds wait for the
        // server.
        Assert.Contains("LableWarningText: SubmitPaySuccess", Run("wait 0.5", "show"));
        Assert.Empty(Live<UIStoreContentBase>());
        Assert.Equal(diamonds, Tribe.Diamond);
        // A completion message for another tribe id is ignored.
        ServerReportsOrderComplete(Tribe.ID + 1, diamonds60.Code);
        Assert.Equal(diamonds, Tribe.Diamond);
        ServerReportsOrderComplete(Tribe.ID, diamonds60.Code);
        // Only the message for this tribe credits the pack's diamonds.
        Assert.Equal(diamonds + diamonds60.Nums, Tribe.Diamond);
    }

    // The game server's push that a payment order for this tribe and product code has completed.
    static void ServerReportsOrderComplete(int tribe, string code)
    {
        var pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_MESSAGE);
        // The fields are written in the order the parser reads them: this leading value, the tribe
        // id, then the product code.
        pkt.Write(1);
        pkt.Write(tribe);
        pkt.Write(code);
        // Moves the read position back to the start of the message data, so the parser reads the
        // fields just written.
        pkt.SetReadOffset(MxNwkPacket._DataPosForMsg);
        // The parser is private, so it is reached through reflection on the dispatcher's instance,
        // with null as its second argument.
        typeof(NetworkDispatcher).GetMethod("OnParseSendPurchaseOrdercomplete", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(NetworkDispatcher.Instance, new object[] { pkt, null });
    }
}
