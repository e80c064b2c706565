using System;
using System.IO;
using System.Linq;
using CroodsLibs;
using GameStart;
using UnityEngine;
using static CroodsLibs.LocalData;

// A test's run of the start program: a fresh persistent data folder, the typed commands, the server stand-in when the
// test starts one, and a reset of the whole game before and after, as a fresh process would be.
public abstract class PlayerTest : IDisposable
{
    protected readonly string data = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
    protected Commands commands = new Commands(false);
    protected ServerStandIn server;

    protected PlayerTest() { Scenes.Reset(); }

    public virtual void Dispose()
    {
        Scenes.Reset();
        server?.Dispose();
        if (Directory.Exists(data)) Directory.Delete(data, true);
    }

    // Types the commands; returns what they printed (the screen, for show).
    protected string Run(params string[] lines)
    {
        var screen = new StringWriter();
        foreach (string line in lines) commands.Execute(line, screen);
        return screen.ToString();
    }

    protected static bool Found(string name) { return GameObject.Find(name) != null; }

    // Runs frames until the condition holds (the server's replies come on the network's threads).
    protected void Until(Func<bool> done) { ServerStandIn.Until(commands, done); }

    // Clicks once the object is there.
    protected void Click(string name, string handler)
    {
        Until(() => Found(name));
        Run("click " + name + " " + handler, "wait 0.5");
    }

    // The home raised a grade with diamonds, as the player does from the top bar.
    protected void UpgradeHome()
    {
        Run("click UITribeInfo OnClickPlusGrade", "wait 1", "click UIBuildingPopMenu(Clone) OnClickUpgrade", "wait 1",
            "click UIBuildingInfoUpgrade(Clone) OnClickDoUpgradeByDiamonds", "wait 2");
    }

    // Answers what the boat met: the box's dialog, a reward to open and close, a pirate paid off (with diamonds for the
    // goods not in store) unless it is left waiting.
    protected void DealWithTheSea(bool pay = true)
    {
        for (int i = 0; i < 12; i++)
            if (Found("UIGodDialog(Clone)")) Run("click UIGodDialog(Clone) OnClick", "wait 1");
            else if (Found("ConfirmDlg2Btn(Clone)") && pay) Run("click ConfirmDlg2Btn(Clone) OnClickNo", "wait 1");
            else if (Found("UIDiamondInstead(Clone)")) Run("click UIDiamondInstead(Clone) OnClickConfirm", "wait 1");
            else if (Found("BtnBoxIcon")) Run("click BtnBoxIcon OnClickBox", "wait 3");
            else if (Found("UIGetReward(Clone)")) Run("wait 2", "click UIGetReward(Clone) OnClickClose", "wait 1");
            else return;
    }

    // A task's battle won with the pause menu's test button, back at home with the map open again.
    void WinBattle(params string[] afterwards)
    {
        Click("TaskInfo(Clone)", "OnClickBattleTribe");
        Until(() => Found("BtnPause"));
        Run("wait 8", "click BtnPause OnClickPause");
        Click("UIPause(Clone)", "OnClickTest");
        foreach (string line in afterwards) Click(line.Split(' ')[0], line.Split(' ')[1]);
        Click("GameResult(Clone)", "OnClickContinue");
        Until(() => Application.loadedLevelName == "home" && Found("UIMap(Clone)"));
    }

    // The way to a rival's island online, for a new account at home: tasks 1 and 2 won, the home raised with
    // diamonds, the port's sea route (the server's) sailed up to its rival's spot; the island the server made there.
    protected IslandInst SailToTheRivalsIsland()
    {
        TribeInst my = AccountInfo.MyTribe;
        Click("BtnMap", "OnClickMap");
        Click("PrefabTask1(Clone)/ChildTribeIcon(Clone)", "OnClickTask");
        Click("UIGodDialog(Clone)", "OnClick");
        Click("UIGodDialog(Clone)", "OnClick");
        WinBattle("UIGodDialog(Clone) OnClick", "UIAvatarRecruit(Clone) OnClickConfirm");
        Click("UIGodDialog(Clone)", "OnClick");
        Click("PrefabTask2(Clone)/ChildTribeIcon(Clone)", "OnClickTask");
        WinBattle();
        Run("click BtnBack OnClickBackToHome", "wait 1");
        UpgradeHome();
        Until(() => my.GetHomeGrade() == 2);

        // the port's validation opens it with its sea route on the server, whose instances come back in replies
        Run("click BtnMap OnClickMap");
        Until(() => my.FindTaskInstByProtoID(4) != null && my.FindTaskInstByProtoID(5) != null);
        TaskInst route = my.FindTaskInstByProtoID(5);
        Click("PrefabTask4(Clone)/PortIcon(Clone)", "OnClick");
        Click("UIGodDialog(Clone)", "OnClick");
        Until(() => Run("show").Contains("UILabelButton: GoSea"));
        // boat mode and each step forward are the server's replies
        Run("click UIPortInfo(Clone) OnClickBoat");
        Until(() => route.BoxInstList.Count > 0 && UIManager.Instance.CurTaskBoard.CurBoat != null);
        BoxInst pk = route.BoxInstList.Single(b => b.MyType == BoxType.PKTribe);
        for (int i = 0; route.CurRootSpot < pk.Position && i < 30; i++)
        {
            int spot = route.CurRootSpot;
            Run("click BtnBoat OnClickBoatForward");
            Until(() => route.CurRootSpot > spot || Found("UIGodDialog(Clone)") || Found("ConfirmDlg2Btn(Clone)"));
            Run("wait 3");
            DealWithTheSea();
        }
        Until(() => Found("PrefabUIIsland5_" + pk.Position + "(Clone)"));
        return IslandInfo.Instance.GetIslandByTribeAndPosition(my.ID, 5, pk.Position);
    }
}
