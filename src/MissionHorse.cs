/*
 * Walks the player through getting a horse for the mission and counts the mission once a matching
 * horse change happens. Create counts at once when a specific target horse is already owned and
 * the mission is not yet achieved. UpdateIndicator either resumes from an open hero home window or
 * points at the hero button. Each UI handler acts only while m_cur_step holds the value it
 * expects: opening the home window moves WaitUIMain to PointWarrior, and PointWarrior lets the
 * pointer go to an unowned horse item and then to the buy button.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class MissionHorse : MissionBase
{
    /// <summary>
    /// Handlers go onto static events here and come off in OnDestroy, so each live instance keeps
    /// reacting until it is destroyed.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        UIHome.OnUIHomeOpened += OnUIHomeOpened;
        UIHomeMounts.OnUIHomeMountsOpened += OnUIHomeMountsOpened;
        UIHomeMounts.OnUIHomeMountsSelectHorse += OnUIHomeMountsSelectHorse;
        AvatarInfo.OnAvatarInstChangeHorse += OnAvatarInstChangeHorse;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        UIHome.OnUIHomeOpened -= OnUIHomeOpened;
        UIHomeMounts.OnUIHomeMountsOpened -= OnUIHomeMountsOpened;
        UIHomeMounts.OnUIHomeMountsSelectHorse -= OnUIHomeMountsSelectHorse;
        AvatarInfo.OnAvatarInstChangeHorse -= OnAvatarInstChangeHorse;
    }

    public override void Create(MissionInst inst)
    {
        base.Create(inst);

        // A TargetID of 0 accepts any horse in the handlers, but here only a specific owned target
        // counts. An achieved mission is skipped so it is not counted twice.
        if (MyData.TargetID > 0 && MyInst.MyStep != MissionStep.Achieve && AccountInfo.MyTribe.ExistsHorse(MyData.TargetID))
        {
            DoMissionAction(1);
        }
    }

    protected override void UpdateIndicator()
    {
        base.UpdateIndicator();

        if (UIManager.Instance.CurUIHeroHome != null && UIManager.Instance.CurUIHeroHome.IsOpened)
        {
            // Setting WaitUIMain before the direct call lets OnUIHomeOpened pass its step check,
            // just as if the window had just opened.
            m_cur_step = MStep.WaitUIMain;
            OnUIHomeOpened(UIManager.Instance.CurUIHeroHome);
        }
        else
        {
            PoinToTribeButton("BtnHero");
        }
    }

    void OnUIHomeOpened(UIHome ownerui)
    {
        if (m_cur_step == MStep.WaitUIMain)
        {
            // The step advances even if no icon with function ID 3 is found, so later mounts
            // events still see PointWarrior.
            m_cur_step = MStep.PointWarrior;
            for (int i = 0; i < ownerui.FuncIconList.size; i++)
            {
                UITabFuncIcon func_icon = ownerui.FuncIconList[i];
                if (func_icon.MyFunc.ID == 3)
                {
                    Common.Instance.ShowUIPointerDelay(func_icon.UIBtnMsgClick, true, 0.3f, new Vector3(-50, -50, 0));
                    break;
                }
            }
        }
    }

    void OnUIHomeMountsOpened(UIHomeMounts ownerui)
    {
        if (m_cur_step == MStep.PointWarrior)
        {
            for (int i = 0; i < ownerui.CurHorseItemList.Count; i++)
            {
                UIHorseItem horse_item = ownerui.CurHorseItemList[i];
                // With TargetID 0 the first horse item not yet owned gets the pointer. With a set
                // target only that horse can, and only if it is unowned.
                if (MyData.TargetID == 0 || MyData.TargetID == horse_item.MyHorseID)
                {
                    if (!AccountInfo.MyTribe.ExistsHorse(horse_item.MyHorseID))
                    {
                        Common.Instance.ShowUIPointerDelay(horse_item.UIBtnIcon, true, 0.3f);
                        break;
                    }
                }
            }
        }
    }

    void OnUIHomeMountsSelectHorse(UIHomeMounts ownerui, int horse_id)
    {
        if (m_cur_step == MStep.PointWarrior)
        {
            if (MyData.TargetID == 0 || MyData.TargetID == horse_id)
            {
                if (!AccountInfo.MyTribe.ExistsHorse(horse_id))
                {
                    Common.Instance.ShowUIPointerDelay(ownerui.ButtonBuy, true, 0.2f);
                }
            }
        }
    }

    void OnAvatarInstChangeHorse(AvatarInst inst)
    {
        // Accepts a change on an avatar of the mission's own tribe, or on an avatar whose tribe
        // has the mission's tribe as its parent.
        if (inst.MyTribeInst.ParentID == MyInst.TribeInstID || inst.TribeInstID == MyInst.TribeInstID)
        {
            // The target is compared with HorseInstID, the avatar's horse value after the change.
            if (MyData.TargetID == 0 || MyData.TargetID == inst.HorseInstID)
            {
                DoMissionAction(1);
            }
        }
    }
}
