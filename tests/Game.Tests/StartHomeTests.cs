/*
 * Starts the home scene offline from the test's data folder, runs three seconds of frames and
 * checks the world and the top bar against tribe 1's entries in the local data bank. Quitting
 * writes a save file, and a second start after Scenes.Reset must load the same tribe from it.
 */
using System;
using System.IO;
using System.Linq;
using CroodsLibs;
using GameStart;
using Xunit;

// Job "start the game at home (offline)": the start program's home scene and frame loop, as `-- home` runs them.
[Collection("Player")]
public class StartHomeTests : PlayerTest
{

    string StartHome()
    {
        Scenes.Start("home", data);
        commands = new Commands(false);
        return Run("wait 3", "show");
    }

    [Fact]
    public void NewTribeOneShowsItsVillageAndTopBar()
    {
        string shown = StartHome();
        LocalData bank = LocalDataManager.Instance.DataBank;
        LocalData.TribeData tribe = bank.TribeDB[1];
        // the tribe's buildings from LocalTribeBuildingData, plus the rocks and woods mines WorldManager adds
        var expected = bank.TribeBuildingDB[1].Select(b => b.BuildingID).Concat(new[] { CommonManager.Instance.RocksMineProtoID, CommonManager.Instance.WoodsMineProtoID });
        // BuildingList is read by index up to size; both ID lists are sorted, so only the IDs are
        // compared and not their order.
        var built = Enumerable.Range(0, WorldManager.Instance.BuildingList.size).Select(i => WorldManager.Instance.BuildingList[i].ProtoID);
        Assert.Equal(expected.OrderBy(x => x), built.OrderBy(x => x));
        Assert.Equal(AccountInfo.TribeInstID, WorldManager.Instance.MyTribeInstID);
        Assert.Contains("UILabelTribeName: " + tribe.Name, shown);
        Assert.Contains("UILabelGrade: 1", shown);
        Assert.Contains("UILabelMoney: " + tribe.Money, shown);
        Assert.Contains("UILabelWoods: " + tribe.Woods, shown);
        Assert.Contains("UILabelDiamond: " + bank.CommonDB[0].InitialTribeDiamonds, shown);
    }

    [Fact]
    public void SavedTribeIsLoadedOnTheNextStart()
    {
        StartHome();
        int tribe = AccountInfo.TribeInstID;
        commands.Execute("quit", TextWriter.Null);
        // Quit has written the save file into the data folder; Scenes.Reset lets the next start
        // read it back.
        Assert.True(File.Exists(Path.Combine(data, "CroodsData786.dat")));
        Scenes.Reset();
        string shown = StartHome();
        Assert.Equal(tribe, AccountInfo.TribeInstID);
        // The count is again the tribe's listed buildings plus the two mines.
        Assert.Equal(LocalDataManager.Instance.DataBank.TribeBuildingDB[1].Count + 2, WorldManager.Instance.BuildingList.size);
        Assert.Contains("UILabelMoney: " + LocalDataManager.Instance.DataBank.TribeDB[1].Money, shown);
    }
}
