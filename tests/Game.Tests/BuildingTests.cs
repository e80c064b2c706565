using System;
using System.IO;
using System.Linq;
using CroodsLibs;
using GameStart;
using UnityEngine;
using Xunit;
using static CroodsLibs.LocalData;

// Build (also online), upgrade, move and demolish at home, offline, through the Player's scene and typed commands.
[Collection("Player")]
public class BuildingTests : PlayerTest
{
    /// <summary>
    /// Proto IDs from the data tables that these tests buy, find and click: the money mine,
    /// sawmill, bakery and warrior house.
    /// </summary>
    const int MoneyMine = 131, Sawmill = 132, Bakery = 141, Warrior = 121;
    /// <summary>
    /// Read once after start-up; the online test resets the scenes and logs in again, so it reads
    /// AccountInfo.MyTribe afresh instead of using this field.
    /// </summary>
    readonly TribeInst tribe;

    public BuildingTests()
    {
        Scenes.Start("home", data);
        // The wait lets the scene's start-up run before the tribe is read.
        Run("wait 3");
        tribe = AccountInfo.MyTribe;
    }


    static T[] Shown<T>() where T : Component
    {
        // Only active objects count, so closed windows and hidden buttons are left out, and
        // objects without the component are dropped.
        return UnityEngine.Player.SceneObjects().Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c != null).ToArray();
    }

    // The object as typed: name#n among the active objects of its name.
    static string Typed(Component c)
    {
        // The index is 1-based in the order SceneObjects lists them: the second active object
        // named BuildingFactory(Clone) becomes BuildingFactory(Clone)#2. An inactive object is not
        // in the list, so IndexOf gives -1 and the name ends in #0.
        var same = UnityEngine.Player.SceneObjects().Where(o => o.activeInHierarchy && o.name == c.gameObject.name).ToList();
        return c.gameObject.name + "#" + (same.IndexOf(c.gameObject) + 1);
    }

    /// <summary>
    /// Maps a tribe record to the building on screen by its instance ID.
    /// </summary>
    static Building Of(BuildingInst inst) { return WorldManager.Instance.GetBuildingByInstID(inst.ID); }

    /// <summary>
    /// The highest ID is taken as the most recent; the result is null when the tribe has none of
    /// that proto.
    /// </summary>
    BuildingInst Newest(int proto) { return tribe.FindBuildingInstsByProtoID(proto).OrderBy(b => b.ID).LastOrDefault(); }

    // Opens the store at the building's tab and clicks its item's buy button.
    string Buy(int proto)
    {
        Run("click BtnStore OnClickStore", "wait 1");
        // The store tab is the building's Type from the table, and the item is then matched by its
        // proto ID.
        int tab = LocalDataManager.Instance.DataBank.BuildingDB[proto].Type;
        Run("click " + Typed(Shown<UIStoreCatelog>().First(c => c.MyArg == tab)) + " OnClickCatelog", "wait 1");
        // The screen after the buy is returned so callers can see which popup opened: the move
        // panel, workers busy or diamond instead.
        return Run("click " + Typed(Shown<UIStoreItem>().First(i => i.MyData.TheID == proto)) + " OnClickBuy", "wait 1", "show");
    }

    // Wall-clock timers: the instance's start is moved back as if the seconds had passed.
    static void Elapse(BuildingInst inst, double seconds)
    {
        // OA dates count in days, so seconds are divided by 86400; 10 s moves each start back by
        // about 0.000116 days. Both starts are shifted, so the same call serves construction and
        // upgrade.
        inst.CreateTimeOA -= seconds / 86400;
        inst.StartUpgradeTimeOA -= seconds / 86400;
    }

    [Fact]
    public void BoughtMoneyMineIsPlacedAtTheRowEndBuiltAndFinishedByTime()
    {
        // The row end and the forest's slot are read before buying, because placing the mine
        // shifts the forest.
        int woods = tribe.Woods, end = WorldManager.Instance.MaxBuildingPosition, forest = WorldManager.Instance.MyWoods.MyInst.Position;
        string shown = Buy(MoneyMine);
        BuildingInst inst = Newest(MoneyMine);
        Assert.Equal(woods - LocalDataManager.Instance.DataBank.ProductDB[MoneyMine].ResourceNum1, tribe.Woods);
        Assert.Equal(BuildingInstState.PreBuild, inst.MyState);
        // The new building takes the slot one past the last building and pushes the forest one
        // slot further right.
        Assert.Equal(end + 1, inst.Position);
        Assert.Equal(forest + 1, WorldManager.Instance.MyWoods.MyInst.Position);
        Assert.Contains("UIBuildingMove(Clone) [UIBuildingMove]", shown);

        // Confirming the move turns PreBuild into InBuild and adds the building to the
        // constructions under way.
        shown = Run("click BtnMoveOK OnClickMoveOK", "wait 1", "show");
        Assert.Equal(BuildingInstState.InBuild, inst.MyState);
        Assert.Contains(Of(inst), HomeManager.Instance.CurInBuildList);
        Assert.Contains("UIInBuild(Clone) [UIBuildingInBuild]", shown);

        // Ten seconds back is enough to finish the mine: one wait tick later it is Idle, off the
        // construction list, and announced.
        Elapse(inst, 10);
        shown = Run("wait 1", "show");
        Assert.Equal(BuildingInstState.Idle, inst.MyState);
        Assert.Empty(HomeManager.Instance.CurInBuildList);
        Assert.DoesNotContain("UIInBuild(Clone)", shown);
        Assert.Contains("LableWarningText: Money mineFinishBuild", shown);
        // The finished build brings the tribe to 10 experience.
        Assert.Equal(10, tribe.Exp);
    }

    [Fact]
    public void OnlineThePlacedSawmillIsCreatedOnTheServerWhichChargesItsFinishAtOnce()
    {
        Scenes.Reset();
        server = new ServerStandIn();
        commands = server.ReachHome(data, "builder", "secret", "click BtnNew OnClickRegister");
        TribeInst my = AccountInfo.MyTribe;
        int sawmills = my.FindBuildingInstsByProtoID(Sawmill).Length, diamonds = my.Diamond;
        Buy(Sawmill);
        // Until the server answers, the only sawmill with a local record is the one just bought.
        Building sawmill = Of(my.FindBuildingInstsByProtoID(Sawmill).Single(b => b.IsLocal));
        Run("click BtnMoveOK OnClickMoveOK");
        // the server's reply joins its instance to the building on screen
        Until(() => !sawmill.MyInst.IsLocal);
        // The price is read after the server's record has joined, from its remaining build time,
        // and is charged by the Finish click.
        int price = CommonManager.Instance.ConvertTimeToDiamond(sawmill.MyInst.RemainBuildTime);
        Run("click UIInBuild(Clone) OnClickFinish", "wait 1");
        Run("click " + Typed(sawmill) + " OnClick", "wait 1");
        Assert.Single(Shown<UIBuildingPopMenu>());
        int id = sawmill.InstID;

        Scenes.Reset();
        // Logging in again from another data folder shows only what the server kept: the diamonds
        // charged and the sawmill Idle under the same ID.
        commands = server.ReachHome(Path.Combine(data, "again"), "builder", "secret", "click BtnStart OnClickLogin");
        Assert.Equal(diamonds - price, AccountInfo.MyTribe.Diamond);
        Assert.Contains(AccountInfo.MyTribe.FindBuildingInstsByProtoID(Sawmill), b => b.ID == id && b.MyState == BuildingInstState.Idle);
        Assert.Equal(sawmills + 1, AccountInfo.MyTribe.FindBuildingInstsByProtoID(Sawmill).Length);
    }

    [Fact]
    public void HomeIsUpgradedWithMoneyAndFinishesByTimeRaisingTheBuildingCounts()
    {
        BuildingInst home = WorldManager.Instance.MyHome.MyInst;
        int money = tribe.Money;
        // The home's upgrade panel shows the next grade, 2, and a money price of 100, which is
        // charged when DoUpgrade is clicked.
        string shown = Run("click BuildingHome(Clone) OnClick", "wait 1", "click BtnUpgrade OnClickUpgrade", "wait 1", "show");
        Assert.Contains("UIBuildingInfoUpgrade(Clone) [UIBuildingInfo]", shown);
        Assert.Contains("UILableNextGrade: 2", shown);
        Assert.Contains("UILabelUpgradeBtn: 100", shown);

        shown = Run("click BtnUpgrade OnClickDoUpgrade", "wait 1", "show");
        Assert.Equal(money - 100, tribe.Money);
        Assert.Equal(BuildingInstState.Upgrade, home.MyState);
        Assert.Contains("UIBuildingUpgrading(Clone) [UIBuildingUpgrading]", shown);
        // The bakery limit stays at 1 while the upgrade runs and rises only when it finishes.
        Assert.Equal(1, HomeManager.Instance.GetMaxBuildingCount(Bakery));

        Elapse(home, 10);
        shown = Run("wait 1", "show");
        Assert.Equal(2, home.Grade);
        Assert.Equal(BuildingInstState.Idle, home.MyState);
        Assert.Contains("LableWarningText: HomeBuildingUpgrade", shown);
        Assert.DoesNotContain("UIBuildingUpgrading(Clone)", shown);
        Assert.Equal(2, HomeManager.Instance.GetMaxBuildingCount(Bakery));
    }

    [Fact]
    public void WarriorHouseSwapsWithItsLeftNeighbourAndTheDemolishedBakeryClosesItsGap()
    {
        BuildingInst warrior = Newest(Warrior), bakery = Newest(Bakery);
        int wpos = warrior.Position, bpos = bakery.Position;
        // Moving left swaps the warrior house with the bakery beside it, so each takes the other's
        // position.
        Run("click BuildingWarrior(Clone) OnClick", "wait 1", "click BtnMove OnClickMove", "wait 1", "click BtnMoveLeft OnClickMoveLeft", "wait 1");
        Assert.Equal(bpos, warrior.Position);
        Assert.Equal(wpos, bakery.Position);
        Assert.Contains("UIBuildingMove(Clone)", Run("show"));
        Assert.DoesNotContain("UIBuildingMove(Clone)", Run("click BtnMoveOK OnClickMoveOK", "wait 1", "show"));

        // Positions of every building right of the warrior's old slot, where the bakery now
        // stands, kept so that each can be checked to move one slot left once the bakery is gone.
        var after = tribe.BuildingInstList.Where(b => b.Position > wpos).ToDictionary(b => b, b => b.Position);
        // The bakery's object is the one named BuildingFactory(Clone); destroying it removes both
        // the record and the object.
        string shown = Run("click BuildingFactory(Clone) OnClick", "wait 1", "click UIBuildingPopMenu(Clone) OnClickDestroy", "wait 1", "show");
        Assert.Empty(tribe.FindBuildingInstsByProtoID(Bakery));
        Assert.Null(BuildingInfo.Instance.GetBuildingInst(bakery.ID));
        Assert.DoesNotContain("BuildingFactory(Clone)", shown);
        Assert.All(after, kv => Assert.Equal(kv.Value - 1, kv.Key.Position));
        Assert.Equal(bpos, warrior.Position);
    }

    [Fact]
    public void StoreItemIsLockedByBuildingCountAndHomeGradeUntilTheHomeIsUpgraded()
    {
        // The tribe already has one bakery and the home grade allows one, so the item is locked
        // with MaxCount, shows 1/1, and the purchase adds nothing.
        Buy(Bakery);
        UIStoreItem bakery = Shown<UIStoreItem>().Single(i => i.MyData.TheID == Bakery);
        Assert.False(bakery.Enable);
        Assert.Equal("1/1", bakery.LableLimitFrequency.text);
        Assert.Equal("MaxCount", bakery.LockRoot.GetComponentInChildren<UILockItem>().GetComponentInChildren<UILabel>().text);
        Assert.Single(tribe.FindBuildingInstsByProtoID(Bakery));
        Run("click BtnReturn OnClickReturn", "wait 1");

        // Every building of the tables needs home grade 1: the sawmill needs grade 2 for this run.
        LocalDataManager.Instance.DataBank.ProductDB[Sawmill].BuildingGrade = 2;
        Buy(Sawmill);
        UIStoreItem sawmill = Shown<UIStoreItem>().Single(i => i.MyData.TheID == Sawmill);
        Assert.False(sawmill.Enable);
        Assert.Equal("NeedBuildinGradeStore", sawmill.LockRoot.GetComponentInChildren<UILockItem>().GetComponentInChildren<UILabel>().text);
        Assert.Single(tribe.FindBuildingInstsByProtoID(Sawmill));

        // The home upgrade is applied directly; within a wait tick the store unlocks both items
        // and the bakery limit rises to 2, shown as a colour-tagged 1/2.
        WorldManager.Instance.MyHome.MyInst.Upgrade(true);
        Run("wait 1");
        Assert.True(sawmill.Enable);
        Assert.True(bakery.Enable);
        Assert.Equal("[00ff00]1[-]/2", bakery.LableLimitFrequency.text);
        Assert.Null(bakery.LockRoot.GetComponentInChildren<UILockItem>());
    }

    [Fact]
    public void OnlyOneConstructionOrUpgradeAtATimeAndTheBusyWorkersFinishForDiamonds()
    {
        // The mine is left under construction, so the workers are busy; diamonds are spent to zero
        // so the refusal is seen first.
        Buy(MoneyMine);
        Run("click BtnMoveOK OnClickMoveOK", "wait 1");
        BuildingInst mine = Newest(MoneyMine);
        int diamonds = tribe.Diamond;
        tribe.UseDiamond(diamonds);
        // Buying now opens the workers-busy popup instead of the move panel, and no sawmill is
        // added.
        string shown = Buy(Sawmill);
        Assert.Contains("UIWorkersBusy(Clone) [UIWorkersBusy]", shown);
        Assert.Single(tribe.FindBuildingInstsByProtoID(Sawmill));
        shown = Run("click BtnConfirm OnClickConfirm", "wait 1", "show");
        Assert.Contains("LableTitle: NotEnoughDiamond", shown);
        Assert.Equal(BuildingInstState.InBuild, mine.MyState);

        // With the diamonds back, the same popup offered for the home upgrade finishes the mine
        // for its remaining-time price, and then the upgrade starts.
        tribe.AddDiamond(diamonds);
        Run("click BtnClose OnClickClose", "wait 1");
        shown = Run("click BuildingHome(Clone) OnClick", "wait 1", "click BtnUpgrade OnClickUpgrade", "wait 1", "click BtnUpgrade OnClickDoUpgrade", "wait 1", "show");
        Assert.Contains("UIWorkersBusy(Clone) [UIWorkersBusy]", shown);
        Assert.Equal(1, WorldManager.Instance.MyHome.MyInst.Grade);
        int price = CommonManager.Instance.ConvertTimeToDiamond(mine.RemainBuildTime);
        Run("click BtnConfirm OnClickConfirm", "wait 1");
        Assert.Equal(BuildingInstState.Idle, mine.MyState);
        Assert.Equal(diamonds - price, tribe.Diamond);
        Assert.Equal(BuildingInstState.Upgrade, WorldManager.Instance.MyHome.MyInst.MyState);
    }

    [Fact]
    public void ShortStorageIsPaidWithDiamondsUnlessTheyAreTooFew()
    {
        // Money is left at 50 below the sawmill's price of 100 and diamonds at zero, so the
        // shortfall of 50 is offered in diamonds but cannot be paid.
        tribe.UseMoney(tribe.Money - 50);
        int diamonds = tribe.Diamond;
        tribe.UseDiamond(diamonds);
        string shown = Buy(Sawmill);
        Assert.Contains("UIDiamondInstead(Clone) [UIDiamondInstead]", shown);
        Assert.Contains("UILabelNums: 50", shown);
        shown = Run("click UIDiamondInstead(Clone)/BtnClick OnClickConfirm", "wait 1", "show");
        Assert.Contains("LableTitle: NotEnoughDiamond", shown);
        Assert.Single(tribe.FindBuildingInstsByProtoID(Sawmill));
        Assert.Equal(50, tribe.Money);

        tribe.AddDiamond(diamonds);
        Run("click BtnClose OnClickClose", "wait 1");
        // With the diamonds restored, the shortfall of 50 money costs 1 diamond; the other 50
        // money is spent too, leaving 0.
        shown = Buy(Sawmill);
        Assert.Contains("UILabelBtn: 1", shown);
        Run("click UIDiamondInstead(Clone)/BtnClick OnClickConfirm", "wait 1");
        Assert.Equal(BuildingInstState.PreBuild, Newest(Sawmill).MyState);
        Assert.Equal(0, tribe.Money);
        Assert.Equal(diamonds - 1, tribe.Diamond);

        // The sawmill is finished at once so that busy workers do not block the home upgrade; with
        // no money left, that price is also offered in diamonds, here for 1.
        Run("click BtnMoveOK OnClickMoveOK", "wait 1");
        Run("click UIInBuild(Clone) OnClickFinish", "wait 1");
        shown = Run("click BuildingHome(Clone) OnClick", "wait 1", "click BtnUpgrade OnClickUpgrade", "wait 1", "click BtnUpgrade OnClickDoUpgrade", "wait 1", "show");
        Assert.Contains("UIDiamondInstead(Clone) [UIDiamondInstead]", shown);
        diamonds = tribe.Diamond;
        Run("click UIDiamondInstead(Clone)/BtnClick OnClickConfirm", "wait 1");
        Assert.Equal(BuildingInstState.Upgrade, WorldManager.Instance.MyHome.MyInst.MyState);
        Assert.Equal(diamonds - 1, tribe.Diamond);
    }

    [Fact]
    public void ConstructionIsSkippedForDiamondsOrCancelledForItsCost()
    {
        int diamonds = tribe.Diamond, money = tribe.Money;
        Buy(MoneyMine);
        Run("click BtnMoveOK OnClickMoveOK", "wait 1");
        BuildingInst mine = Newest(MoneyMine);
        // The skip price comes from the remaining build time and is read before the click, so the
        // time is the same one that is charged.
        int price = CommonManager.Instance.ConvertTimeToDiamond(mine.RemainBuildTime);
        Run("click UIInBuild(Clone) OnClickFinish", "wait 1");
        Assert.Equal(BuildingInstState.Idle, mine.MyState);
        Assert.Equal(diamonds - price, tribe.Diamond);

        Buy(Sawmill);
        Run("click BtnMoveOK OnClickMoveOK", "wait 1");
        BuildingInst sawmill = Newest(Sawmill);
        // By the time construction starts, the sawmill has cost 100 money.
        Assert.Equal(money - 100, tribe.Money);
        string shown = Run("click " + Typed(Of(sawmill)) + " OnClick", "wait 1", "show");
        Assert.Contains("UILabelMove: Cancel", shown);
        Assert.Contains("UILabelUpgradeBtn: Skip", shown);
        // Cancelling drops the record, refunds the 100 and empties the construction list; the
        // sawmill from start-up stays.
        Run("click BtnMove OnClickCancelBuild", "wait 1");
        Assert.Null(BuildingInfo.Instance.GetBuildingInst(sawmill.ID));
        Assert.Single(tribe.FindBuildingInstsByProtoID(Sawmill));
        Assert.Equal(money, tribe.Money);
        Assert.Empty(HomeManager.Instance.CurInBuildList);
    }

    [Fact]
    public void UpgradeIsSkippedOrPaidWholeInDiamonds()
    {
        BuildingInst home = WorldManager.Instance.MyHome.MyInst, sawmill = Newest(Sawmill);
        Run("click BuildingHome(Clone) OnClick", "wait 1", "click BtnUpgrade OnClickUpgrade", "wait 1", "click BtnUpgrade OnClickDoUpgrade", "wait 1");
        // The price of skipping the home upgrade comes from its remaining upgrade time, read just
        // before the Finish click.
        int diamonds = tribe.Diamond, price = CommonManager.Instance.ConvertTimeToDiamond(home.RemainUpgradeTime);
        Run("click UIBuildingUpgrading(Clone) OnClickFinish", "wait 1");
        Assert.Equal(2, home.Grade);
        Assert.Equal(diamonds - price, tribe.Diamond);

        int money = tribe.Money;
        diamonds = tribe.Diamond;
        string shown = Run("click " + Typed(Of(sawmill)) + " OnClick", "wait 1", "click BtnUpgrade OnClickUpgrade", "wait 1", "show");
        // The sawmill's upgrade can be paid wholly in diamonds, here 2, leaving money untouched.
        Assert.Contains("UILabelDiamonds: 2", shown);
        // Too few diamonds: the popup gives way to the dialog, and closing the dialog brings it back.
        tribe.UseDiamond(diamonds);
        shown = Run("click UIBuildingInfoUpgrade(Clone) OnClickDoUpgradeByDiamonds", "wait 1", "show");
        Assert.Contains("LableTitle: NotEnoughDiamond", shown);
        Assert.Empty(Shown<UIBuildingInfo>());
        Run("click BtnClose OnClickClose", "wait 1");
        Assert.Single(Shown<UIBuildingInfo>());
        tribe.AddDiamond(diamonds);
        Run("click UIBuildingInfoUpgrade(Clone) OnClickDoUpgradeByDiamonds", "wait 1");
        Assert.Equal(2, sawmill.Grade);
        Assert.Equal(BuildingInstState.Idle, sawmill.MyState);
        Assert.Equal(diamonds - 2, tribe.Diamond);
        Assert.Equal(money, tribe.Money);
    }

    [Fact]
    public void UpgradeIsRefusedAboveTheHomeGradeAndWhileTheFactoryProduces()
    {
        BuildingInst sawmill = Newest(Sawmill);
        int money = tribe.Money;
        // The sawmill is already at the home's grade, so its panel hides the upgrade part, and a
        // forced DoUpgrade fails without charging.
        string shown = Run("click " + Typed(Of(sawmill)) + " OnClick", "wait 1", "click BtnUpgrade OnClickUpgrade", "wait 1", "show");
        Assert.Contains("UILabelBottomTips: PleaseUpgradeBuildingToGrade", shown);
        Assert.False(Shown<UIBuildingInfo>().Single().UpgradeRoot.activeSelf);
        shown = Run("click BtnUpgrade OnClickDoUpgrade", "wait 1", "show");
        Assert.Contains("LableWarningText: UpgradeFailed", shown);
        Assert.Equal(1, sawmill.Grade);
        Assert.Equal(money, tribe.Money);

        // Setting a product puts the bakery to work; the upgrade of a producing factory is refused
        // and the bakery stays Idle.
        Newest(Bakery).ChangeProductID(1401);
        shown = Run("click BuildingFactory(Clone) OnClick", "wait 1", "click BtnUpgrade OnClickUpgrade", "wait 1", "click BtnUpgrade OnClickDoUpgrade", "wait 1", "show");
        Assert.Contains("LableTitle: CanNotUpgrade", shown);
        Assert.Equal(BuildingInstState.Idle, Newest(Bakery).MyState);
    }

    [Fact]
    public void MoveNeedsASwappableNeighbourAndIsNotOfferedForHomeOrGate()
    {
        Run("click BuildingHome(Clone) OnClick", "wait 1");
        // The home's pop menu hides the Move button.
        Assert.False(Shown<UIBuildingPopMenu>().Single().UIBtnMove.gameObject.activeSelf);

        BuildingInst store = Newest(CommonManager.Instance.StoreProtoID);
        int pos = store.Position;
        // The store stands just right of the home, which cannot be swapped, so BtnMoveLeft is
        // absent and the command reports it. While the move is open, clicking the building opens
        // no pop menu.
        Run("click " + Typed(Of(store)) + " OnClick", "wait 1", "click BtnMove OnClickMove", "wait 1");
        Assert.Equal(WorldManager.Instance.MyHome.MyInst.Position, pos - 1);
        Assert.Contains("no active object named BtnMoveLeft", Run("click BtnMoveLeft OnClickMoveLeft", "wait 1"));
        Assert.Equal(pos, store.Position);
        Assert.Empty(Shown<UIBuildingPopMenu>());
        Run("click " + Typed(Of(store)) + " OnClick", "wait 1");
        Assert.Empty(Shown<UIBuildingPopMenu>());
        Run("click BtnMoveOK OnClickMoveOK", "wait 1");

        // The rightmost building has no right neighbour, so only the left move button is shown.
        BuildingInst last = tribe.BuildingInstList.OrderBy(b => b.Position).Last();
        Run("click " + Typed(Of(last)) + " OnClick", "wait 1", "click BtnMove OnClickMove", "wait 1");
        Assert.Contains("no active object named BtnMoveRight", Run("click BtnMoveRight OnClickMoveRight", "wait 1"));
        Assert.NotNull(GameObject.Find("BtnMoveLeft"));
    }
}
