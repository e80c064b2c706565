/*
 * Icon for a tribe entry, showing the master avatar, a power slider and a recovery countdown. One
 * of three Create overloads picks the source: an avatar instance, a child tribe instance, or
 * static tribe and task data for an entry with no instance. While power is below the maximum, a
 * once-per-second repeating invoke keeps the slider and countdown moving. The static power-updated
 * event triggers a full refresh when it concerns this tribe. Clicks open tribe info on the task
 * board or the task's dialog, and the empty-slot click leads to the boss idol.
 */
using UnityEngine;
using static CroodsLibs.LocalData;

public class UITaskWarriorIcon : MonoBehaviour
{
    public UISprite    UISpriteBG;
    public UISprite    UISpriteIcon;
    public UILabel     UILabelNums;
    public UILabel     UILabelName;
    public UILabel     UILabelDiamonds;
    public UIButton UIBtnClick;
    public UIButton UIBtnPlus;
    public UIButton UIBtnFinishImmediately;
    public GameObject PrefabProcessItem;

    public UISlider  UISliderPower;
    public UISprite  UISpritePower;
    public UILabel   UILabelCountdown;

    [HideInInspector]
    public CroodsLibs.TribeInst MyTribeInst;
    private CroodsLibs.LocalData.TribeData m_tribe_data;
    private CroodsLibs.LocalData.TaskData m_task_data;
    private UITaskBoard m_task_board;
    private bool m_is_boss_idol;
    private bool m_repeat_update;

    /// <summary>
    /// Subscribes to a static event, so the matching unsubscribe in OnDestroy is needed to stop
    /// callbacks reaching a destroyed icon.
    /// </summary>
    void Awake()
    {
        CroodsLibs.TribeInst.OnTribeInstPowerUpdated += OnTribeInstPowerUpdated;
    }

    void OnDestroy()
    {
        CroodsLibs.TribeInst.OnTribeInstPowerUpdated -= OnTribeInstPowerUpdated;
    }

    public void Create(UITaskBoard board, CroodsLibs.AvatarInst avatar_inst)
    {
        m_task_board = board;
        MyTribeInst = avatar_inst.MyTribeInst;
        m_tribe_data = MyTribeInst.MyData;
        // Remembered so that OnClickShowInfo can tell the board this is the boss idol's tribe.
        m_is_boss_idol = avatar_inst.MyType == CroodsLibs.LocalData.AvatarType.Boss;

        if (UISpriteIcon != null)
        {
            UISpriteIcon.spriteName = avatar_inst.MyData.Icon;
        }

        if (UILabelName != null)
        {
            UILabelName.text = avatar_inst.Name;
        }

        UpdatePower();
    }

    /// <summary>
    /// The board may be null, as in the no-power dialog; OnClickShowInfo then falls back to the
    /// current task board. The icon and name stay unchanged when the tribe has no master avatar.
    /// </summary>
    public void Create(UITaskBoard board, CroodsLibs.TribeInst child_tribe)
    {
        m_task_board = board;
        MyTribeInst = child_tribe;
        m_tribe_data = MyTribeInst.MyData;
        if (MyTribeInst.MasterAvatarInst != null)
        {
            if (UISpriteIcon != null)
            {
                UISpriteIcon.spriteName = MyTribeInst.MasterAvatarInst.MyData.Icon;
            }

            if (UILabelName != null)
            {
                UILabelName.text = MyTribeInst.MasterAvatarInst.Name;
            }
        }

        UpdatePower();
    }

    /// <summary>
    /// Instance-free entry. MyTribeInst stays null, the icon and button are tinted black, the power
    /// widgets are hidden and UpdatePower is not run, so clicks open the task dialog instead of
    /// tribe info.
    /// </summary>
    public void Create(UITaskBoard board, CroodsLibs.LocalData.TribeData tribe_data, CroodsLibs.LocalData.TaskData task_data)
    {
        m_task_board = board;
        MyTribeInst = null;
        m_tribe_data = tribe_data;
        m_task_data = task_data;

        var avatar_data = CroodsLibs.LocalDataManager.Instance.DataBank.AvatarDB[m_tribe_data.MasterID];
        if (UISpriteIcon != null)
        {
            UISpriteIcon.spriteName = avatar_data.Icon;
            UISpriteIcon.color = Color.black;
        }

        if (UIBtnClick != null)
        {
            UIBtnClick.defaultColor = Color.black;    
        }
        

        if (UILabelName != null)
        {
            UILabelName.text = avatar_data.Name;
        }

        if (UISliderPower != null)
        {
            UISliderPower.gameObject.SetActive(false);
        }

        if (UILabelCountdown != null)
        {
            UILabelCountdown.gameObject.SetActive(false);
        }
    }

    void UpdatePower()
    {
        // Needs a non-null MyTribeInst. m_repeat_update keeps a single repeating invoke, which is
        // started while power is below max and cancelled once it is full.
        var need_update = UISliderPower != null && MyTribeInst.Power < CroodsLibs.CommonManager.Instance.MaxTribePower;
        if (need_update && !m_repeat_update)
        {
            m_repeat_update = true;
            InvokeRepeating("UpdateCountdown", 0, 1.0f);
        }
        else if (!need_update && m_repeat_update)
        {
            m_repeat_update = false;
            CancelInvoke("UpdateCountdown");
        }

        if (UILabelCountdown != null)
        {
            UILabelCountdown.gameObject.SetActive(need_update);
        }

        if (UISliderPower != null)
        {
            float power = (float)MyTribeInst.Power / (float)CroodsLibs.CommonManager.Instance.MaxTribePower;
            UISliderPower.value = power;

            Color position_color = Color.red;
            // At or below NoTribePower the bar is red; above it, the color fades toward white as
            // power nears max. With NoTribePower 20 and max 100, power 60 gives inv 0.5, a color
            // halfway between red and white.
            if (MyTribeInst.Power > CroodsLibs.CommonManager.Instance.NoTribePower)
            {
                float inv = (float)MyTribeInst.Power - (float)CroodsLibs.CommonManager.Instance.NoTribePower;
                inv = inv / (CroodsLibs.CommonManager.Instance.MaxTribePower - CroodsLibs.CommonManager.Instance.NoTribePower);
                position_color = Color.Lerp(Color.white, Color.red, 1.0f - inv);
            }

            if (UISpritePower != null)
            {
                UISpritePower.color = position_color;
            }
        }
    }

    void UpdateCountdown()
    {
        float remain_seconds = 0;
        float power = 0;
        if (MyTribeInst != null)
        {
            // The slider shows stored power plus what has recovered over time, so it advances
            // between server updates. Without a tribe instance it reads 0.
            var max_power = MyTribeInst.Power + MyTribeInst.GetPlusPowerByTime();
            power = (float)max_power / (float)(CroodsLibs.CommonManager.Instance.MaxTribePower);
            remain_seconds = MyTribeInst.GetRemainPowerTime();
        }

        if (UISliderPower != null)
        {
            UISliderPower.value = power;
        }

        // Only written while the label is shown, which UpdatePower limits to below-max power.
        if (UILabelCountdown != null && UILabelCountdown.gameObject.activeSelf)
        {
            UILabelCountdown.text = Common.GetTimeStringBySeconds((int)remain_seconds, false);
        }
    }

    public void OnClickShowInfo()
    {
        if (m_task_board == null)
        {
            m_task_board = UIManager.Instance.CurTaskBoard;
        }

        if (m_task_board != null)
        {
            if (MyTribeInst != null)
            {
                GameObject task_item = null;
                // Passes the matching child-tribe task item when one exists, otherwise null.
                UITaskItem item_prefab = m_task_board.FindTaskItemByTribeInstID(CroodsLibs.LocalData.TaskType.ChildTribe, MyTribeInst.ID);
                if (item_prefab != null)
                {
                    task_item = item_prefab.gameObject;
                }
                m_task_board.ShowTribeFriendlyInfo(MyTribeInst, task_item, m_is_boss_idol, false);
            }
            else if(m_task_data != null)
            {
                m_task_board.ClearAllInfo();
                Common.Instance.ShowGodDialog(m_task_data.OpenDialogID);
            }
        }
    }

    void OnTribeInstPowerUpdated(CroodsLibs.TribeInst tribe_inst, int nums)
    {
        // The event is static and fires for every tribe, so only updates matching this icon's
        // tribe ID refresh it.
        if (MyTribeInst != null && tribe_inst.ID == MyTribeInst.ID)
        {
            UpdatePower();
        }
    }

    public void OnClickEmpty()
    {
        // With no boss idol building, the dialog offers the store; with one, it offers to go to
        // the idol.
        var boss_idol_building = AccountInfo.MyTribe.FindBuildingInstsByProtoID(CroodsLibs.CommonManager.Instance.BossIdolProtoID);
        if (boss_idol_building == null || boss_idol_building.Length == 0)
        {
            var confirm_dlg = UIManager.Instance.CreateConfirmDialog(Localization.Get("BuildingIdolFirst"), Localization.Get("BuildingIdolTips"), string.Empty,
                Localization.Get("OpenStore"), Localization.Get("Cancel"), null);
            confirm_dlg.OnDlgConfirm = this.OnConfirmBuildIdol;
        }
        else
        {
            var confirm_dlg = UIManager.Instance.CreateConfirmDialog(Localization.Get("RecruitBossFirst"), Localization.Get("BuildingIdolTips"), string.Empty,
                Localization.Get("GotoIdol"), Localization.Get("Cancel"), null);
            confirm_dlg.OnDlgConfirm = this.OnConfirmRecruitIdol;
        }
    }

    private void OnConfirmBuildIdol(bool confirm)
    {
        UIManager.Instance.ClearUIs();
        // Clears open UIs before opening the building store.
        UIManager.Instance.ShowStore(StoreType.Building, 1000);
    }

    private void OnConfirmRecruitIdol(bool confirm)
    {
        UIManager.Instance.ClearUIs();
        // Opens the first boss idol found in the world, if any, as if it had been clicked.
        var boss_idol_list = WorldManager.Instance.FindBuildingsByID(CroodsLibs.CommonManager.Instance.BossIdolProtoID);
        if (boss_idol_list != null && boss_idol_list.Length > 0)
        {
            boss_idol_list[0].OnClick();
        }
    }
}
