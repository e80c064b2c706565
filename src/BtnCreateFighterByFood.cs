/*
 * Shows a card button that spawns a fighter from an avatar instance and charges food for it.
 * Create gives the button a disabled look, loads the avatar's data, picks an icon for the avatar's
 * grade and caches its click sound, then shows the cost unless the battle is a replay. Each frame
 * Update enables the button only when the cooldown is over and the current food covers the cost;
 * replays skip the food check. Tribe power events keep the shown cost current. DoAction asks the
 * battle manager for a warrior and, on success, plays the sound, starts cooldown and raises the
 * click callback.
 */
using UnityEngine;
using CroodsLibs;
using LocalData = CroodsLibs.LocalData;

public class BtnCreateFighterByFood : BtnCreateIcon
{
    public UILabel UILabelCost;

    [HideInInspector]
    public AvatarInst MyInst;

    protected LocalData.AvatarData avatar_data;
    private int m_cost;
    private AudioClip m_click_audio;


    protected override void Awake()
    {
        base.Awake();

        // The event is static, so the matching unsubscribe in OnDestroy is what releases this
        // button from it.
        TribeInst.OnTribeInstPowerUpdated += OnTribeInstPowerUpdated;
    }

    void OnDestroy()
    {
        TribeInst.OnTribeInstPowerUpdated -= OnTribeInstPowerUpdated;
    }

    public void Create(AvatarInst avatar_inst)
    {
        // Writes the backing field directly and applies the disabled look by hand. The first
        // Update that finds enough food and no cooldown then goes through the Enable setter, which
        // restores the enabled look.
        m_cur_enable = false;
        if (UISpriteIcon != null)
        {
            UISpriteIcon.color = Color.black;
        }
        if(UIBtnClick != null)
        {
            UIBtnClick.enabled = false;
            UIBtnClick.SetState(UIButtonColor.State.Disabled, true);
        }
        if(UISpriteCover != null)
        {
            UISpriteCover.fillAmount = 0;
        }

        // Base Create only stores the proto ID in ID; MyInst is set right after.
        Create(avatar_inst.ProtoID);
        MyInst = avatar_inst;
        avatar_data = LocalDataManager.Instance.DataBank.AvatarDB[avatar_inst.ProtoID];
        // Ordinary fighters get a half-second cooldown and bosses get none here. DoAction later
        // gives a boss a cooldown so long that its button stays locked.
        CooldownTime = 0.5f;
        if (avatar_inst.MyType == LocalData.AvatarType.Boss)
        {
            CooldownTime = 0.0f;
        }
        string icon_name = avatar_data.Icon; //默认卡牌
        // When the grade table has an entry for this grade with a non-empty icon, that icon
        // replaces the default card icon.
        LocalData.RoleGradeExpData exp = LocalDataManager.Instance.DataBank.GetRoleGradeExp(avatar_data.GradeExpID, MyInst.Grade);
        if (exp != null && !string.IsNullOrEmpty(exp.Icon))
        {
            icon_name = exp.Icon;  //升级卡牌
        }

        Initial(avatar_data.Name, icon_name);

        if(UILabelNums != null)
        {
            UILabelNums.gameObject.SetActive(false);
        }
        // Borrows a pooled avatar only to read its click sound, then hands it back to the pool at
        // once.
        Avatar avatar = AvatarManager.Instance.GetFromPool(MyInst.ID);
        if(avatar != null)
        {
            m_click_audio = avatar.AudioOnClick;
            AvatarManager.Instance.AddToPool(avatar);
        }

        if (BattleManager.Instance.MyPlayMode == BattlePlayMode.Replay)
        {
            if (UILabelCost != null)
            {
                UILabelCost.gameObject.SetActive(false);
            }
        }
        else
        {
            UpdateAvatarCost();
        }
    }

    void UpdateAvatarCost()
    {
        // Falls back to the maximum tribe power when the instance has no tribe; the actual cost is
        // derived from whichever power applies.
        int power = CommonManager.Instance.MaxTribePower;
        if (MyInst.MyTribeInst != null)
        {
            power = MyInst.MyTribeInst.Power;
        }
        m_cost = MyInst.GetActualCost(power);
        if (UILabelCost != null)
        {
            UILabelCost.text = Mathf.CeilToInt(m_cost).ToString();
        }
    }

    void OnTribeInstPowerUpdated(TribeInst tribe_inst, int delta_power)
    {
        // Only power changes of the tribe whose master is this avatar instance change the shown
        // cost.
        if(tribe_inst.MasterInstID == MyInst.ID)
        {
            UpdateAvatarCost();
        }
    }

    protected override void Update()
    {
        base.Update();

        // For example, with m_cost 30 and CurFood 25 the button stays disabled until food reaches
        // 30 and the cooldown is 0. In a replay only the cooldown gates it.
        bool new_enable = m_cur_cooldown_time <= 0 && (BattleManager.Instance.MyPlayMode == BattlePlayMode.Replay || BattleManager.Instance.CurFood >= m_cost);
        // Colours and the enabled callback change only when the state flips, not every frame.
        if(new_enable != Enable)
        {
            Enable = new_enable;
            if (UISpriteCover != null)
            {
                UISpriteCover.enabled = !Enable;
            }
            if (UILabelCost != null)
            {
                UILabelCost.color = Enable ? Color.white : Color.red;
            }

            if (OnBtnEnabled != null)
            {
                OnBtnEnabled(this, Enable);
            }
        }
    }

    public override void DoAction()
    {
        if(BattleManager.Instance.MyPlayMode == BattlePlayMode.Normal)
        {
            // A positive returned ID is treated as success. Otherwise there is no sound, no
            // cooldown and no callback.
            int inst_id = BattleManager.Instance.TryCreateWarriorByResources(MyInst.ID);
            if (inst_id > 0)
            {
                /* 播放点击音效 */
                if (m_click_audio != null)
                {
                    Common.PlaySound(m_click_audio);
                }

                base.DoAction();

                StartCooldown();
                /* Boss冷却时间无限 */
                if (MyInst.MyType == LocalData.AvatarType.Boss)
                {
                    // For a boss, StartCooldown does nothing because CooldownTime is 0. This
                    // direct write then sets a timer that ten million seconds of frames must count
                    // down before the button can enable again.
                    m_cur_cooldown_time = 10000000;
                }

                if (OnBtnClicked != null)
                {
                    OnBtnClicked(this);
                }
            }
        }
    }

    protected override void OnHoldPressButton()
    {
        // After a half-second hold, timed in the base class, shows the avatar's info tip 80 units
        // above the button; release closes it.
        CommonNetwork.Instance.ShowPopTips(avatar_data.Info, gameObject, new Vector3(0, 80, 0));
    }

    protected override void OnReleasePressButton()
    {
        CommonNetwork.Instance.ClosePopTips();
    }
}
