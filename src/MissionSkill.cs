/*
 * Drives a learn-skill mission for the tribe's master avatar. Create counts at once if the master
 * already has the target skill, and each later study by the master of a matching skill counts one.
 * While CurStepValue is below 3, UpdateIndicator starts from the open hero home, the map's
 * back-to-home button, or the hero button. From there the pointer moves from the skill tab to the
 * first unstudied skill block and then to its study button, with each step gated on m_cur_step.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class MissionSkill : MissionBase
{
    protected override void Awake()
    {
        base.Awake();
        AvatarInfo.OnAvatarInstStudySkill += OnAvatarInstStudySkill;

        UIHome.OnUIHomeOpened += OnUIHomeOpened;
        UIHomeFuncSkillList.OnHomeSkillOpened += OnHomeSkillOpened;
        UIHomeSkillBlock.OnHomeSkillBlockOpened += OnHomeSkillBlockOpened;

        Common.OnGameStateChanged += OnHomeStateChanged;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        AvatarInfo.OnAvatarInstStudySkill -= OnAvatarInstStudySkill;

        UIHome.OnUIHomeOpened -= OnUIHomeOpened;
        UIHomeFuncSkillList.OnHomeSkillOpened -= OnHomeSkillOpened;

        UIHomeSkillBlock.OnHomeSkillBlockOpened -= OnHomeSkillBlockOpened;
        Common.OnGameStateChanged -= OnHomeStateChanged;
    }

    public override void Create(MissionInst inst)
    {
        base.Create(inst);

        // Achieved missions are skipped so they are not counted again, and a TargetID of 0 never
        // counts here.
        if (MyInst.MyStep != MissionStep.Achieve && MyData.TargetID > 0 )
        {
            AvatarInst avatar_inst = AccountInfo.MyTribe.MasterAvatarInst;
            // The scan stops at the first match, so at most one action is added.
            for (int i = 0; i < avatar_inst.MySkillIDs.Length; i++)
            {
                if (avatar_inst.MySkillIDs[i] == MyData.TargetID)
                {
                    DoMissionAction(1);
                    break;
                }
            }
        }
    }

    protected override void UpdateIndicator()
    {
        // At a step value of 3 or more nothing is pointed at, and base.UpdateIndicator is not
        // called either.
        if (MyInst.CurStepValue < 3)
        {
            base.UpdateIndicator();

            if (UIManager.Instance.CurUIHeroHome != null && UIManager.Instance.CurUIHeroHome.IsOpened)
            {
                // WaitUIMain is set first so the direct call passes OnUIHomeOpened's step check.
                m_cur_step = MStep.WaitUIMain;
                OnUIHomeOpened(UIManager.Instance.CurUIHeroHome);
            }
            else if (HomeManager.Instance != null && Common.Instance.CurGameState == Common.GameState.Map)
            {
                // None of this class's handlers checks WaitUITribeInfo. The flow resumes through
                // OnHomeStateChanged when the game state turns to Home.
                m_cur_step = MStep.WaitUITribeInfo;
                GameObject btn_hero_obj = GameObject.Find("BtnBackToHome");
                if (btn_hero_obj != null)
                {
                    Common.Instance.ShowUIPointerDelay(btn_hero_obj.GetComponent<UIButton>(), false, 0.3f);
                }
            }
            else
            {
                PoinToTribeButton("BtnHero");
            }
        }
    }

    void OnHomeStateChanged()
    {
        // The dialog and indicator are shown again only for the current mission, below step value
        // 3, in the home state.
        if (IsCurrentMission && MyInst.CurStepValue < 3 && HomeManager.Instance != null && Common.Instance.CurGameState == Common.GameState.Home)
        {
            TryToShowDialogAndIndicator();
        }
    }

    void OnUIHomeOpened(UIHome ownerui)
    {
        if (m_cur_step == MStep.WaitUIMain)
        {
            int skill_func_id = 1;
            // When the skill tab is already the current function, no tab pointer is shown.
            if (ownerui.CurFuncID != skill_func_id)
            {
                for (int i = 0; i < ownerui.FuncIconList.size; i++)
                {
                    UITabFuncIcon func_icon = ownerui.FuncIconList[i];
                    if (func_icon.MyFunc.ID == skill_func_id)
                    {
                        Common.Instance.ShowUIPointerDelay(func_icon.UIBtnMsgClick, true, 0.3f, new Vector3(-50, -50, 0));
                        break;
                    }
                }
            }
        }
    }

    void OnHomeSkillOpened(UIHomeFuncSkillList uiowner)
    {
        if (m_cur_step == MStep.WaitUIMain)
        {
            for (int i = 0; i < uiowner.SkillObjList.Count; i++)
            {
                UIHomeSkillBlock skill_block = uiowner.SkillObjList[i];
                // The first unstudied block gets the pointer and the step moves to PointButton. If
                // every skill is studied, the step stays WaitUIMain.
                if (skill_block.HasStudied == false)
                {
                    Common.Instance.ShowUIPointerDelay(skill_block.UIBtnClick, true, 0.3f);
                    m_cur_step = MStep.PointButton;
                    break;
                }
            }
        }
    }

    void OnHomeSkillBlockOpened(UIHomeSkillBlock uiblock)
    {
        // The study button gets the pointer only for an unstudied block that has the button.
        if ( m_cur_step == MStep.PointButton && uiblock.HasStudied == false && uiblock.UIBtnStudy!=null)
        {
            Common.Instance.ShowUIPointerDelay(uiblock.UIBtnStudy, true, 0.3f);
        }
    }

    void OnAvatarInstStudySkill(int inst_id, int skill_id)
    {
        // Only studies by the tribe's master avatar count.
        if (inst_id == MyInst.MyTribeInst.MasterInstID)
        {
            if (MyData.TargetID == 0 || MyData.TargetID == skill_id)
            {
                DoMissionAction(1);
            }
        }
    }
}
