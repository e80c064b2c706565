/*
 * Offline home production is exercised here: gathering a mine's money and a vassal's tribute, the
 * bakery queue, the farm plot, fishing, and the handling of full stores. Each test's constructor
 * starts the home scene in a fresh data folder and keeps the player's tribe. The test then types
 * UI commands through Run and checks both game state and the text that "show" prints. Passing time
 * is faked by setting a start-time field to Ago(seconds) and then waiting frames so the game's
 * update sees the elapsed time. The last test goes online through ServerStandIn and logs in a
 * second time to confirm the server kept the plot and the harvest. The "Player" collection keeps
 * these tests from running in parallel with others in that collection.
 */
using System;
using System.IO;
using System.Linq;
using CroodsLibs;
using GameStart;
using UnityEngine;
using Xunit;
using static CroodsLibs.LocalData;

// Gathering products and tribute, the factory, the farm and fishing at home, offline, through the Player's
// scene and typed commands. Time the game reads off the clock is passed by moving the instance's start time back.
[Collection("Player")]
public class ProductionTests : PlayerTest
{
    /// <summary>
    /// These IDs also form UI object names, such as "FactoryItem_1401" and
    /// "BtnProduct_&lt;instance&gt;_4", which the commands click.
    /// </summary>
    const int Money = 4, Woods = 5, MoneyMine = 131, Bakery = 141, Bread = 1401, Wheat = 2101, Carrot = 2102, Carp = 2201;
    /// <summary>
    /// Read once after the scene loads, so tests that reload the scene use AccountInfo.MyTribe
    /// instead.
    /// </summary>
    readonly TribeInst tribe;

    /// <summary>
    /// The base constructor has already reset the game. The three-second wait lets the home scene
    /// finish loading before MyTribe is read.
    /// </summary>
    public ProductionTests()
    {
        Scenes.Start("home", data);
        Run("wait 3");
        tribe = AccountInfo.MyTribe;
    }


    /// <summary>
    /// Returns the first active scene object's T component, or null when none is active. Tests use
    /// the null result to check that a float or dialog has gone.
    /// </summary>
    static T Shown<T>() where T : Component
    {
        return UnityEngine.Player.SceneObjects().Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    /// <summary>
    /// CurDateTimeOA counts in days, so seconds are divided by 86400. For example, Ago(3600) is the
    /// current value minus 0.041666… days.
    /// </summary>
    static double Ago(double seconds) { return CommonManager.Instance.CurDateTimeOA - seconds / 86400; }

    /// <summary>
    /// The first farm block; the second is clicked as "FarmBlock(Clone)#2".
    /// </summary>
    static FarmBlock Plot { get { return WorldManager.Instance.FarmList[0]; } }

    BuildingInst Mine { get { return tribe.FindBuildingInstsByProtoID(MoneyMine)[0]; } }

    /// <summary>
    /// Sums the product over every store building. It reads AccountInfo.MyTribe each time, so it
    /// still works after the online test logs in again.
    /// </summary>
    static int Stored(int product) { return AccountInfo.MyTribe.FindBuildingInstsByProtoID(CommonManager.Instance.StoreProtoID).Sum(b => b.GetStorageByProductID(product)); }

    // Fills the general store up to its capacity.
    void FillStore() { tribe.AddStorage(Bread, tribe.MaxStorage - tribe.CurStorage); }

    [Fact]
    public void MoneyTheMineMadeIsGatheredIntoTheTribe()
    {
        // Backdating the mine by 60 seconds makes it produce; the range up to 70 leaves room for
        // the frames that the four-second wait adds.
        Mine.StartWorkTimeOA = Ago(60);
        Run("wait 4");
        int made = Mine.GetStorageByProductID(Money), money = tribe.Money;
        string item = "BtnProduct_" + Mine.ID + "_" + Money;
        Assert.InRange(made, 60, 70);
        Assert.Contains(item + " [BuildingProductItem]\n      LableCurNum: " + made, Run("show"));

        string shown = Run("click " + item + " OnClick", "show");
        // Gathering moves the whole stored amount into the tribe and empties the mine.
        Assert.Equal(money + made, tribe.Money);
        Assert.Equal(0, Mine.GetStorageByProductID(Money));
        Assert.Contains("EffectFlyingMoney(Clone) [EffectBase]", shown);
        Assert.Contains("UILabelName: Money\n      UILabelCount: +" + made, shown);
        Assert.DoesNotContain(item, Run("wait 1", "show"));
    }

    [Fact]
    public void TributeOfTheVassalIsCarriedHomeAndGathered()
    {
        // River Clan becomes a vassal by task 1's win; an hour later 62.5 woods an hour are due.
        TaskInfo.Instance.FinishTask(tribe.ID, 1, 3, 0);
        TribeInst vassal = tribe.FindChildTribeInstByProtoID(2);
        vassal.LastGatherTimeOA = Ago(3600);
        // Fifteen seconds of frames give the vassal's carrier time to bring the tribute home and
        // show its item.
        Run("wait 15");
        Avatar carrier = UnityEngine.Player.SceneObjects().Select(o => o.GetComponent<Avatar>()).First(a => a != null && a.MyInst.TribeInstID == vassal.ID);
        string item = "BtnProduct_" + carrier.InstID + "_" + Woods;
        // The label shows 62, the whole part of the 62.5 due.
        Assert.Contains(item + " [BuildingProductItem]\n      LableCurNum: 62", Run("show"));

        int woods = tribe.Woods;
        string shown = Run("click " + item + " OnClick", "wait 0.5", "show");
        Assert.Equal(woods + 62, tribe.Woods);
        Assert.Equal(0, vassal.GetCurrentTribute());
        Assert.Contains("UILabelName: Woods\n      UILabelCount: +62", shown);
        Assert.DoesNotContain(item, shown);
    }

    [Fact]
    public void BakeryQueuesBreadFinishesItByTimeAndNowWithDiamondsAndDropsAQueuedLoaf()
    {
        BuildingFactory bakery = (BuildingFactory)WorldManager.Instance.FindBuildingsByID(Bakery)[0];
        int money = tribe.Money, diamonds = tribe.Diamond;
        Run("click EmptyItem(Clone) OnClick", "wait 1");
        // Each produce click queues one loaf. Two clicks take 40 money and fill both queue slots,
        // so a third click warns NoMoreQueue.
        string shown = Run("click FactoryItem_1401 OnClickFactoryProduce", "click FactoryItem_1401 OnClickFactoryProduce", "wait 1", "show");
        Assert.Equal(money - 40, tribe.Money);
        Assert.Equal(Bread, bakery.ProductID);
        Assert.Contains("UIInWork(Clone) [UIBuildingInWork]", shown);
        Assert.Contains("UILabelCount: x2", shown);
        Assert.Contains("LableWarningText: NoMoreQueue", Run("click FactoryItem_1401 OnClickFactoryProduce", "wait 1", "show"));

        // Ten seconds backdated finishes one loaf into storage, and the second stays queued, so
        // the count reads x1.
        bakery.MyInst.StartWorkTimeOA = Ago(10);
        shown = Run("wait 1", "show");
        Assert.Equal(1, bakery.MyInst.GetStorageByProductID(Bread));
        Assert.Contains("BtnProduct_" + bakery.InstID + "_1401 [BuildingProductItem]", shown);
        Assert.Contains("UILabelCount: x1", shown);

        // Queuing a loaf and removing it with minus leaves the money where it was after the first
        // two loaves.
        Run("click FactoryItem_1401 OnClickFactoryProduce", "wait 1", "click WorkingItem(Clone) OnClickMinus", "wait 1");
        Assert.Equal(money - 40, tribe.Money);
        // Finishing now costs the diamonds for ten seconds, stores the queued loaf, empties the
        // queue and closes the factory dialog.
        shown = Run("click BtnFinish OnClickFinishProduceImmediately", "wait 1", "show");
        Assert.Equal(2, bakery.MyInst.GetStorageByProductID(Bread));
        Assert.Equal(diamonds - CommonManager.Instance.ConvertTimeToDiamond(10), tribe.Diamond);
        Assert.Empty(bakery.MyInst.ProductQueueList);
        Assert.Contains("LableWarningText: BakeryFinishProdce", shown);
        Assert.DoesNotContain("UIFactory(Clone)", shown);
    }

    [Fact]
    public void AThirdQueueSlotIsBoughtWithDiamondsUnlessTheyAreTooFew()
    {
        BuildingFactory bakery = (BuildingFactory)WorldManager.Instance.FindBuildingsByID(Bakery)[0];
        // The price is read before buying, because it may depend on the queue size that the
        // purchase changes.
        int diamonds = tribe.Diamond, price = bakery.GetNewQueueNumDiamonds();
        Run("click EmptyItem(Clone) OnClick", "wait 1", "click FactoryItem_1401 OnClickFactoryProduce", "click FactoryItem_1401 OnClickFactoryProduce", "wait 1");
        Run("click BtnQueueAddNum OnClickAddQueueNum", "wait 1");
        Assert.Equal(diamonds - price, tribe.Diamond);
        Assert.Contains("UILabelCount: x3", Run("click FactoryItem_1401 OnClickFactoryProduce", "wait 1", "show"));

        // With every diamond spent, the purchase is refused and QueueNum stays at the 3 already
        // bought.
        tribe.UseDiamond(tribe.Diamond);
        Assert.Contains("LableTitle: NotEnoughDiamond", Run("click BtnQueueAddNum OnClickAddQueueNum", "wait 1", "show"));
        Assert.Equal(3, bakery.MyInst.QueueNum);
    }

    [Fact]
    public void PlotIsWeededSeededGrownByTimeAndNowAndHarvestedIntoStorage()
    {
        int money = tribe.Money, diamonds = tribe.Diamond;
        // The first weeding costs 100 money, as the dialog shows.
        Assert.Contains("UIFarmWeeds(Clone) [UIFarmBlockWeeds]\n    UILabelDiamonds: 100", Run("click FarmBlock(Clone) OnClick", "wait 1", "show"));
        Run("click UIFarmWeeds(Clone) OnClickWeeds", "wait 1");
        Assert.Equal(money - 100, tribe.Money);
        Assert.Equal(FarmBlockState.Waiting, Plot.MyInst.MyState);

        // Round 0 ripens the wheat by time and spends no diamonds, and round 1 finishes it with
        // diamonds. The diamond check therefore expects round × ConvertTimeToDiamond(10). Each
        // harvest stores 5 wheat, so the total is 5 and then 10.
        for (int round = 0; round < 2; round++)
        {
            string shown = Run("click FarmBlock(Clone) OnClick", "wait 1", "show");
            Assert.Contains("Product_2101 [UIFarmProductItem]", shown);
            Run("drag Product_2101 FarmBlock(Clone)", "wait 1");
            Assert.Equal(FarmBlockState.Growing, Plot.MyInst.MyState);
            Assert.Equal(Wheat, Plot.MyInst.ProductID);
            Assert.Contains("UIFarmInGrowth(Clone) [UIFarmBlockInGrowth]", Run("click FarmBlock(Clone) OnClick", "wait 1", "show"));
            if (round == 0)
            {
                Plot.MyInst.StartGrowingTimeOA = Ago(10);
                Run("wait 1.5");
            }
            else
                Run("click BtnFinish OnClickFinish", "wait 1");
            Assert.Equal(FarmBlockState.GrowUp, Plot.MyInst.MyState);
            Assert.Equal(diamonds - round * CommonManager.Instance.ConvertTimeToDiamond(10), tribe.Diamond);

            Assert.Contains("UIFarmGatherItem(Clone) [UIFarmItem]", Run("click FarmBlock(Clone) OnClick", "wait 1", "show"));
            Run("drag UIFarmGatherItem(Clone) FarmBlock(Clone)", "wait 1");
            Assert.Equal(FarmBlockState.Waiting, Plot.MyInst.MyState);
            Assert.Equal(5 * (round + 1), Stored(Wheat));
        }
    }

    // Casts the float from the pool's menu (home grade 10, as nine upgrades leave it) and waits for a fish to bite.
    void CastUntilBite()
    {
        // Grade 10 is set directly, since the pool's float needs it.
        WorldManager.Instance.MyHome.MyInst.Grade = 10;
        Assert.Contains("Floats_0 [FloatsItem]", Run("click MyPool OnClick", "wait 1", "show"));
        Run("click Floats_0 OnClick");
        Floats bait = Shown<Floats>();
        // Polls up to 100 waits of 0.1 s, about ten seconds, for the float to reach Bite.
        for (int i = 0; i < 100 && bait.CurStep != Floats.FloatStep.Bite; i++) Run("wait 0.1");
        Assert.Equal(Floats.FloatStep.Bite, bait.CurStep);
    }

    [Fact]
    public void FishBitesIsPulledUpAndStored()
    {
        CastUntilBite();
        string shown = Run("click BtnPullUp OnClickPullUpFloat", "wait 2", "show");
        Assert.Contains("PoolComfirm(Clone) [PoolComformDlg]\n    LableTitle: Carp", shown);
        // One fewer than the 3 that AnEmptyPullAndAMissedBiteBringUpNoFish still finds after pulls
        // that catch nothing.
        Assert.Equal(2, HomeManager.Instance.MyPool.FishNum);
        Run("click PoolComfirm(Clone) OnBtnYes", "wait 1");
        Assert.Equal(1, Stored(Carp));
        Assert.Null(Shown<Floats>());
        Assert.Null(Shown<PoolComformDlg>());
    }

    [Fact]
    public void FullStoresOpenTheWarehouseDialogKeepWhatDidNotFitAndPauseTheBakery()
    {
        // The money store takes 10 of what the mine made; the rest stays on a "Full" item and the dialog leads to the store.
        TaskInfo.Instance.FinishTask(tribe.ID, 1, 3, 0);
        TribeInst vassal = tribe.FindChildTribeInstByProtoID(2);
        // Leaves exactly 10 money of room, so gathering stores 10 and leaves made − 10 in the
        // mine.
        tribe.AddMoney(tribe.MaxMoney - tribe.Money - 10);
        // With the woods store full, the vassal's tribute cannot be taken in.
        tribe.AddWoods(tribe.MaxWoods - tribe.Woods);
        vassal.LastGatherTimeOA = Ago(3600);
        Mine.StartWorkTimeOA = Ago(60);
        Run("wait 15");
        int made = Mine.GetStorageByProductID(Money);
        string item = "BtnProduct_" + Mine.ID + "_" + Money;
        string shown = Run("click " + item + " OnClick", "wait 1", "show");
        Assert.Equal(tribe.MaxMoney, tribe.Money);
        Assert.Equal(made - 10, Mine.GetStorageByProductID(Money));
        Assert.Contains("LableTitle: WarehouseIsFull", shown);
        // The item's sprite name ending in "Full" marks money left behind.
        Assert.EndsWith("Full", GameObject.Find(item).GetComponent<BuildingProductItem>().UISpriteBG.spriteName);
        Assert.Contains("UILabelName: Money store", Run("click ConfirmDlg(Clone) OnClickYes", "wait 1", "show"));

        // The woods store is full: the tribute stays due.
        Avatar carrier = UnityEngine.Player.SceneObjects().Select(o => o.GetComponent<Avatar>()).First(a => a != null && a.MyInst.TribeInstID == vassal.ID);
        Assert.Contains("LableWarningText: WarehouseIsFull", Run("click BtnProduct_" + carrier.InstID + "_5 OnClick", "wait 0.5", "show"));
        // The refused tribute stays due at 62.
        Assert.Equal(62, vassal.GetCurrentTribute());

        // A full general store leaves the ripe wheat on its plot and the landed carp in its dialog.
        FillStore();
        // Weeding costs money, so the general store being full does not stop it; the plot is then
        // seeded with wheat.
        Run("click WorldLayer1 OnClick", "click FarmBlock(Clone) OnClick", "wait 1", "click UIFarmWeeds(Clone) OnClickWeeds", "wait 1",
            "click FarmBlock(Clone) OnClick", "wait 1", "drag Product_2101 FarmBlock(Clone)", "wait 1");
        Plot.MyInst.StartGrowingTimeOA = Ago(10);
        shown = Run("wait 1.5", "click FarmBlock(Clone) OnClick", "wait 1", "drag UIFarmGatherItem(Clone) FarmBlock(Clone)", "wait 1", "show");
        Assert.Contains("LableTitle: WarehouseIsFull", shown);
        // The harvest is refused, so the plot stays ripe.
        Assert.Equal(FarmBlockState.GrowUp, Plot.MyInst.MyState);
        Run("click ConfirmDlg(Clone) OnClickNo", "wait 1");
        CastUntilBite();
        shown = Run("click BtnPullUp OnClickPullUpFloat", "wait 2", "click PoolComfirm(Clone) OnBtnYes", "wait 1", "show");
        Assert.Contains("LableTitle: WarehouseIsFull", shown);
        Assert.Contains("PoolComfirm(Clone) [PoolComformDlg]", shown);
        // The carp stays in its dialog and nothing reaches storage.
        Assert.Equal(0, Stored(Carp));

        // A bakery with no room pauses: its queued loaf is not finished by time.
        BuildingFactory bakery = (BuildingFactory)WorldManager.Instance.FindBuildingsByID(Bakery)[0];
        // Both the warehouse dialog and the catch dialog must be dismissed before the bakery can
        // be clicked.
        Run("click ConfirmDlg(Clone) OnClickNo", "click PoolComfirm(Clone) OnBtnNo", "wait 1");
        Run("click EmptyItem(Clone) OnClick", "wait 1", "click FactoryItem_1401 OnClickFactoryProduce", "wait 1");
        // Fills the bakery's own storage so the finished loaf has no room.
        bakery.MyInst.AddStorage(Bread, bakery.MyInst.MaxStorage);
        bakery.MyInst.StartWorkTimeOA = Ago(10);
        Run("wait 1");
        // The backdated loaf is not finished, so it stays queued and storage stays at its maximum.
        Assert.Single(bakery.MyInst.ProductQueueList);
        Assert.Equal(bakery.MyInst.MaxStorage, bakery.MyInst.GetStorageByProductID(Bread));
    }

    [Fact]
    public void PoolSeedsAndPlotsAreLockedByHomeGrade()
    {
        // At the starting grade the pool offers no float to choose.
        Assert.DoesNotContain("[PoolSelectFloats]", Run("click MyPool OnClick", "wait 1", "show"));
        // After weeding, only wheat can be seeded, and the next seed is shown locked.
        string shown = Run("click FarmBlock(Clone) OnClick", "wait 1", "click UIFarmWeeds(Clone) OnClickWeeds", "wait 1", "click FarmBlock(Clone) OnClick", "wait 1", "show");
        Assert.Contains("Product_2101 [UIFarmProductItem]", shown);
        Assert.Contains("LockItem(Clone) [UILockItem]", shown);
        Assert.DoesNotContain("Product_2102", shown);

        // Raising the home to grade 2 unlocks the carrot seed.
        WorldManager.Instance.MyHome.MyInst.Grade = 2;
        Assert.Contains("Product_2102 [UIFarmProductItem]", Run("click WorldLayer1 OnClick", "wait 1", "click FarmBlock(Clone) OnClick", "wait 1", "show"));

        // A plot whose building needs a higher tribe grade shows its lock and nothing to seed.
        LocalDataManager.Instance.DataBank.BuildingDB[201].TribeGrade = 3;
        // Once the data bank entry requires tribe grade 3, reopening the plot shows only its lock.
        shown = Run("click WorldLayer1 OnClick", "wait 1", "click FarmBlock(Clone) OnClick", "wait 1", "show");
        Assert.Contains("LockItem(Clone) [UILockItem]", shown);
        Assert.DoesNotContain("[UIFarmProductItem]", shown);
    }

    [Fact]
    public void ShortMoneyIsPaidWithDiamondsTheWeedsPriceDoublesAndShortDiamondsAreRefused()
    {
        // With no money left, weeding opens the offer to pay in diamonds, and the plot stays at
        // Pre until that is confirmed.
        tribe.UseMoney(tribe.Money);
        int diamonds = tribe.Diamond;
        Assert.Contains("UIDiamondInstead(Clone) [UIDiamondInstead]", Run("click FarmBlock(Clone) OnClick", "wait 1", "click UIFarmWeeds(Clone) OnClickWeeds", "wait 1", "show"));
        Assert.Equal(FarmBlockState.Pre, Plot.MyInst.MyState);
        Run("click BtnClick OnClickConfirm", "wait 1");
        Assert.Equal(FarmBlockState.Waiting, Plot.MyInst.MyState);
        // The 100 money is paid at its diamond rate. The second plot's weeding is then priced at
        // 200.
        Assert.Equal(diamonds - CommonManager.Instance.ConvertMoneyToDiamond(100), tribe.Diamond);
        Assert.Contains("UILabelDiamonds: 200", Run("click FarmBlock(Clone)#2 OnClick", "wait 1", "show"));
        Run("click WorldLayer1 OnClick", "wait 1");

        diamonds = tribe.Diamond;
        // A loaf costs 20 money, so with none left the factory dialog gives way to the diamond
        // offer, and confirming it queues the loaf.
        string shown = Run("click EmptyItem(Clone) OnClick", "wait 1", "click FactoryItem_1401 OnClickFactoryProduce", "wait 1", "show");
        Assert.Contains("UIDiamondInstead(Clone) [UIDiamondInstead]", shown);
        Assert.DoesNotContain("UIFactory(Clone)", shown);
        shown = Run("click BtnClick OnClickConfirm", "wait 1", "show");
        Assert.Contains("UIFactory(Clone) [UIFactory]", shown);
        Assert.Single(WorldManager.Instance.FindBuildingsByID(Bakery)[0].MyInst.ProductQueueList);
        Assert.Equal(diamonds - CommonManager.Instance.ConvertMoneyToDiamond(20), tribe.Diamond);

        // With no diamonds the loaf and the wheat are not finished now.
        tribe.UseDiamond(tribe.Diamond);
        Assert.Contains("LableTitle: NotEnoughDiamond", Run("click BtnFinish OnClickFinishProduceImmediately", "wait 1", "show"));
        Assert.Single(WorldManager.Instance.FindBuildingsByID(Bakery)[0].MyInst.ProductQueueList);
        Run("click ConfirmDlg(Clone) OnClickNo", "click WorldLayer1 OnClick", "wait 1", "click FarmBlock(Clone) OnClick", "wait 1", "drag Product_2101 FarmBlock(Clone)", "wait 1");
        Run("click FarmBlock(Clone) OnClick", "wait 1", "click BtnFinish OnClickFinish", "wait 1");
        // Finishing the wheat without diamonds is refused, so it keeps growing.
        Assert.Equal(FarmBlockState.Growing, Plot.MyInst.MyState);
    }

    [Fact]
    public void AnEmptyPullAndAMissedBiteBringUpNoFish()
    {
        WorldManager.Instance.MyHome.MyInst.Grade = 10;
        // Pulling 1.5 seconds after the cast, before a bite, lands nothing, and the tip reads
        // NoFishOnFloat.
        string shown = Run("click MyPool OnClick", "wait 1", "click Floats_0 OnClick", "wait 1.5", "click BtnPullUp OnClickPullUpFloat", "wait 2", "show");
        Assert.Contains("LableTitle: GetNofish", shown);
        Assert.Contains("LableTips: NoFishOnFloat", shown);
        Run("click ConfirmDlg(Clone) OnClickYes", "wait 1");
        Assert.Null(Shown<Floats>());

        CastUntilBite();
        // Leaving a bite unanswered for three seconds ends with TimeOut.
        shown = Run("wait 3", "show");
        Assert.Contains("LableTitle: GetNofish", shown);
        Assert.Contains("LableTips: TimeOut", shown);
        // Neither an empty pull nor a missed bite lowers FishNum.
        Assert.Equal(3, HomeManager.Instance.MyPool.FishNum);
        Assert.Equal(0, Stored(Carp));
    }

    [Fact]
    public void OnlineTheFirstWeedingMakesThePlotOnTheServerWhichKeepsItsHarvest()
    {
        Scenes.Reset();
        using (var server = new ServerStandIn())
        {
            commands = server.ReachHome(data, "dora", "secret", "click BtnNew OnClickRegister");
            Run("wait 3");
            // A new account's plot exists only locally until its first weeding.
            Assert.True(Plot.MyInst.IsLocal);
            Run("click FarmBlock(Clone) OnClick", "wait 1", "click UIFarmWeeds(Clone) OnClickWeeds");
            // The server's reply arrives on network threads, so frames run until the plot is no
            // longer local.
            ServerStandIn.Until(commands, () => !Plot.MyInst.IsLocal);
            Run("wait 1", "click FarmBlock(Clone) OnClick", "wait 1", "drag Product_2101 FarmBlock(Clone)", "wait 1",
                "click FarmBlock(Clone) OnClick", "wait 1", "click BtnFinish OnClickFinish", "wait 1",
                "click FarmBlock(Clone) OnClick", "wait 1", "drag UIFarmGatherItem(Clone) FarmBlock(Clone)", "wait 1");
            // Values recorded after the harvest, to compare once the account is loaded again.
            int plot = Plot.InstID, money = AccountInfo.MyTribe.Money, diamonds = AccountInfo.MyTribe.Diamond;
            Assert.Equal(5, Stored(Wheat));

            Scenes.Reset();
            // Logging in with a fresh data folder leaves nothing saved locally, so the plot, the
            // wheat and the balances can only come from the server.
            commands = server.ReachHome(Path.Combine(data, "again"), "dora", "secret", "click BtnStart OnClickLogin");
            Assert.Equal(FarmBlockState.Waiting, FarmInfo.Instance.GetFarmInst(plot).MyState);
            Assert.Equal(5, Stored(Wheat));
            Assert.Equal(money, AccountInfo.MyTribe.Money);
            Assert.Equal(diamonds, AccountInfo.MyTribe.Diamond);
        }
    }
}
