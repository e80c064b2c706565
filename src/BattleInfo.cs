using UnityEngine;
using CroodsLibs;

/// <summary>
/// The battle the battle scene is to fight or replay: its combat type, the attacking and target
/// tribes and what it was fought for (TaskID; TargetInstID holds the box or island). It opens the
/// battle scene and logs the player's actions into the combat record that a replay plays back.
/// </summary>
public class BattleInfo
{
    public static BattleInfo Instance = new BattleInfo();

    public bool AutoPilot;
    public bool IsReplay;
    public CombatInst CurCombatInst;
    public CombatType CurCombatType = CombatType.None;
    public int FinishStars;
    public int TaskID;
    public int TribeInstID;
    public int TargetTribeInstID;
    public int TargetInstID;
    public string LoadingSceneName = string.Empty;

    /// <summary>
    /// Forgets the last battle; called once the home scene has used its result.
    /// </summary>
    public void Initial()
    {
        AutoPilot = false;
        IsReplay = false;
        CurCombatInst = null;
        CurCombatType = CombatType.None;
        FinishStars = 0;
        TaskID = 0;
        TribeInstID = 0;
        TargetTribeInstID = 0;
        TargetInstID = 0;
    }

    /// <summary>
    /// The target tribe of a task is found by BattleManager from the task data.
    /// </summary>
    public void BeginTask(int task_id, bool auto_pilot)
    {
        SetCombat(CombatType.Task, task_id, 0, 0);
        AutoPilot = auto_pilot;
        LoadBattleScene();
    }

    public void BeginCombatTribe(int task_id, int target_tribe_inst_id, int target_inst_id)
    {
        SetCombat(CombatType.PK, task_id, target_tribe_inst_id, target_inst_id);
        LoadBattleScene();
    }

    public void BeginCombatIslandTribe(int island_inst_id)
    {
        IslandInst island_inst = IslandInfo.Instance.GetIslandInst(island_inst_id);
        SetCombat(CombatType.Island, 0, island_inst.TargetID, island_inst_id);
        LoadBattleScene();
    }

    /// <summary>
    /// A pirate box names its pirates by tribe proto; that tribe is fought, generated at its
    /// grade when none exists yet. TaskID keeps the box's task so the boat map reopens on it.
    /// </summary>
    public void BeginCombatPirate(int box_inst_id)
    {
        BoxInst box_inst = BoxInfo.Instance.GetBoxInst(box_inst_id);
        int target_tribe_inst_id = box_inst.BindTargetID;
        if (box_inst.MyBindType == BindTargetType.TribeProto)
        {
            TribeInst pirate_tribe = TribeInfo.Instance.GetTribeInstByProtoID(box_inst.BindTargetID);
            if (pirate_tribe == null)
            {
                pirate_tribe = TribeInfo.Instance.GenerateTribeInst(0, box_inst.BindTargetID, string.Empty, 0, 0, false);
                pirate_tribe.UpgradeTribeAllBuildings(LocalDataManager.Instance.DataBank.TribeDB[box_inst.BindTargetID].Grade);
            }
            target_tribe_inst_id = pirate_tribe.ID;
        }

        SetCombat(CombatType.Pirate, box_inst.TaskID, target_tribe_inst_id, box_inst_id);
        LoadBattleScene();
    }

    public void BeginCombatReplay(CombatInst combat_inst)
    {
        int task_id = 0;
        if (combat_inst.MyType == CombatType.Task || combat_inst.MyType == CombatType.PK)
        {
            task_id = combat_inst.BoxInstID;
        }
        SetCombat(combat_inst.MyType, task_id, combat_inst.TargetTribeInstID, combat_inst.BoxInstID);
        TribeInstID = combat_inst.TribeInstID;
        IsReplay = true;
        CurCombatInst = combat_inst;
        LoadBattleScene();
    }

    private void SetCombat(CombatType combat_type, int task_id, int target_tribe_inst_id, int target_inst_id)
    {
        Initial();
        CurCombatType = combat_type;
        TaskID = task_id;
        TribeInstID = AccountInfo.TribeInstID;
        TargetTribeInstID = target_tribe_inst_id;
        TargetInstID = target_inst_id;
    }

    /// <summary>
    /// From home the battle loads through HomeManager, which settles the tribe power first;
    /// elsewhere through the loading scene, which loads LoadingSceneName.
    /// </summary>
    private void LoadBattleScene()
    {
        LoadingSceneName = "battle";
        if (HomeManager.Instance != null)
        {
            HomeManager.Instance.StartLoadingBattle();
        }
        else
        {
            Application.LoadLevel("loading");
        }
    }

    /// <summary>
    /// A battle can start when the tribe has fighters: its warriors or the avatar powering it,
    /// as BattleManager deploys them.
    /// </summary>
    public bool HasEnoughWarriors()
    {
        TribeInst my_tribe = AccountInfo.MyTribe;
        return my_tribe != null && (my_tribe.WarriorInstList.Count > 0 || my_tribe.GetPoweredAvatarInst() != null);
    }

    /// <summary>
    /// Opens the combat record when a live battle starts. Online the server creates it and
    /// BattleManager takes it from the reply; offline it is made here. Task and PK records keep
    /// the task, the others the box or island they were fought for.
    /// </summary>
    public void StartCombatLog(int tribe_inst_id, int target_tribe_inst_id)
    {
        if (CurCombatType == CombatType.None)
        {
            return;
        }

        TribeInstID = tribe_inst_id;
        TargetTribeInstID = target_tribe_inst_id;
        int box_inst_id = TargetInstID;
        if (CurCombatType == CombatType.Task || CurCombatType == CombatType.PK)
        {
            box_inst_id = TaskID;
        }

        CurCombatInst = null;
        if (AccountInfo.WorkingOnNetwork)
        {
            NetworkDispatcher.Instance.SubmitCombatInstCreate(tribe_inst_id, target_tribe_inst_id, CommonManager.Instance.CurDateTimeOA, CurCombatType, box_inst_id);
        }
        else
        {
            CurCombatInst = CombatInfo.Instance.GenerateCombatInst(CurCombatType, tribe_inst_id, target_tribe_inst_id, CommonManager.Instance.CurDateTimeOA, box_inst_id);
            CurCombatInst.IsFinished = false;
        }
    }

    /// <summary>
    /// Logs one player action at the current battle time. Online the server stores it (and sends
    /// it back with the combat); offline it goes straight into the combat record.
    /// </summary>
    public void AddPlayerAction(ActionType act_type, int target_id, int target_obj_id, float target_pos_x)
    {
        if (CurCombatInst == null || BattleManager.Instance == null)
        {
            return;
        }

        float act_time = BattleManager.Instance.CurBattleTime;
        if (AccountInfo.WorkingOnNetwork)
        {
            NetworkDispatcher.Instance.SubmitActionInstCreate(TribeInstID, CurCombatInst.ID, act_time, act_type, target_id, target_obj_id, target_pos_x);
        }
        else
        {
            ActionInst act_inst = new ActionInst();
            act_inst.IsLocal = true;
            act_inst.TribeInstID = TribeInstID;
            act_inst.CombatInstID = CurCombatInst.ID;
            act_inst.ActionTime = act_time;
            act_inst.PlayerActionType = act_type;
            act_inst.TargetID = target_id;
            act_inst.TargetObjcetID = target_obj_id;
            act_inst.TargetPosX = target_pos_x;
            CurCombatInst.UpdateActionInst(act_inst);
        }
    }
}
