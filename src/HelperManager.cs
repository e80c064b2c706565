/*
 * Runs the game's tutorial steps one after another. It picks the next unstarted step from the
 * helper table, subscribes handlers to the static game events named by that step's start and
 * finish trigger types, and collects the guide avatars named in the step's dialogue. When the step
 * starts, those avatars are frozen and the step shows either its dialogue or an indicator pointing
 * at a world object. Every event handler filters by TriggerObjID or TargetID and passes the event
 * to DoTriggerFunction, which starts the step after a short delay or moves it to PreFinish.
 * Finishing releases the avatars and subscriptions through ClearResources and loads the next step
 * at once. The indicator, mask, dialog queue and CurHelperData are inherited from HelperBase.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CroodsLibs;

/// <summary>
/// Runs one tutorial step taken from CurHelperData: a trigger event starts it, the guide avatars
/// are frozen and speak, an indicator points at a target, and a finish event or the indicator's
/// target being destroyed ends it. A step moves None -&gt; Start -&gt; PreFinish -&gt; Finished,
/// and each handler checks that stage so repeated or late events are ignored.
/// </summary>
public class HelperManager : HelperBase
{
    ///////////////////
    //    数据成员
    ///////////////////
    protected Avatar m_cur_avatar;
    /// <summary>
    /// Guide avatars for the current step, keyed by the proto ID used as RoleID in its dialogue.
    /// ShowAvatarTalk looks up speakers here, and ClearResources empties it together with the list
    /// below.
    /// </summary>
    private Dictionary<int, Avatar> m_helper_avatars;
    /// <summary>
    /// Holds the same avatars as the dictionary, in the order they were first found, so they can be
    /// frozen and released by index.
    /// </summary>
    private BetterList<Avatar> m_helper_avatar_list;
    /// <summary>
    /// The object passed with the event that started the step. ShowIndicator points at it when a
    /// Building target has no IndicatorTargetID.
    /// </summary>
    private GameBehaviour m_cur_triggered_obj;
    private GameBehaviour m_cur_indicator_target;
    /// <summary>
    /// This and the next field keep the trigger types that UpdateTrigger attached. ReleaseTrigger
    /// detaches exactly those, even if the step's own trigger fields have changed since.
    /// </summary>
    private LocalData.HelperTriggerType m_tmp_trigger_type;
    private LocalData.HelperTriggerType m_tmp_finish_trigger_type;
    /// <summary>
    /// Only OnFarmChangeState sets this, and nothing in this class sets it back to false. After the
    /// first farm state change, every finish trigger therefore goes through the 0.3 s delay in
    /// WaiToPreFinish.
    /// </summary>
    private bool m_farm_trigger = false;

    /// <summary>
    /// Undoes what PreInitialHelper and WaitToStartHelper set up. It detaches the trigger handlers,
    /// takes every guide avatar out of standby, and then forgets them so the next step collects its
    /// own set.
    /// </summary>
    protected override void ClearResources()
    {
        base.ClearResources();
        ReleaseTrigger();
        for (int i = 0; i < m_helper_avatar_list.size; i++)
        {
            Avatar avatar = m_helper_avatar_list[i];
            UpdateAvatarStatus(avatar, false);
        }
        m_helper_avatar_list.Clear();
        m_helper_avatars.Clear();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Removes the handler that Awake added, so the static event keeps no reference to a
        // destroyed manager.
        DragController.OnDragControlClick -= OnDragControlClick;
    }

    ///////////////////
    //    成员方法
    ///////////////////
    protected override void Awake()
    {
        base.Awake();
        DragController.OnDragControlClick += OnDragControlClick;
        // These collections must exist before LoadCurHelper, which may run from the base Awake,
        // fills them through PreInitialHelper.
        m_dialog_queue = new Queue<LocalData.DialogData>();
        m_helper_avatars = new Dictionary<int, Avatar>();
        m_helper_avatar_list = new BetterList<Avatar>();
    }

    /// <summary>
    /// Each drag-control click moves the dialogue on by one line, but only while a step is loaded.
    /// </summary>
    private void OnDragControlClick(GameObject obj)
    {
        if (CurHelperData != null)
        {
            TryShowNextDialog();
        }
    }

    /// <summary>
    /// The current step is the first in the table, by ID, that has not started yet; a step with no
    /// trigger event starts at once.
    /// </summary>
    protected override void LoadCurHelper()
    {
        // Picks the smallest ID among steps still in None. With IDs 1 (Finished), 3 (None) and 5
        // (None), step 3 is chosen, whatever order the dictionary returns them in.
        CurHelperData = null;
        foreach (LocalData.HelperData data in LocalDataManager.Instance.DataBank.HelperDB.Values)
        {
            if (data.MyStage == LocalData.HelperStage.None && (CurHelperData == null || data.ID < CurHelperData.ID))
            {
                CurHelperData = data;
            }
        }
        if (CurHelperData != null)
        {
            // Runs for every loaded step, so the trigger handlers and avatars are ready before any
            // start event can arrive.
            PreInitialHelper();
            if (CurHelperData.MyTriggerType == LocalData.HelperTriggerType.None)
            {
                StartHelper();
            }
        }
    }

    protected override void PreInitialHelper ()
    {
        base.PreInitialHelper();

        // Subscribes to both the start and the finish event now, so a finish event can be caught
        // as soon as the step has started.
        UpdateTrigger();

        // Builds the indicator hidden under the block root. ShowIndicator activates it once a
        // target is found, and OnIndicatorDestroy ends the step if that target goes away.
        if (CurHelperData.MyIndicatorTargetType != LocalData.HelperTargetType.None
            && PrefabUIIndicator != null)
        {
            GameObject go = Common.CreateObject(PrefabUIIndicator, WorldManager.Instance.BlockRoot);
            m_cur_indicator = go.GetComponent<UIHelpIndicator>();
            m_cur_indicator.OnIndicatorDestroy = OnIndicatorDestroy;
            go.SetActive(false);
        }

        if (CurHelperData.DialogID > 0
            && LocalDataManager.Instance.DataBank.DialogDB.ContainsKey(CurHelperData.DialogID))
        {
            List<LocalData.DialogData> dialogs = LocalDataManager.Instance.DataBank.DialogDB[CurHelperData.DialogID];
            for (int i = 0; i < dialogs.Count; i++)
            {
                LocalData.DialogData dialog = dialogs[i];
                // Only dialogue lines with a positive RoleID and Type 0 name guide avatars. A role
                // that appears on several lines is collected once, because InitialAvatar reuses
                // the cached avatar.
                if (dialog.RoleID > 0
                    && dialog.Type == 0)
                {
                    InitialAvatar(dialog.RoleID);
                }
            }
        }
    }

    /// <summary>
    /// Returns the cached avatar, or looks it up in the world by proto ID. A failed lookup returns
    /// null and is not cached, so a later call tries the lookup again.
    /// </summary>
    private Avatar InitialAvatar(int avatar_id)
    {
        Avatar avatar = null;
        if (m_helper_avatars.ContainsKey(avatar_id))
        {
            avatar = m_helper_avatars[avatar_id];
        }
        else
        {
            avatar = WorldManager.Instance.FindAvatarByProtoID(avatar_id);
            if (avatar != null)
            {
                m_helper_avatars.Add(avatar_id, avatar);
                m_helper_avatar_list.Add(avatar);
            }
        }
        return avatar;
    }

    /// <summary>
    /// With standby true, the avatar idles, gains an out-of-control hold and is put in WaitingState
    /// unless it is already there. With false, the hold is released and the previous state is
    /// restored only if the avatar is still waiting, so a state change made in the meantime is
    /// kept.
    /// </summary>
    private void UpdateAvatarStatus(Avatar avatar, bool standby)
    {
        if (standby)
        {
            avatar.PlayAnimation("Idle", false);
            avatar.AppendOutOfControl();
            if (!(avatar.CurActStateMachine.CurState is WaitingState))
            {
                avatar.CurActStateMachine.ChangeState(WaitingState.Instance);
            }
        }
        else
        {
            avatar.ReleaseOutOfControl();
            if (avatar.CurActStateMachine.CurState is WaitingState)
            {
                avatar.CurActStateMachine.RevertToPrevState();
            }
        }
    }

    private void StartHelper()
    {
        // The start is delayed through a coroutine, so all starts, including those from trigger
        // handlers, go through the stage check in WaitToStartHelper.
        StartCoroutine(WaitToStartHelper());
    }

    private IEnumerator WaitToStartHelper()
    {
        // The stage is checked after the wait. Two start events within 0.2 s schedule two
        // coroutines, and the second finds Start and does nothing.
        yield return new WaitForSeconds(0.2f);

        if (CurHelperData.MyStage == LocalData.HelperStage.None)
        {
            CurHelperData.MyStage = LocalData.HelperStage.Start;

            if (m_cur_mask_obj != null)
            {
                m_cur_mask_obj.SetActive(true);
            }

            // A TriggerOnce step clears its TriggerType once it has started.
            if (CurHelperData.TriggerOnce
                && CurHelperData.TriggerType > 0)
            {
                CurHelperData.TriggerType = 0;
            }

            for (int i = 0; i < m_helper_avatar_list.size; i++)
            {
                Avatar avatar = m_helper_avatar_list[i];
                // Inactive guide avatars are shown again before they are frozen, so they can take
                // part in the step.
                if (!avatar.gameObject.activeSelf)
                {
                    avatar.gameObject.SetActive(true);
                }
                UpdateAvatarStatus(avatar, true);
            }

            // Dialogue comes first when the step has dialogue; otherwise the indicator is tried at
            // once.
            if (CurHelperData != null
                && CurHelperData.DialogID > 0
                && LocalDataManager.Instance.DataBank.DialogDB.ContainsKey(CurHelperData.DialogID))
            {
                ShowDialog();
            }
            else
            {
                TryShowIndicator(true);
            }
        }
    }

    /// <summary>
    /// Chooses the target by type. Farm takes the first farm in the list. Building takes the first
    /// building with IndicatorTargetID, or, when that ID is 0, the object that started the step.
    /// Avatar and Makeup are looked up by IndicatorTargetID. If nothing is found, the indicator
    /// stays hidden. For example, a Building step with ID 0 started by BuildingCreated for building
    /// B points at B.
    /// </summary>
    protected override void ShowIndicator()
    {

        if (m_cur_indicator != null)
        {
            // Cleared first, so a target from an earlier call is never reused when this lookup
            // fails.
            m_cur_indicator_target = null;
            if (CurHelperData.MyIndicatorTargetType == LocalData.HelperTargetType.Farm
                && WorldManager.Instance.FarmList.size > 0)
            {
                m_cur_indicator_target = WorldManager.Instance.FarmList[0];
            }
            else if (CurHelperData.MyIndicatorTargetType == LocalData.HelperTargetType.Building)
            {
                if (CurHelperData.IndicatorTargetID > 0)
                {
                    Building[] buildings = WorldManager.Instance.FindBuildingsByID(CurHelperData.IndicatorTargetID);
                    if (buildings.Length > 0)
                    {
                        m_cur_indicator_target = buildings[0];
                    }
                }
                else if (m_cur_triggered_obj != null)
                {
                    m_cur_indicator_target = m_cur_triggered_obj;
                }
            }
            else if (CurHelperData.MyIndicatorTargetType == LocalData.HelperTargetType.Avatar && CurHelperData.IndicatorTargetID > 0)
            {
                m_cur_indicator_target = WorldManager.Instance.FindAvatarByProtoID(CurHelperData.IndicatorTargetID);
            }
            else if (CurHelperData.MyIndicatorTargetType == LocalData.HelperTargetType.Makeup && CurHelperData.IndicatorTargetID > 0)
            {
                m_cur_indicator_target = WorldManager.Instance.FindMakeup(CurHelperData.IndicatorTargetID);
            }

            if (m_cur_indicator_target != null)
            {
                m_cur_indicator.gameObject.SetActive(true);
                m_cur_indicator.SetTarget(m_cur_indicator_target);
                // The camera follows the target unless the step leaves it free. A makeup is
                // followed through its owner.
                if (!CurHelperData.FreeCamera)
                {
                    if (m_cur_indicator_target is Makeup)
                        WorldManager.Instance.SetBindingCamera((((Makeup)m_cur_indicator_target).Owner as GameBehaviour), 0.5f);
                    else
                        WorldManager.Instance.SetBindingCamera(m_cur_indicator_target, 0.5f);
                }
                if (AutoPilot)
                {
                    // In autopilot, the target is clicked one second after the indicator appears,
                    // as a player would click it.
                    StartCoroutine(WaitToAutoPilot(m_cur_indicator_target));
                }
            }
        }
    }

    private IEnumerator WaitToAutoPilot(GameBehaviour target)
    {
        yield return new WaitForSeconds(1f);
        target.OnClick();
    }

    private void OnIndicatorDestroy(GameBehaviour target)
    {
        // Ends the step only if the destroyed object is still the indicator's current target. The
        // false argument marks the end as caused by the destroyed target, not by a finish event.
        if (m_cur_indicator != null && m_cur_indicator.MyTarget == target)
        {
            PreFinishHelper(false);
        }
    }

    /// <summary>
    /// Records both trigger types before attaching them, so ReleaseTrigger can detach the same pair
    /// later.
    /// </summary>
    private void UpdateTrigger()
    {
        m_tmp_trigger_type = CurHelperData.MyTriggerType;
        m_tmp_finish_trigger_type = CurHelperData.MyFinishTriggerType;
        AttachTriggerFunctions(m_tmp_trigger_type);
        AttachTriggerFunctions(m_tmp_finish_trigger_type);
    }

    private void ReleaseTrigger()
    {
        DetachTriggerFunctions(m_tmp_trigger_type);
        DetachTriggerFunctions(m_tmp_finish_trigger_type);
    }

    protected override bool ShowAvatarTalk(LocalData.DialogData dialog)
    {
        // Returns false when the line's role is not a guide avatar of this step or has no talk
        // bubble, so the caller knows nothing was shown.
        bool result = false;
        if (m_helper_avatars.ContainsKey(dialog.RoleID))
        {
            // Remembered so that CloseAvatarTalk closes the bubble of the avatar that last spoke.
            m_cur_avatar = m_helper_avatars[dialog.RoleID];
            if (m_cur_avatar.CurAvatarTalk != null)
            {
                if (dialog.BindCamera)
                {
                    WorldManager.Instance.SetBindingCamera(m_cur_avatar, 0.5f);
                }
                m_cur_avatar.FaceTo(dialog.FaceToLeft);
                m_cur_avatar.CurAvatarTalk.Talk(true, dialog.Words, 250, 600f);
                result = true;
            }
        }
        return result;
    }

    protected override void CloseAvatarTalk()
    {
        if (m_cur_avatar != null && m_cur_avatar.CurAvatarTalk != null)
        {
            m_cur_avatar.CurAvatarTalk.CloseTalk();
        }
    }

    /// <summary>
    /// Handles one trigger event for both phases. It starts the step only while it is still
    /// None, and acts as the finish trigger only after it has started. If both types are the
    /// same, the first event starts the step and a later one finishes it.
    /// </summary>
    private void DoTriggerFunction(LocalData.HelperTriggerType trigger_type, GameBehaviour target)
    {
        //系统自动引导
        if (CurHelperData.MyTriggerType == trigger_type
            && CurHelperData.MyStage == LocalData.HelperStage.None)
        {
            // Kept for ShowIndicator, which may point at this object.
            m_cur_triggered_obj = target;
            StartHelper();
        }
        else if(CurHelperData.MyFinishTriggerType == trigger_type
            && CurHelperData.MyStage != LocalData.HelperStage.None)
        {
            // While the farm flag is set, PreFinishHelper is called after a short delay instead of
            // at once.
            if (m_farm_trigger)
            {
                StartCoroutine(WaiToPreFinish());
            }
            else
            {
                PreFinishHelper(true);
            }
        }
    }

    private IEnumerator WaiToPreFinish()
    {
        yield return new WaitForSeconds(0.3f);
        PreFinishHelper(true);
    }

    /// <summary>
    /// Runs at most once per step: the stage check skips None, PreFinish and Finished. Steps
    /// with a TaskID hand over to a battle task and only start it when TaskHeroID is positive;
    /// FinishHelper is not called on that path.
    /// </summary>
    public override void PreFinishHelper(bool trigger_finish)
    {
        if (CurHelperData.MyStage != LocalData.HelperStage.None
            && CurHelperData.MyStage != LocalData.HelperStage.PreFinish
            && CurHelperData.MyStage != LocalData.HelperStage.Finished)
        {
            // The stage moves to PreFinish before any other step is taken, so a second finish
            // event or a destroyed target arriving later is ignored.
            CurHelperData.MyStage = LocalData.HelperStage.PreFinish;
            if (CurHelperData.TaskID > 0)
            {
                int hero_id = CurHelperData.TaskHeroID;
                if (hero_id > 0)
                {
                    // On the task path with a TaskHeroID of 0 or less, nothing more happens here,
                    // and the step stays in PreFinish.
                    BattleInfo.Instance.BeginTask(CurHelperData.TaskID, AutoPilot);
                }
            }
            else
            {
                FinishHelper(trigger_finish);
            }
        }
    }

    /// <summary>
    /// Acts only in PreFinish. The step with ID 0 sends each guide avatar to the home building.
    /// Other steps send avatars from other tribes 2500 units along x past EndLine. The stage is not
    /// set to Finished here, but LoadCurHelper only picks steps in None, so this step is not chosen
    /// again.
    /// </summary>
    protected override void FinishHelper(bool trigger_finish)
    {
        //先结束引导静态，再结束引导自身，清理资源
        if (CurHelperData.MyStage == LocalData.HelperStage.PreFinish)
        {
            for (int i = 0; i < m_helper_avatar_list.size; i++)
            {
                Avatar avatar = m_helper_avatar_list[i];
                if (CurHelperData.ID == 0)
                {
                    //Find back to HomeBuilding
                    if (WorldManager.Instance.MyHome != null)
                    {
                        avatar.MoveToTargetPos(WorldManager.Instance.MyHome, true);
                    }
                }
                else if (avatar.MyInst.TribeInstID != AccountInfo.MyTribe.ID)
                {
                    avatar.CancelWalk(false);
                    avatar.MoveToPos(WorldManager.Instance.EndLine + new Vector3(2500, 0, 0), null);
                }
            }
            // Must run before LoadCurHelper. PreInitialHelper overwrites the stored trigger types
            // and fills the avatar collections, so reversing the order would detach the new step's
            // handlers and leave the old ones attached.
            ClearResources();
            LoadCurHelper();
        }
    }

    /// <summary>
    /// Maps a trigger type to the static event it listens on. Empty cases subscribe nothing. When a
    /// step's start and finish types are equal, the handler is added twice and runs twice for each
    /// event; DetachTriggerFunctions removes it twice to match.
    /// </summary>
    private void AttachTriggerFunctions(LocalData.HelperTriggerType trigger_type)
    {
        switch (trigger_type)
        {
        case LocalData.HelperTriggerType.TribeUpgrade:
            break;

        case LocalData.HelperTriggerType.BuildingCreated:
            WorldManager.OnCreateBuilding += OnCreateBuilding;
            break;

        case LocalData.HelperTriggerType.BuildingUpgrade:
            BuildingInfo.OnBuildingUpgrade += OnBuildingUpgrade;
            break;

        case LocalData.HelperTriggerType.BuildingCheckIn:
            Building.OnBuildingCheckIn += OnBuildingCheckIn;
            break;

        case LocalData.HelperTriggerType.BuildingSetWorker:
            break;

        case LocalData.HelperTriggerType.BuildingFinishBuild:
            Building.OnBuildingFinishBuild += OnBuildingFinishBuild;
            break;

        case LocalData.HelperTriggerType.BuildingStorageGather:
            Building.OnStorageGatherToWarehouse += OnStorageGatherToWarehouse;
            break;

        case LocalData.HelperTriggerType.BuildingChangeMakeup:
            Building.OnBuildingMakeupChange += OnBuildingMakeupChange;
            break;

        case LocalData.HelperTriggerType.FuncUISelectMakeup:
            UIHouseFuncMakeupContent.OnMakeupSelected += OnMakeupSelected;
            break;

        case LocalData.HelperTriggerType.FuncUISelectSkill:
            UIHomeFuncSkillTree.OnFuncSelectSkill += OnSkillSelected;
            break;

        case LocalData.HelperTriggerType.FuncUISelectEquip:
            break;

        case LocalData.HelperTriggerType.BuildingUIOpen:
            Building.OnBuildingUIOpen += OnBuildingUIOpen;
            break;

        case LocalData.HelperTriggerType.BuildingUIClose:
            break;

        case LocalData.HelperTriggerType.FactoryAddProduce:
            break;

        case LocalData.HelperTriggerType.FactoryFinishProduce:
            break;

        case LocalData.HelperTriggerType.AvatarInstUpdated:
            break;

        case LocalData.HelperTriggerType.AvatarUpgrade:
            AvatarInfo.OnAvatarInstUpgrade += OnAvatarUpgrade;
            break;

        case LocalData.HelperTriggerType.AvatarStudySkill:
            AvatarInfo.OnAvatarInstStudySkill += OnAvatarStudySkill;
            break;

        case LocalData.HelperTriggerType.AvatarForgetSkill:
            AvatarInfo.OnAvatarInstForgetSkill += OnAvatarForgetSkill;
            break;

        case LocalData.HelperTriggerType.AvatarEquipStrength:
            break;

        case LocalData.HelperTriggerType.AvatarEquipMake:
            break;

        case LocalData.HelperTriggerType.FuncUIOpen:
            break;

        case LocalData.HelperTriggerType.FuncUIClose:
            break;

        default:
            break;
        }
    }
        

    /// <summary>
    /// Must mirror AttachTriggerFunctions case for case. A type attached there but not removed here
    /// would keep calling this manager after the step ends.
    /// </summary>
    private void DetachTriggerFunctions(LocalData.HelperTriggerType trigger_type)
    {
        switch (trigger_type)
        {
        case LocalData.HelperTriggerType.TribeUpgrade:
            break;

        case LocalData.HelperTriggerType.BuildingCreated:
            WorldManager.OnCreateBuilding -= OnCreateBuilding;
            break;

        case LocalData.HelperTriggerType.BuildingUpgrade:
            BuildingInfo.OnBuildingUpgrade -= OnBuildingUpgrade;
            break;

        case LocalData.HelperTriggerType.BuildingCheckIn:
            Building.OnBuildingCheckIn -= OnBuildingCheckIn;
            break;

        case LocalData.HelperTriggerType.BuildingSetWorker:
            break;

        case LocalData.HelperTriggerType.BuildingFinishBuild:
            Building.OnBuildingFinishBuild -= OnBuildingFinishBuild;
            break;

        case LocalData.HelperTriggerType.BuildingStorageGather:
            Building.OnStorageGatherToWarehouse -= OnStorageGatherToWarehouse;
            break;

        case LocalData.HelperTriggerType.BuildingChangeMakeup:
            Building.OnBuildingMakeupChange -= OnBuildingMakeupChange;
            break;

        case LocalData.HelperTriggerType.FuncUISelectMakeup:
            UIHouseFuncMakeupContent.OnMakeupSelected -= OnMakeupSelected;
            break;

        case LocalData.HelperTriggerType.FuncUISelectSkill:
            UIHomeFuncSkillTree.OnFuncSelectSkill -= OnSkillSelected;
            break;

        case LocalData.HelperTriggerType.FuncUISelectEquip:
            break;

        case LocalData.HelperTriggerType.BuildingUIOpen:
            Building.OnBuildingUIOpen -= OnBuildingUIOpen;
            break;

        case LocalData.HelperTriggerType.BuildingUIClose:
            break;

        case LocalData.HelperTriggerType.FactoryAddProduce:
            break;

        case LocalData.HelperTriggerType.FactoryFinishProduce:
            break;

        case LocalData.HelperTriggerType.AvatarInstUpdated:
            break;

        case LocalData.HelperTriggerType.AvatarUpgrade:
            AvatarInfo.OnAvatarInstUpgrade -= OnAvatarUpgrade;
            break;

        case LocalData.HelperTriggerType.AvatarStudySkill:
            AvatarInfo.OnAvatarInstStudySkill -= OnAvatarStudySkill;
            break;

        case LocalData.HelperTriggerType.AvatarForgetSkill:
            AvatarInfo.OnAvatarInstForgetSkill -= OnAvatarForgetSkill;
            break;

        case LocalData.HelperTriggerType.AvatarEquipStrength:
            break;

        case LocalData.HelperTriggerType.AvatarEquipMake:
            break;

        case LocalData.HelperTriggerType.FuncUIOpen:
            break;

        case LocalData.HelperTriggerType.FuncUIClose:
            break;

        default:
            break;
        }
    }

    #region 触发引导函数

    /// <summary>
    /// In these handlers a TriggerObjID or TargetID of 0 means any object. Here the UI function
    /// type, cast to int, is compared with TargetID.
    /// </summary>
    private void OnUIFuncOpened(GameBehaviour owner, LocalData.UIFuncType func_type)
    {
        if (CurHelperData.TargetID == 0 || (int)func_type == CurHelperData.TargetID)
        {
            DoTriggerFunction(LocalData.HelperTriggerType.FuncUIOpen, owner);
        } 
    }

    private void OnUIFuncClosed(GameBehaviour owner, LocalData.UIFuncType func_type)
    {
        if (CurHelperData.TargetID == 0 || (int)func_type == CurHelperData.TargetID)
        {
            DoTriggerFunction(LocalData.HelperTriggerType.FuncUIClose, owner);
        }
    }

    private void OnEquipInstUpgrade(int inst_id)
    {
        DoTriggerFunction(LocalData.HelperTriggerType.AvatarEquipStrength, null);
    }

    private void OnEquipInstEvolution(int inst_id)
    {
        DoTriggerFunction(LocalData.HelperTriggerType.AvatarEquipMake, null);
    }

    private void OnAvatarInstUpdate(int inst_id)
    {
        // If the instance cannot be found, this event can only match a step whose TriggerObjID is
        // 0.
        AvatarInst avatar_inst = AvatarInfo.Instance.GetAvatarInst(inst_id);
        if (CurHelperData.TriggerObjID == 0 
            || (avatar_inst != null && CurHelperData.TriggerObjID == avatar_inst.ProtoID))
        {
            DoTriggerFunction(LocalData.HelperTriggerType.AvatarInstUpdated, null);
        }
    }

    private void OnAvatarUpgrade(AvatarInst inst)
    {
        if (CurHelperData.TriggerObjID == 0 
            || (inst != null && CurHelperData.TriggerObjID == inst.ProtoID))
        {
            DoTriggerFunction(LocalData.HelperTriggerType.AvatarUpgrade, null);
        }
    }

    private void OnAvatarStudySkill(int inst_id, int skill_id)
    {
        AvatarInst avatar_inst = AvatarInfo.Instance.GetAvatarInst(inst_id);
        if (CurHelperData.TriggerObjID == 0 
            || (avatar_inst!= null && CurHelperData.TriggerObjID == avatar_inst.ProtoID))
        {
            DoTriggerFunction(LocalData.HelperTriggerType.AvatarStudySkill, null);
        }
    }

    private void OnAvatarForgetSkill(int inst_id, int skill_id)
    {
        AvatarInst avatar_inst = AvatarInfo.Instance.GetAvatarInst(inst_id);
        if (CurHelperData.TriggerObjID == 0 
            || (avatar_inst != null && CurHelperData.TriggerObjID == avatar_inst.ProtoID))
        {
            DoTriggerFunction(LocalData.HelperTriggerType.AvatarForgetSkill, null);
        }
    }

    private void OnCreateBuilding(Building building)
    {
        if (CurHelperData.TriggerObjID == 0 
            || CurHelperData.TriggerObjID == building.ProtoID)
        {
            DoTriggerFunction(LocalData.HelperTriggerType.BuildingCreated, building);
        }
    }

    /// <summary>
    /// Both filters must pass. For example, with TriggerObjID 0 and TargetID 7, any building
    /// finishing product 7 triggers the step.
    /// </summary>
    private void OnProduceFinish(Building building, int product_id)
    {
        if (CurHelperData.TriggerObjID == 0
            || building.ProtoID == CurHelperData.TriggerObjID)
        {
            if (CurHelperData.TargetID == 0
                || product_id == CurHelperData.TargetID)
            {
                DoTriggerFunction(LocalData.HelperTriggerType.FactoryFinishProduce, building);
            }
        }
    }

    private void OnProduceAddQueue(Building building, int product_id)
    {
        if (CurHelperData.TriggerObjID == 0
            || building.ProtoID == CurHelperData.TriggerObjID)
        {
            if (CurHelperData.TargetID == 0
                || product_id == CurHelperData.TargetID)
            {
                DoTriggerFunction(LocalData.HelperTriggerType.FactoryAddProduce, building);
            }
        }
    }

    private void OnBuildingUIOpen(Building building)
    {
        if (CurHelperData.TriggerObjID == 0
            || building.ProtoID == CurHelperData.TriggerObjID)
        {
            DoTriggerFunction(LocalData.HelperTriggerType.BuildingUIOpen, building);
        }
    }

    private void OnBuildingUIClosed(int building_id)
    {
        if (CurHelperData.TriggerObjID == 0
            || building_id == CurHelperData.TriggerObjID)
        {
            GameBehaviour owner = null;
            Building[] buildings = WorldManager.Instance.FindBuildingsByID(building_id);
            if (buildings.Length > 0)
            {
                owner = buildings[0];
            }
            DoTriggerFunction(LocalData.HelperTriggerType.BuildingUIClose, owner);
        }
    }

    /// <summary>
    /// Fires when the player's tribe reaches at least TriggerObjValue. For example, grade 3 with a
    /// value of 3 triggers the step, and the home building, if present, is passed as the object.
    /// </summary>
    private void OnTribeInstUpdate(int id)
    {
        if (HomeManager.Instance != null
            && AccountInfo.MyTribe.ID == id
            && AccountInfo.MyTribe.Grade >= CurHelperData.TriggerObjValue)
        {
            GameBehaviour owner = null;
            if (WorldManager.Instance.MyHome != null)
            {
                owner = WorldManager.Instance.MyHome;
            }
            DoTriggerFunction(LocalData.HelperTriggerType.TribeUpgrade, owner);
        }
    }

    private void OnBuildingUpgrade(BuildingInst inst)
    {
        // Unlike most handlers, there is no 0 wildcard here: the proto ID must match, and the
        // grade must reach TriggerObjValue. For example, a building with ID 12 upgraded to grade 2
        // triggers a step with ID 12 and value 2, but not one with value 3.
        if (inst.ProtoID == CurHelperData.TriggerObjID
            && inst.Grade >= CurHelperData.TriggerObjValue)
        {
            GameBehaviour owner = null;
            Building[] buildings = WorldManager.Instance.FindBuildingsByID(inst.ProtoID);
            if (buildings.Length > 0)
            {
                owner = buildings[0];
            }
            DoTriggerFunction(LocalData.HelperTriggerType.BuildingUpgrade, owner);
        }
    }

    private void OnSkillSelected(int avatar_id, int skill_id)
    {
        // Here TriggerObjID is compared with the selected skill ID, not with the avatar.
        if (CurHelperData.TriggerObjID == 0
            || skill_id == CurHelperData.TriggerObjID)
        {
            DoTriggerFunction(LocalData.HelperTriggerType.FuncUISelectSkill, null);
        }
    }

    private void OnMakeupSelected(Building building, int makeup_id)
    {
        if (CurHelperData.TriggerObjID == 0
            || building.ProtoID == CurHelperData.TriggerObjID)
        {
            DoTriggerFunction(LocalData.HelperTriggerType.FuncUISelectMakeup, building);
        }
    }

    private void OnSelectEquip(Building building, LocalData.EquipType equip_type)
    {
        if (CurHelperData.TriggerObjID == 0
            || building.ProtoID == CurHelperData.TriggerObjID)
        {
            DoTriggerFunction(LocalData.HelperTriggerType.FuncUISelectEquip, building);
        }
    }

    private void OnBuildingMakeupChange(Building building)
    {
        if (CurHelperData.TriggerObjID == 0
            || building.ProtoID == CurHelperData.TriggerObjID)
        {
            DoTriggerFunction(LocalData.HelperTriggerType.BuildingChangeMakeup, building);
        }
    }

    private void OnBuildingOwerChange(Building building)
    {
        if (CurHelperData.TriggerObjID == 0
            || building.ProtoID == CurHelperData.TriggerObjID)
        {
            DoTriggerFunction(LocalData.HelperTriggerType.BuildingSetOwner, building);
        }
    }

    private void OnStorageGatherToWarehouse(Building building)
    {
        if (CurHelperData.TriggerObjID == 0
            || building.ProtoID == CurHelperData.TriggerObjID)
        {
            DoTriggerFunction(LocalData.HelperTriggerType.BuildingStorageGather, building);
        }
    }

    private void OnBuildingFinishBuild(Building building)
    {
        if (CurHelperData.TriggerObjID == 0
            || building.ProtoID == CurHelperData.TriggerObjID)
        {
            DoTriggerFunction(LocalData.HelperTriggerType.BuildingFinishBuild, building);
        }
    }

    private void OnBuildingCheckIn(Building building, Avatar avatar)
    {
        if (building.MyInst != null)
        {
            if (CurHelperData.TriggerObjID == 0
                || building.ProtoID == CurHelperData.TriggerObjID)
            {
                // && binds tighter than ||, so this reads (TargetID is 0 and the building is Idle)
                // or TargetID equals the avatar's proto ID. For example, TargetID 0 with a busy
                // building does not trigger the step.
                if (CurHelperData.TargetID == 0
                    && building.MyInst.MyState == BuildingInstState.Idle
                    || CurHelperData.TargetID == avatar.ProtoID)
                {
                    DoTriggerFunction(LocalData.HelperTriggerType.BuildingCheckIn, building);
                }
            }
        }
    }

    private void OnBuildingSetWorker(Building building, Avatar avatar)
    {
        if (building.MyInst != null)
        {
            // Applies the same avatar-or-idle rule as OnBuildingCheckIn, written with parentheses
            // and checked before the building filter.
            if (CurHelperData.TargetID == avatar.ProtoID
                || (CurHelperData.TargetID == 0 && building.MyInst.MyState == BuildingInstState.Idle))
            {
                if (CurHelperData.TriggerObjID == 0
                    || building.ProtoID == CurHelperData.TriggerObjID)
                {
                    DoTriggerFunction(LocalData.HelperTriggerType.BuildingSetWorker, building);
                }
            }
        }
    }

    private void OnFarmChangeState(FarmBlock farm, FarmBlockState last_state, FarmBlockState new_state)
    {
        // Set before dispatching, so a finish reached through this event is already delayed.
        m_farm_trigger = true;

        // The new state is read from the farm instance rather than from the new_state argument.
        // Growing maps to FarmSeed, GrowUp to FarmGrowup and Waiting to FarmGather; any other
        // state triggers nothing.
        if (farm.MyInst.MyState == FarmBlockState.Growing)
        {
            DoTriggerFunction(LocalData.HelperTriggerType.FarmSeed, farm);
        }
        else if (farm.MyInst.MyState == FarmBlockState.GrowUp)
        {
            DoTriggerFunction(LocalData.HelperTriggerType.FarmGrowup, farm);
        }
        else if (farm.MyInst.MyState == FarmBlockState.Waiting)
        {
            DoTriggerFunction(LocalData.HelperTriggerType.FarmGather, farm);
        }
    }
    #endregion
}
