/*
 * Exercises the home scene offline: warrior training, the boss idol, the war camp's makeups,
 * academy upgrades, evolution, and the hero's points, skills, equipment and mounts. Each step is a
 * typed click followed by a wait, then a check of TribeInst and AvatarInst state. Timed work is
 * finished by moving its start time back by the needed seconds, converted to days (seconds /
 * 86400.0), and running one more second of frames. When money or soul falls short, the
 * UIDiamondInstead dialog appears, and its confirm pays the rest in diamonds. Conquer and
 * BuildCamp create the warrior and the camp that several tests start from.
 */
using System;
using System.IO;
using System.Linq;
using CroodsLibs;
using GameStart;
using Xunit;

// At home (offline): warriors and bosses, the hero's points and skills, equipment and mounts.
[Collection("Player")]
public class WarriorHeroTests : PlayerTest
{


    /// <summary>
    /// Read from AccountInfo on every access, so it is the tribe of the home scene currently
    /// loaded.
    /// </summary>
    static TribeInst Tribe { get { return AccountInfo.MyTribe; } }

    /// <summary>
    /// Unity's FindObjectOfType returns one active object of type T, or null.
    /// </summary>
    static T Building<T>() where T : Building { return UnityEngine.Object.FindObjectOfType<T>(); }

    /// <summary>
    /// Starts home offline and runs three seconds of frames so the buildings exist before they are
    /// clicked.
    /// </summary>
    void StartHome() { Scenes.Start("home", data); Run("wait 3"); }

    static T[] Shown<T>() where T : UnityEngine.Component
    {
        // Returns every component of type T on active scene objects, in scene order.
        return UnityEngine.Player.SceneObjects().Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c != null).ToArray();
    }

    // The object as typed: name#n among the active objects of its name.
    static string Typed(UnityEngine.Component c)
    {
        var same = UnityEngine.Player.SceneObjects().Where(o => o.activeInHierarchy && o.name == c.gameObject.name).ToList();
        return c.gameObject.name + "#" + (same.IndexOf(c.gameObject) + 1);
    }

    // The war camp: bought in the store's defence tab, placed, and built on the clock.
    Building BuildCamp()
    {
        Run("click BtnStore OnClickStore", "wait 1");
        // Picks the store tab whose MyArg is 1000, then the item whose TheID is 171, and confirms
        // where it is placed.
        Run("click " + Typed(Shown<UIStoreCatelog>().First(c => c.MyArg == 1000)) + " OnClickCatelog", "wait 1");
        Run("click " + Typed(Shown<UIStoreItem>().First(i => i.MyData.TheID == 171)) + " OnClickBuy", "wait 1", "click BtnMoveOK OnClickMoveOK", "wait 1");
        Building camp = WorldManager.Instance.FindBuildingsByID(171)[0];
        // Moving the creation time back by product 171's ProduceTime seconds lets the one-second
        // wait finish the build.
        camp.MyInst.CreateTimeOA -= LocalDataManager.Instance.DataBank.ProductDB[171].ProduceTime / 86400.0;
        Run("wait 1");
        return camp;
    }

    // What winning task 1 does (TaskInst.FinishTask): the River Clan becomes a child tribe and its master a warrior.
    static AvatarInst Conquer()
    {
        // Calling AddNewChildTribe(2) directly adds the child tribe; Single then requires exactly
        // one warrior in the tribe's list.
        Tribe.AddNewChildTribe(2);
        return Tribe.WarriorInstList.Single();
    }

    [Fact]
    public void TrainWarriorsInTheWarriorBuilding()
    {
        StartHome();
        AvatarInst spearman = Conquer();
        int money = Tribe.Money;
        string shown = Run("click BuildingWarrior(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1", "show");
        // The warrior building's operation panel offers proto 301 for training.
        Assert.Contains("Warrior_301 [UIWarriorIcon]", shown);
        Run("click Warrior_301 OnClickWarriorProduce", "wait 1");
        BuildingInst house = Building<BuildingWarrior>().MyInst;
        // Training charges ProductDB[301].Money, counts one production on the warrior and puts the
        // warrior's ID in the house's ProductID.
        Assert.Equal(money - LocalDataManager.Instance.DataBank.ProductDB[301].Money, Tribe.Money);
        Assert.Equal(1, spearman.ProducedCount);
        Assert.Equal(spearman.ID, house.ProductID);
        // the training takes the proto's produce time on the clock, then the warrior waits in the building
        house.StartWorkTimeOA -= LocalDataManager.Instance.DataBank.ProductDB[301].ProduceTime / 86400.0;
        shown = Run("wait 1", "show");
        // Once the time has passed, ProductID returns to 0, the tribe counts one warrior, and
        // AllWarriorsFinished is shown.
        Assert.Equal(0, house.ProductID);
        Assert.Equal(1, Tribe.GetTotalWarriorCount());
        Assert.Contains("LableWarningText: AllWarriorsFinished", shown);
    }

    [Fact]
    public void MoneyShortPaysWithDiamondsAndAFullQueueRefuses()
    {
        StartHome();
        Conquer();
        Run("click BuildingWarrior(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1");
        BuildingInst house = Building<BuildingWarrior>().MyInst;
        // Leaves exactly 60 money, so the first training succeeds and leaves 10.
        Tribe.UseMoney(Tribe.Money - 60);
        Run("click Warrior_301 OnClickWarriorProduce");
        Assert.Equal(10, Tribe.Money);
        // 50 money wanted, 10 held: the rest is paid in diamonds and the warrior joins the queue
        int diamonds = Tribe.Diamond;
        string shown = Run("click Warrior_301 OnClickWarriorProduce", "wait 1", "show");
        // With 10 money held, the second training opens the diamond dialog instead of starting.
        Assert.Contains("UIDiamondInstead(Clone) [UIDiamondInstead]", shown);
        Run("click UIDiamondInstead(Clone) OnClickConfirm", "wait 1");
        Assert.True(Tribe.Diamond < diamonds);
        Assert.Equal(0, Tribe.Money);
        // After the confirm, money is 0 and two warriors are queued.
        Assert.Equal(2, house.CurInProducingCount);
        // the queue holds 2
        shown = Run("click Warrior_301 OnClickWarriorProduce", "wait 1", "show");
        Assert.Contains("LableWarningText: NoMoreQueue", shown);
        Assert.Equal(2, house.CurInProducingCount);
    }

    [Fact]
    public void RecruitChangeAndRecycleTheBossAtTheIdol()
    {
        StartHome();
        BuildingBoss idol = Building<BuildingBoss>();
        int diamonds = Tribe.Diamond;
        string shown = Run("click BuildingBoss(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1", "show");
        // The idol panel shows the stone giant as its boss.
        Assert.Contains("UILabelName: Stone giant", shown);
        // no giant spirit in store: the recruit price is paid in diamonds, then the boss is bound and wears the idol's makeup
        shown = Run("click AvatarItemLock(Clone) OnClickAvatarItemLocked", "wait 1", "click BtnAvatarUpgrade OnClick", "wait 1", "show");
        // Recruiting needs the giant spirit; none is stored, so the diamond dialog names it.
        Assert.Contains("UILabelName: Giant spirit", shown);
        Run("click UIDiamondInstead(Clone) OnClickConfirm", "wait 1");
        AvatarInst boss = Tribe.FindAvatarInstByProtoID(401);
        // The recruited boss of proto 401 is bound to the idol through BindFighterInstID.
        Assert.Equal(boss.ID, idol.MyInst.BindFighterInstID);
        Assert.True(Tribe.Diamond < diamonds);
        // The show text is cut between BuildingBoss(Clone) and BuildingHouse, so only a makeup
        // under the idol counts.
        Assert.Contains("Makeup(Clone) [Makeup]", Run("show").Split("BuildingBoss(Clone)")[1].Split("BuildingHouse")[0]);
        // recycle unbinds it, change binds it again
        Run("click BuildingBoss(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1", "click AvatarItem(Clone) OnClickAvatarItem", "wait 1",
            "click UIWarriorUpgrade(Clone) OnClickRecycleBoss", "wait 1");
        // Recycling sets the binding to 0 and removes the makeup; changing binds the same boss ID
        // again.
        Assert.Equal(0, idol.MyInst.BindFighterInstID);
        Assert.DoesNotContain("Makeup(Clone)", Run("show").Split("BuildingBoss(Clone)")[1].Split("BuildingHouse")[0]);
        Run("click BuildingBoss(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1", "click AvatarItem(Clone) OnClickAvatarItem", "wait 1",
            "click BtnChange OnClickChangeBoss", "wait 1");
        Assert.Equal(boss.ID, idol.MyInst.BindFighterInstID);
    }

    [Fact]
    public void RecruitAWarriorThroughTheCampMakeups()
    {
        StartHome();
        Building camp = BuildCamp();
        int money = Tribe.Money;
        string shown = Run("click BuildingSpawn(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1", "click MakeupIcon(Clone) OnClick", "wait 1", "show");
        // Before anything is recruited, the camp's makeup panel offers UnLockBoss.
        Assert.Contains("UILabelBtnBuy: UnLockBoss", shown);
        Run("click UIMakeInfo/BtnBuy OnClick", "wait 1", "click UIDiamondInstead(Clone) OnClickConfirm", "wait 1");
        AvatarInst spearman = Tribe.FindAvatarInstByProtoID(301);
        // The unlock binds a new proto 301 avatar to the camp and charges
        // ProductDB[301].ResourceNum1 in money.
        Assert.Equal(spearman.ID, camp.MyInst.BindFighterInstID);
        Assert.Equal(money - LocalDataManager.Instance.DataBank.ProductDB[301].ResourceNum1, Tribe.Money);
        shown = Run("click MakeupIcon(Clone) OnClick", "wait 1", "show");
        // Reopening the makeup offers SelectOn, and the info panel names the bound warrior.
        Assert.Contains("UILabelBtnBuy: SelectOn", shown);
        Assert.Contains("UILabelName: Spearman", shown.Split("UIWarriorInfo [UIWarriorInfoBase]")[1]);
        Run("click BtnSelectOn OnMakeupSelectOn", "wait 1");
        // Selecting the makeup adds 1002 to the camp's Makeups.
        Assert.Contains(1002, camp.MyInst.Makeups);
    }

    [Fact]
    public void BossRecruitSpendsAStoredSpirit()
    {
        StartHome();
        // A stored 1301 pays for the recruit: the store drops to 0 and the diamonds stay the same.
        Tribe.AddStorage(1301, 1);
        int diamonds = Tribe.Diamond;
        Run("click BuildingBoss(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1", "click AvatarItemLock(Clone) OnClickAvatarItemLocked", "wait 1",
            "click BtnAvatarUpgrade OnClick", "wait 1");
        Assert.Equal(Tribe.FindAvatarInstByProtoID(401).ID, Building<BuildingBoss>().MyInst.BindFighterInstID);
        Assert.Equal(0, Tribe.GetRemainProductStorage(1301));
        Assert.Equal(diamonds, Tribe.Diamond);
    }

    [Fact]
    public void UpgradeAConqueredWarriorInTheAcademyByTime()
    {
        StartHome();
        AvatarInst spearman = Conquer();
        int money = Tribe.Money;
        // Grade 2's row for the warrior's GradeExpID holds the price (ResourceNum1) and the time
        // (NeedTime, in seconds).
        LocalData.RoleGradeExpData grade2 = LocalDataManager.Instance.DataBank.GetRoleGradeExp(spearman.MyData.GradeExpID, 2);
        string shown = Run("click BtnWarrior OnClickWarrior", "wait 1", "click AvatarItem(Clone) OnClickAvatarItem", "wait 1", "show");
        Assert.Contains("UILabelMoney: " + grade2.ResourceNum1, shown);
        // the upgrade holds the academy's queue for its time, paid by the tribe the conquered clan serves
        Run("click BtnAvatarUpgrade OnClick", "wait 1");
        BuildingTechnology academy = Building<BuildingTechnology>();
        // The academy's ProductID holds the warrior while it upgrades, the tribe pays grade 2's
        // money, and the in-work badge shows.
        Assert.Equal(spearman.ID, academy.ProductID);
        Assert.Equal(money - grade2.ResourceNum1, Tribe.Money);
        Assert.Contains("UIInWork(Clone) [UIBuildingInWork]", Run("show"));
        // Moving the start back by NeedTime lets the next second finish the upgrade, showing the
        // warrior's name with AvatarUpgrade.
        spearman.StartUpgradeTimeOA -= grade2.NeedTime / 86400.0;
        Assert.Contains("LableWarningText: " + spearman.Name + "AvatarUpgrade", Run("wait 1", "show"));
        Assert.Equal(2, spearman.Grade);
        Assert.Equal(0, academy.ProductID);
    }

    [Fact]
    public void EvolveTheCampWarriorAndFinishItWithDiamonds()
    {
        StartHome();
        Building camp = BuildCamp();
        // Same unlock as RecruitAWarriorThroughTheCampMakeups, ending with the makeup panel
        // reopened on the warrior's info.
        Run("click BuildingSpawn(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1", "click MakeupIcon(Clone) OnClick", "wait 1",
            "click UIMakeInfo/BtnBuy OnClick", "wait 1", "click UIDiamondInstead(Clone) OnClickConfirm", "wait 1", "click MakeupIcon(Clone) OnClick", "wait 1");
        AvatarInst spearman = Tribe.FindAvatarInstByProtoID(301);
        int money = Tribe.Money, diamonds = Tribe.Diamond;
        // the camp's queue holds the evolution, paid by the warrior's own tribe
        Run("click UIWarriorInfo OnClickEvoluteAvatar", "wait 1");
        // While evolving, the warrior sits in the camp's ProductID, and the tribe pays
        // RoleEvolutionDB[301].ResourceNum1.
        Assert.True(spearman.IsEvoluting);
        Assert.Equal(spearman.ID, camp.ProductID);
        Assert.Equal(money - LocalDataManager.Instance.DataBank.RoleEvolutionDB[301].ResourceNum1, Tribe.Money);
        string shown = Run("click UIWarriorInfo OnClickEvolutionSkip", "wait 1", "show");
        // Skipping pays diamonds and completes at once: the proto becomes 302, the camp's queue is
        // freed, and the info shows Veteran.
        Assert.Equal(302, spearman.ProtoID);
        Assert.True(Tribe.Diamond < diamonds);
        Assert.Equal(0, camp.ProductID);
        Assert.Contains("UILabelName: Veteran", shown.Split("UIWarriorInfo [UIWarriorInfoBase]")[1]);
    }

    [Fact]
    public void ABusyQueueRefusesAndShortMoneyOrASkipPayDiamonds()
    {
        StartHome();
        AvatarInst spearman = Conquer();
        // the warrior house trains a warrior: its info panel refuses to upgrade meanwhile
        Run("click BuildingWarrior(Clone) OnClick", "wait 1", "click BtnOperation OnClickOperation", "wait 1", "click Warrior_301 OnClickWarriorProduce", "wait 1",
            "click Warrior_301/BtnInfo OnClickWarriorInfo", "wait 1");
        // The training occupies the queue, so the upgrade from the info panel is refused with
        // NoFreeQueue.
        Assert.Contains("LableWarningText: NoFreeQueue", Run("click ProductInfoRoot OnClickUpgradeAvatar", "wait 1", "show"));
        Assert.False(spearman.IsUpgrading);
        Run("click UIWarrior(Clone) OnClickBtnClose", "wait 1");
        // at the academy, 100 money wanted and 50 held: the rest in diamonds, and the upgrade starts
        Tribe.UseMoney(Tribe.Money - 50);
        int diamonds = Tribe.Diamond;
        // After the academy's upgrade is clicked with 50 money held, the diamond dialog appears.
        Run("click BtnWarrior OnClickWarrior", "wait 1", "click AvatarItem(Clone) OnClickAvatarItem", "wait 1", "click BtnAvatarUpgrade OnClick", "wait 1");
        Run("click UIDiamondInstead(Clone) OnClickConfirm", "wait 1");
        Assert.True(spearman.IsUpgrading);
        Assert.Equal(0, Tribe.Money);
        Assert.True(Tribe.Diamond < diamonds);
        // skipping the rest of the time: without diamonds the shop is offered, with them the grade comes at once
        Tribe.UseDiamond(Tribe.Diamond);
        // With 0 diamonds, the skip shows NotEnoughDiamond, and the grade stays at 1.
        Assert.Contains("LableTitle: NotEnoughDiamond", Run("click BuildingTechnology(Clone)/UIInWork(Clone) OnClickFinishImmediately", "wait 1", "show"));
        Assert.Equal(1, spearman.Grade);
        Tribe.AddDiamond(10);
        // The offer is dismissed with No; ten diamonds then cover the remaining time, and the
        // warrior reaches grade 2 with fewer than ten left.
        Run("click ConfirmDlg(Clone) OnClickNo", "wait 1", "click BuildingTechnology(Clone)/UIInWork(Clone) OnClickFinishImmediately", "wait 1");
        Assert.Equal(2, spearman.Grade);
        Assert.True(Tribe.Diamond < 10);
    }

    [Fact]
    public void HeroSpendsAttributePointsAndLearnsUpgradesAndEvolvesASkill()
    {
        StartHome();
        AvatarInst hero = Tribe.MasterAvatarInst;
        LocalData bank = LocalDataManager.Instance.DataBank;
        // three points into Physx cost the points table's first three grades; one back refunds the third
        string shown = Run("click BtnHero OnClickHeroHome", "wait 1", "click PropertyBar(Clone)/BtnPlus OnClickPlus", "click PropertyBar(Clone)/BtnPlus OnClickPlus",
            "click PropertyBar(Clone)/BtnPlus OnClickPlus", "wait 1", "show");
        // NeedPoint of Physx grades 1 to 3; the hero's 10 starting points minus their sum must
        // remain.
        int[] need = Enumerable.Range(1, 3).Select(g => bank.RoleAttribPointDB[(int)LocalData.AttribType.Physx][g].NeedPoint).ToArray();
        Assert.Equal(10 - need.Sum(), hero.Point);
        Assert.Contains("LableLeftPoint: " + hero.Point, shown);
        Assert.Contains("UILabelAttribValue: " + (int)hero.GetAttribValueByType(LocalData.AttribType.Physx), shown);
        // Three pluses buy three grades of point growth; one minus takes back the third, refunding
        // need[2].
        Assert.Equal(3, (int)hero.GetPointGrowthValue(LocalData.AttribType.Physx));
        Run("click PropertyBar(Clone)/BtnMinus OnClickMinus", "wait 1");
        Assert.Equal(10 - need[0] - need[1], hero.Point);

        // skills: the club is free; stone rain's soul is short, so diamonds pay for it, for its upgrade and for its evolution
        int diamonds = Tribe.Diamond;
        // The club (1001) is studied without cost; SkillItem(Clone)#2 then selects the second
        // skill.
        Run("click FuncTab_1 OnClickFuncIcon", "wait 1", "click UISkillDetail/BtnStudy OnClickStudy", "wait 1", "click SkillItem(Clone)#2 OnClick", "wait 1");
        Assert.True(hero.CheckSkillStudied(1001));
        // The text after UIDiamondInstead(Clone) names Soul, the resource that falls short.
        Assert.Contains("UILabelName: Soul", Run("click UISkillDetail/BtnStudy OnClickStudy", "wait 1", "show").Split("UIDiamondInstead(Clone)")[1]);
        Run("click UIDiamondInstead(Clone) OnClickConfirm", "wait 1", "click UISkillDetail/BtnUpgrade OnClickUpgrade", "wait 1", "click UIDiamondInstead(Clone) OnClickConfirm", "wait 1",
            "click UISkillDetail/BtnEvolution OnClickEvolution", "wait 1", "click UIDiamondInstead(Clone) OnClickConfirm", "wait 1");
        // After study, upgrade and evolution: 1002 is in use at grade 2 and class 1, Soul is 0,
        // diamonds are spent, and the detail shows skill 1003's Info.
        Assert.True(hero.CheckSkillInUse(1002));
        Assert.Equal(2, hero.GetSkillGrade(1002));
        Assert.Equal(1, hero.GetSkillClasses(1002));
        Assert.Equal(0, Tribe.Soul);
        Assert.True(Tribe.Diamond < diamonds);
        shown = Run("show").Split("UISkillDetail [UIHomeSkillBlock]")[1];
        Assert.Contains("UILabelGrade: 2", shown);
        Assert.Contains("UILabelInfo: " + bank.SkillDB[1003].Info, shown);

        // each grade past the first adds one step of grade growth
        hero.AddExp(bank.GetRoleGradeExp(hero.MyData.GradeExpID, hero.Grade + 1).NeedExp);
        // Expected value is the base Physx plus the grade growth times (Grade - 1); at grade 2
        // that is the base plus one step.
        Assert.Equal(hero.MyData.Physx + hero.GradeGrowthData.Physx * (hero.Grade - 1), hero.GetGradeGrowthByAttribType(LocalData.AttribType.Physx));
    }

    [Fact]
    public void PointsEndAtTheTableAndTheSkillListResetStaysOffline()
    {
        StartHome();
        AvatarInst hero = Tribe.MasterAvatarInst;
        Run("click BtnHero OnClickHeroHome", "wait 1");
        // points buy grades while they last and the table has a next grade
        for (int i = 0; i < 12; i++) Run("click PropertyBar(Clone)/BtnPlus OnClickPlus");
        // After twelve presses the growth stops at 5 with 1 point unspent, so the later presses
        // bought nothing.
        Assert.Equal(5, (int)hero.GetPointGrowthValue(LocalData.AttribType.Physx));
        Assert.Equal(1, hero.Point);
        // the tree reset forgets no studied form here and puts the proto's skills back in their slots; offline nothing goes to a server
        Run("click FuncTab_1 OnClickFuncIcon", "wait 1", "click UISkillDetail/BtnStudy OnClickStudy", "wait 1");
        string shown = Run("click FuncContentList1(Clone) OnClickReset", "wait 1", "show");
        // The reset first asks for confirmation, titled ResetSkillTree.
        Assert.Contains("LableTitle: ResetSkillTree", shown);
        shown = Run("click ConfirmDlg(Clone) OnClickYes", "wait 3", "show");
        // After the yes, the slots hold 1001, 1002 and three empty entries, 1001 is still studied,
        // and no reconnect or connecting panel appears.
        Assert.Equal(new[] { 1001, 1002, 0, 0, 0 }, hero.SkillIDs);
        Assert.True(hero.CheckSkillStudied(1001));
        Assert.False(CommonNetwork.Instance.IsReconnectingGame);
        Assert.DoesNotContain("UIConnecting(Clone)", shown);
    }

    [Fact]
    public void StrengthenAndMakeTheHerosAxeThenBuyAndRideAPony()
    {
        StartHome();
        AvatarInst hero = Tribe.MasterAvatarInst;
        hero.AddExp(10); // task 1's hero exp: grade 2, which the axe may reach
        // Single requires the hero to carry exactly one equipment.
        EquipInst axe = hero.EquipInstList.Single();
        LocalData bank = LocalDataManager.Instance.DataBank;
        int money = Tribe.Money;
        string shown = Run("click BtnHero OnClickHeroHome", "wait 1", "click FuncTab_2 OnClickFuncIcon", "wait 1", "click EquipItem(Clone) OnClickEquipItem", "wait 1", "show");
        // The next-form label names equip 7002.
        Assert.Contains("UILabelNameNext: " + bank.EquipDB[7002].Name, shown);
        Run("click Strengthen(Clone) OnClickEquipStrengthen", "wait 1");
        Assert.Equal(2, axe.Grade);
        // The strengthen price is the Money of the row whose NextGrade is 2 in the axe's grade-exp
        // list.
        int strengthen = bank.EquipGradeExpDB[axe.MyData.GradeExpID].Single(e => e.NextGrade == 2).Money;
        Assert.Equal(money - strengthen, Tribe.Money);
        shown = Run("click Strengthen(Clone) OnClickEquipMake", "wait 1", "show");
        Assert.Equal(7002, axe.ProtoID);
        // Making costs another EquipEvolutionDB[7001].ResourceNum1 and turns proto 7001 into 7002.
        Assert.Equal(money - strengthen - bank.EquipEvolutionDB[7001].ResourceNum1, Tribe.Money);
        Assert.Contains("UILabelName: " + bank.EquipDB[7002].Name, shown.Split("Strengthen(Clone) [UIHomeEquipStrengthen]")[1]);

        // mounts: the donkey he rides; the pony is bought, ridden at once, and the donkey taken back
        shown = Run("click FuncTab_3 OnClickFuncIcon", "wait 1", "show");
        // The mount tab lists horse 3500 first.
        Assert.Contains("LableName: " + bank.HorseDB[3500].Name, shown);
        money = Tribe.Money;
        shown = Run("click HorseItem(Clone)#2 OnClickSelect", "wait 1", "click ButtonBuy OnClickBuyHorse", "wait 1", "show");
        // Buying the second horse costs ProductDB[3501].ResourceNum1; the hero rides it at once,
        // and both warnings are shown.
        Assert.Equal(money - bank.ProductDB[3501].ResourceNum1, Tribe.Money);
        Assert.True(Tribe.ExistsHorse(3501));
        Assert.Equal(3501, hero.HorseInstID);
        Assert.Contains("LableWarningText: BuyNewHorse", shown);
        Assert.Contains("LableWarningText: ChangeHorseFinish", shown);
        // Selecting the first horse and setting it brings the hero back to 3500.
        Run("click HorseItem(Clone)#1 OnClickSelect", "wait 1", "click ButtonSet OnClickSetHorse", "wait 1");
        Assert.Equal(3500, hero.HorseInstID);
    }

    [Fact]
    public void TheAxeStaysBelowTheHeroAndShortMoneyPaysWithDiamonds()
    {
        StartHome();
        AvatarInst hero = Tribe.MasterAvatarInst;
        EquipInst axe = hero.EquipInstList.Single();
        Run("click BtnHero OnClickHeroHome", "wait 1", "click FuncTab_2 OnClickFuncIcon", "wait 1", "click EquipItem(Clone) OnClickEquipItem", "wait 1");
        // grade 1 hero: the axe may not pass him, and it cannot be made before its grade 2
        Assert.Contains("LableWarningText: EquipCantGreaterThanHero", Run("click Strengthen(Clone) OnClickEquipStrengthen", "wait 1", "show"));
        Run("click Strengthen(Clone) OnClickEquipMake", "wait 1");
        // Making before grade 2 leaves the axe unchanged.
        Assert.Equal(1, axe.Grade);
        Assert.Equal(7001, axe.ProtoID);
        // without money the strengthen, the make and the pony are paid in diamonds
        hero.AddExp(10);
        Tribe.UseMoney(Tribe.Money);
        int diamonds = Tribe.Diamond;
        // Each paid step with no money opens the diamond dialog; confirming it completes the step.
        Run("click Strengthen(Clone) OnClickEquipStrengthen", "wait 1", "click UIDiamondInstead(Clone) OnClickConfirm", "wait 1");
        Assert.Equal(2, axe.Grade);
        Run("click Strengthen(Clone) OnClickEquipMake", "wait 1", "click UIDiamondInstead(Clone) OnClickConfirm", "wait 1");
        Assert.Equal(7002, axe.ProtoID);
        Run("click FuncTab_3 OnClickFuncIcon", "wait 1", "click HorseItem(Clone)#2 OnClickSelect", "wait 1", "click ButtonBuy OnClickBuyHorse", "wait 1",
            "click UIDiamondInstead(Clone) OnClickConfirm", "wait 1");
        Assert.Equal(3501, hero.HorseInstID);
        // Money stays 0, and diamonds paid for all three steps.
        Assert.Equal(0, Tribe.Money);
        Assert.True(Tribe.Diamond < diamonds);
    }
}
