/*
 * Drives a skill-evolution mission for the master avatar, with the learn-skill pointer flow aimed
 * instead at studied skills and their evolution button. Create counts at once when the master
 * holds the target skill with a class above zero, and each evolution by the master of a matching
 * skill counts one. Below step value 3, UpdateIndicator starts from the hero home, the map's
 * back-to-home button, or the hero button. The state-change handler also requires
 * CheckCurrentMyTribe to pass, and the handlers move through WaitUIMain and PointButton.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class MissionSkillEvolution : MissionBase
{
    protected override void Awake()
    {
        base.Awake();
        AvatarInfo.OnAvatarInstEvolutionSkill += OnAvatarInstEvolutionSkill;

        UIHome.OnUIHomeOpened += OnUIHomeOpened;
        UIHomeFuncSkillList.OnHomeSkillOpened += OnHomeSkillOpened;
        UIHomeSkillBlock.OnHomeSkillBlockOpened += OnHomeSkillBlockOpened;

        Common.OnGameStateChanged += OnHomeStateChanged;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        AvatarInfo.OnAvatarInstEvolutionSkill -= OnAvatarInstEvolutionSkill;

        UIHome.OnUIHomeOpened -= OnUIHomeOpened;
        UIHomeFuncSkillList.OnHomeSkillOpened -= OnHomeSkillOpened;

        UIHomeSkillBlock.OnHomeSkillBlockOpened -= OnHomeSkillBlockOpened;
        Common.OnGameStateChanged -= OnHomeStateChanged;
    }

    public override void Create(MissionInst inst)
    {
        base.Create(inst);

        if (MyInst.MyStep != MissionStep.Achieve && MyData.TargetID > 0)
        {
            AvatarInst avatar_inst = AccountInfo.MyTribe.MasterAvatarInst;
            for (int i = 0; i < avatar_inst.MySkillIDs.Length; i++)
            {
                // SkillClasses is read at the same index as MySkillIDs. For example, with IDs [5,
                // 9] and classes [0, 2], target 9 counts and target 5 does not.
                if (avatar_inst.MySkillIDs[i] == MyData.TargetID && avatar_inst.SkillClasses[i] > 0)
                {
                    DoMissionAction(1);
                    break;
                }
            }
        }
    }

    protected override void UpdateIndicator()
    {
        if (MyInst.CurStepValue < 3)
        {
            base.UpdateIndicator();

            if (UIManager.Instance.CurUIHeroHome != null && UIManager.Instance.CurUIHeroHome.IsOpened)
            {
                m_cur_step = MStep.WaitUIMain;
                OnUIHomeOpened(UIManager.Instance.CurUIHeroHome);
            }
            else if (HomeManager.Instance != null && Common.Instance.CurGameState == Common.GameState.Map)
            {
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
        // Leaves early unless CheckCurrentMyTribe is true, a check the learn-skill mission does
        // not make.
        if (Common.Instance.CheckCurrentMyTribe() == false)
            return;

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
                // The first studied block is the target here, where the learn-skill mission looks
                // for an unstudied one.
                if (skill_block.HasStudied)
                {
                    m_cur_step = MStep.PointButton;

                    // If the detail panel already shows this skill, control skips the block
                    // pointer and goes straight to the evolution button through
                    // OnHomeSkillBlockOpened.
                    if (uiowner.UISkillDetail == null || uiowner.UISkillDetail.SkillID != skill_block.SkillID)
                    {
                        Common.Instance.ShowUIPointerDelay(skill_block.UIBtnClick, true, 0.3f);
                    }
                    else
                    {
                        OnHomeSkillBlockOpened(uiowner.UISkillDetail);
                    }
                    break;
                }
            }
        }
    }

    void OnHomeSkillBlockOpened(UIHomeSkillBlock uiblock)
    {
        // The step value is checked again because this handler runs both from block-open events
        // and from the direct call in OnHomeSkillOpened.
        if ( m_cur_step == MStep.PointButton && MyInst.CurStepValue < 3 && uiblock.HasStudied && uiblock.UIBtnEvolution!=null)
        {
            Common.Instance.ShowUIPointerDelay(uiblock.UIBtnEvolution, true, 0.3f);
        }
    }

    void OnAvatarInstEvolutionSkill(AvatarInst inst, int skill_id)
    {
        // Compares the evolving avatar's ID with the tribe's master ID, so evolutions by other
        // avatars do not count.
        if (inst.ID == MyInst.MyTribeInst.MasterInstID)
        {
            if (MyData.TargetID == 0 || MyData.TargetID == skill_id)
            {
                DoMissionAction(1);
            }
        }
    }
}
