using System;
using System.IO;
using System.Linq;
using CroodsLibs;
using GameStart;
using Xunit;

// Jobs J10 to J13 at home (offline): warriors and bosses, the hero's points and skills, equipment and mounts.
[Collection("Player")]
public class J10to13WarriorHeroTests : IDisposable
{
    readonly string data = Path.Combine(Path.GetTempPath(), "J10to13-" + Guid.NewGuid().ToString("N"));
    readonly Commands commands = new Commands(false);

    public J10to13WarriorHeroTests() { Scenes.Reset(); }

    public void Dispose()
    {
        Scenes.Reset();
        Directory.Delete(data, true);
    }

    string Run(params string[] lines)
    {
        var screen = new StringWriter();
        foreach (string line in lines) commands.Execute(line, screen);
        return screen.ToString();
    }

    static TribeInst Tribe { get { return AccountInfo.MyTribe; } }

    static T Building<T>() where T : Building { return UnityEngine.Object.FindObjectOfType<T>(); }

    void StartHome() { Scenes.Start("home", data); Run("wait 3"); }

    static T[] Shown<T>() where T : UnityEngine.Component
    {
        return UnityEngine.Player.SceneObjects().Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c != null).ToArray();
    }

    // The object as typed: name#n among the active objects of its name.
    static string Typed(UnityEngine.Component c)
    {
        var same = UnityEngine.Player.SceneObjects().Where(o => o.activeInHierarchy && o.name == c.gameObject.name).ToList();
        return c.gameObject.name + "#" + (same.IndexOf(c.gameObject) + 1);
    }

    // The war camp (J3): bought in the store's defence tab, placed, and built on the clock.
    Building BuildCamp()
    {
        Run("click BtnStore OnClickStore", "wait 1");
        Run("click " + Typed(Shown<UIStoreCatelog>().First(c => c.MyArg == 1000)) + " OnClickCatelog", "wait 1");
        Run("click " + Typed(Shown<UIStoreItem>().First(i => i.MyData.TheID == 171)) + " OnClickBuy", "wait 1", "click BtnMoveOK OnClickMoveOK", "wait 1");
        Building camp = WorldManager.Instance.FindBuildingsByID(171)[0];
        camp.MyInst.CreateTimeOA -= LocalDataManager.Instance.DataBank.ProductDB[171].ProduceTime / 86400.0;
        Run("wait 1");
        return camp;
    }

    // What winning task 1 does (J15, TaskInst.FinishTask): the River Clan becomes a child tribe and its master a warrior.
    static AvatarInst Conquer()
    {
        Tribe.AddNewChildTribe(2);
        return Tribe.WarriorInstList.Single();
    }

    [Fact]
    public void J10_TrainWarriorsInTheWarriorBuilding()
    {
        StartHome();
        AvatarInst spearman = Conquer();
        int money = Tribe.Money;
        string shown = Run("click BuildingWarrior(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1", "show");
        Assert.Contains("Warrior_301 [UIWarriorIcon]", shown);
        Run("click Warrior_301 OnClickWarriorProduce", "wait 1");
        BuildingInst house = Building<BuildingWarrior>().MyInst;
        Assert.Equal(money - LocalDataManager.Instance.DataBank.ProductDB[301].Money, Tribe.Money);
        Assert.Equal(1, spearman.ProducedCount);
        Assert.Equal(spearman.ID, house.ProductID);
        // the training takes the proto's produce time on the clock, then the warrior waits in the building
        house.StartWorkTimeOA -= LocalDataManager.Instance.DataBank.ProductDB[301].ProduceTime / 86400.0;
        shown = Run("wait 1", "show");
        Assert.Equal(0, house.ProductID);
        Assert.Equal(1, Tribe.GetTotalWarriorCount());
        Assert.Contains("LableWarningText: AllWarriorsFinished", shown);
    }

    [Fact]
    public void J10_MoneyShortPaysWithDiamondsAndAFullQueueRefuses()
    {
        StartHome();
        Conquer();
        Run("click BuildingWarrior(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1");
        BuildingInst house = Building<BuildingWarrior>().MyInst;
        Tribe.UseMoney(Tribe.Money - 60);
        Run("click Warrior_301 OnClickWarriorProduce");
        Assert.Equal(10, Tribe.Money);
        // 50 money wanted, 10 held: the rest is paid in diamonds and the warrior joins the queue
        int diamonds = Tribe.Diamond;
        string shown = Run("click Warrior_301 OnClickWarriorProduce", "wait 1", "show");
        Assert.Contains("UIDiamondInstead(Clone) [UIDiamondInstead]", shown);
        Run("click UIDiamondInstead(Clone) OnClickConfirm", "wait 1");
        Assert.True(Tribe.Diamond < diamonds);
        Assert.Equal(0, Tribe.Money);
        Assert.Equal(2, house.CurInProducingCount);
        // the queue holds 2
        shown = Run("click Warrior_301 OnClickWarriorProduce", "wait 1", "show");
        Assert.Contains("LableWarningText: NoMoreQueue", shown);
        Assert.Equal(2, house.CurInProducingCount);
    }

    [Fact]
    public void J10_RecruitChangeAndRecycleTheBossAtTheIdol()
    {
        StartHome();
        BuildingBoss idol = Building<BuildingBoss>();
        int diamonds = Tribe.Diamond;
        string shown = Run("click BuildingBoss(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1", "show");
        Assert.Contains("UILabelName: Stone giant", shown);
        // no giant spirit in store: the recruit price is paid in diamonds, then the boss is bound and wears the idol's makeup
        shown = Run("click AvatarItemLock(Clone) OnClickAvatarItemLocked", "wait 1", "click BtnAvatarUpgrade OnClick", "wait 1", "show");
        Assert.Contains("UILabelName: Giant spirit", shown);
        Run("click UIDiamondInstead(Clone) OnClickConfirm", "wait 1");
        AvatarInst boss = Tribe.FindAvatarInstByProtoID(401);
        Assert.Equal(boss.ID, idol.MyInst.BindFighterInstID);
        Assert.True(Tribe.Diamond < diamonds);
        Assert.Contains("Makeup(Clone) [Makeup]", Run("show").Split("BuildingBoss(Clone)")[1].Split("BuildingHouse")[0]);
        // recycle unbinds it, change binds it again
        Run("click BuildingBoss(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1", "click AvatarItem(Clone) OnClickAvatarItem", "wait 1",
            "click UIWarriorUpgrade(Clone) OnClickRecycleBoss", "wait 1");
        Assert.Equal(0, idol.MyInst.BindFighterInstID);
        Assert.DoesNotContain("Makeup(Clone)", Run("show").Split("BuildingBoss(Clone)")[1].Split("BuildingHouse")[0]);
        Run("click BuildingBoss(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1", "click AvatarItem(Clone) OnClickAvatarItem", "wait 1",
            "click BtnChange OnClickChangeBoss", "wait 1");
        Assert.Equal(boss.ID, idol.MyInst.BindFighterInstID);
    }

    [Fact]
    public void J10_RecruitAWarriorThroughTheCampMakeups()
    {
        StartHome();
        Building camp = BuildCamp();
        int money = Tribe.Money;
        string shown = Run("click BuildingSpawn(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1", "click MakeupIcon(Clone) OnClick", "wait 1", "show");
        Assert.Contains("UILabelBtnBuy: UnLockBoss", shown);
        Run("click UIMakeInfo/BtnBuy OnClick", "wait 1", "click UIDiamondInstead(Clone) OnClickConfirm", "wait 1");
        AvatarInst spearman = Tribe.FindAvatarInstByProtoID(301);
        Assert.Equal(spearman.ID, camp.MyInst.BindFighterInstID);
        Assert.Equal(money - LocalDataManager.Instance.DataBank.ProductDB[301].ResourceNum1, Tribe.Money);
        shown = Run("click MakeupIcon(Clone) OnClick", "wait 1", "show");
        Assert.Contains("UILabelBtnBuy: SelectOn", shown);
        Assert.Contains("UILabelName: Spearman", shown.Split("UIWarriorInfo [UIWarriorInfoBase]")[1]);
        Run("click BtnSelectOn OnMakeupSelectOn", "wait 1");
        Assert.Contains(1002, camp.MyInst.Makeups);
    }

    [Fact]
    public void J10_BossRecruitSpendsAStoredSpirit()
    {
        StartHome();
        Tribe.AddStorage(1301, 1);
        int diamonds = Tribe.Diamond;
        Run("click BuildingBoss(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1", "click AvatarItemLock(Clone) OnClickAvatarItemLocked", "wait 1",
            "click BtnAvatarUpgrade OnClick", "wait 1");
        Assert.Equal(Tribe.FindAvatarInstByProtoID(401).ID, Building<BuildingBoss>().MyInst.BindFighterInstID);
        Assert.Equal(0, Tribe.GetRemainProductStorage(1301));
        Assert.Equal(diamonds, Tribe.Diamond);
    }

    [Fact]
    public void J11_UpgradeAConqueredWarriorInTheAcademyByTime()
    {
        StartHome();
        AvatarInst spearman = Conquer();
        int money = Tribe.Money;
        LocalData.RoleGradeExpData grade2 = LocalDataManager.Instance.DataBank.GetRoleGradeExp(spearman.MyData.GradeExpID, 2);
        string shown = Run("click BtnWarrior OnClickWarrior", "wait 1", "click AvatarItem(Clone) OnClickAvatarItem", "wait 1", "show");
        Assert.Contains("UILabelMoney: " + grade2.ResourceNum1, shown);
        // the upgrade holds the academy's queue for its time, paid by the tribe the conquered clan serves
        Run("click BtnAvatarUpgrade OnClick", "wait 1");
        BuildingTechnology academy = Building<BuildingTechnology>();
        Assert.Equal(spearman.ID, academy.ProductID);
        Assert.Equal(money - grade2.ResourceNum1, Tribe.Money);
        Assert.Contains("UIInWork(Clone) [UIBuildingInWork]", Run("show"));
        spearman.StartUpgradeTimeOA -= grade2.NeedTime / 86400.0;
        Assert.Contains("LableWarningText: " + spearman.Name + "AvatarUpgrade", Run("wait 1", "show"));
        Assert.Equal(2, spearman.Grade);
        Assert.Equal(0, academy.ProductID);
    }

    [Fact]
    public void J11_EvolveTheCampWarriorAndFinishItWithDiamonds()
    {
        StartHome();
        Building camp = BuildCamp();
        Run("click BuildingSpawn(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1", "click MakeupIcon(Clone) OnClick", "wait 1",
            "click UIMakeInfo/BtnBuy OnClick", "wait 1", "click UIDiamondInstead(Clone) OnClickConfirm", "wait 1", "click MakeupIcon(Clone) OnClick", "wait 1");
        AvatarInst spearman = Tribe.FindAvatarInstByProtoID(301);
        int money = Tribe.Money, diamonds = Tribe.Diamond;
        // the camp's queue holds the evolution, paid by the warrior's own tribe
        Run("click UIWarriorInfo OnClickEvoluteAvatar", "wait 1");
        Assert.True(spearman.IsEvoluting);
        Assert.Equal(spearman.ID, camp.ProductID);
        Assert.Equal(money - LocalDataManager.Instance.DataBank.RoleEvolutionDB[301].ResourceNum1, Tribe.Money);
        string shown = Run("click UIWarriorInfo OnClickEvolutionSkip", "wait 1", "show");
        Assert.Equal(302, spearman.ProtoID);
        Assert.True(Tribe.Diamond < diamonds);
        Assert.Equal(0, camp.ProductID);
        Assert.Contains("UILabelName: Veteran", shown.Split("UIWarriorInfo [UIWarriorInfoBase]")[1]);
    }

    [Fact]
    public void J11_ABusyQueueRefusesAndShortMoneyOrASkipPayDiamonds()
    {
        StartHome();
        AvatarInst spearman = Conquer();
        // the warrior house trains a warrior: its info panel refuses to upgrade meanwhile
        Run("click BuildingWarrior(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1", "click Warrior_301 OnClickWarriorProduce", "wait 1",
            "click Warrior_301/BtnInfo OnClickWarriorInfo", "wait 1");
        Assert.Contains("LableWarningText: NoFreeQueue", Run("click ProductInfoRoot OnClickUpgradeAvatar", "wait 1", "show"));
        Assert.False(spearman.IsUpgrading);
        Run("click UIWarrior(Clone) OnClickBtnClose", "wait 1");
        // at the academy, 100 money wanted and 50 held: the rest in diamonds, and the upgrade starts
        Tribe.UseMoney(Tribe.Money - 50);
        int diamonds = Tribe.Diamond;
        Run("click BtnWarrior OnClickWarrior", "wait 1", "click AvatarItem(Clone) OnClickAvatarItem", "wait 1", "click BtnAvatarUpgrade OnClick", "wait 1");
        Run("click UIDiamondInstead(Clone) OnClickConfirm", "wait 1");
        Assert.True(spearman.IsUpgrading);
        Assert.Equal(0, Tribe.Money);
        Assert.True(Tribe.Diamond < diamonds);
        // skipping the rest of the time: without diamonds the shop is offered, with them the grade comes at once
        Tribe.UseDiamond(Tribe.Diamond);
        Assert.Contains("LableTitle: NotEnoughDiamond", Run("click BuildingTechnology(Clone)/UIInWork(Clone) OnClickFinishImmediately", "wait 1", "show"));
        Assert.Equal(1, spearman.Grade);
        Tribe.AddDiamond(10);
        Run("click ConfirmDlg(Clone) OnClickNo", "wait 1", "click BuildingTechnology(Clone)/UIInWork(Clone) OnClickFinishImmediately", "wait 1");
        Assert.Equal(2, spearman.Grade);
        Assert.True(Tribe.Diamond < 10);
    }
}
