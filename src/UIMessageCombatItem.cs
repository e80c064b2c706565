/*
 * Fills one row of the combat message list from a CombatInst, seen from the player's side. Create
 * decides whether the player attacked by comparing AccountInfo.TribeInstID with the battle's two
 * tribe ids, then fills the time, icon, win or loss background, stars, warriors and reward or loss
 * items, and finishes with UpdateStatus. Replay and revenge first make sure both tribes of the
 * battle are loaded; missing ones are requested, and OnGetTribeInstData counts the replies down
 * before starting the chosen battle. Clicking the row opens pop tips on the current task board and
 * clears the unread mark.
 */
using UnityEngine;
using System;

using System.Collections.Generic;

using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIMessageCombatItem : MonoBehaviour
{
    public UILabel UILabelDatetime;
    public UILabel UILabelMessage;
    public UILabel UILabelName;
    public UILabel UILabelRewardTitle;
    public UILabel UILabelDefenceDiamonds;
    public UISprite UISpriteIcon;
    public UISprite UISpriteResultBg;
    public UIButton UIBtnClick;
    public UIButton UIBtnReplay;
    public UIButton UIBtnRevenge;
    public GameObject WarriorListRoot;
    public GameObject PrefabWarriorIcon;
    public GameObject RewardRoot;
    public GameObject PrefabPriceItem;
    public UINums UINumsCount;
    /// <summary>
    /// Used only when the list holds exactly three sprites.
    /// </summary>
    public List<UISprite> Stars;

    /// <summary>
    /// Set by Create; every other method reads it, so Create must run first.
    /// </summary>
    [HideInInspector]
    public CombatInst MyInst;

    /// <summary>
    /// True when the player's tribe is the attacker. If neither tribe id matches the player, it
    /// stays false and the row reads as a defence.
    /// </summary>
    private bool isAttack = false;

    /// <summary>
    /// Number of tribe replies still needed before a replay or revenge can start; the two flags
    /// below say which tribes are pending.
    /// </summary>
    private int m_wait_datas = 0;
    private bool m_wait_my_tribe = false;
    private bool m_wait_target_tribe = false;
    /// <summary>
    /// Chosen by the last button click and read when the final reply arrives.
    /// </summary>
    private bool m_is_revenge = false;

    void Awake()
    {
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnGetTribeInstData += new NetworkDispatcher.DgtOnGetTribeInstData(OnGetTribeInstData);
        }
    }

    void OnDestroy()
    {
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnGetTribeInstData -= new NetworkDispatcher.DgtOnGetTribeInstData(OnGetTribeInstData);
        }
    }

    public void Create(CombatInst com_inst)
    {
        MyInst = com_inst;
        if (AccountInfo.TribeInstID == MyInst.TargetTribeInstID)
        {
            isAttack = false;
        }
        else if (AccountInfo.TribeInstID == MyInst.TribeInstID)
        {
            isAttack = true;
        }

        if (UILabelDatetime != null)
        {
            // The shown time is the battle's end, its start plus TotalTime seconds, relative to
            // now. For example, an OA start of noon with TotalTime 90 gives 12:01:30.
            UILabelDatetime.text = Common.Instance.GetTimeStringFromNow(DateTime.FromOADate(MyInst.StartTimeOA).AddSeconds(MyInst.TotalTime));
        }

        if (UILabelName != null)
        {
            UILabelName.text = MyInst.MyTribeName;
        }

        if (UISpriteIcon != null)
        {
            string spriteName = "Tribe";
            // The icon depends on the combat type; any type other than Task or Island keeps
            // "Tribe".
            if (MyInst.MyType == CombatType.Task)
            {
                spriteName = "BossKuLou";
            }
            else if (MyInst.MyType == CombatType.Island)
            {
                spriteName = "Island4";
            }
            UISpriteIcon.spriteName = spriteName;
            UISpriteIcon.MakePixelPerfect();
        }

        // An attacker wins when AttackWin is set and a defender wins when it is not. Only
        // defenders get the defence message text.
        bool isWin = false;
        if (isAttack)
        {
            isWin = MyInst.AttackWin;
        }
        else
        {
            isWin = !MyInst.AttackWin;
            if (UILabelMessage != null)
            {                
                UILabelMessage.text = Common.Instance.GetCombatDefenseMessage(MyInst, isWin);
            }
        }
        if (UISpriteResultBg != null)
        {
            UISpriteResultBg.spriteName = isWin ? "BgBlockG2" : "BgBlockG2R";
        }

        // Stars up to FinishStars are lit and the rest keep their prefab sprite; values above 3
        // would index past the three-element list.
        if (Stars != null && Stars.Count == 3)
        {            
            for (int i = 0; i < MyInst.FinishStars; i++)
            {
                Stars[i].spriteName = "StarSmall";
            }
        }

        if (UIBtnRevenge != null)
        {
            // Revenge is offered only to defenders, and only within 48 hours of StartTime. A
            // battle at 10:00 on one day keeps the button until 10:00 two days later.
            UIBtnRevenge.gameObject.SetActive(!isAttack && MyInst.StartTime.AddHours(48) > CommonManager.Instance.CurDateTime);
        }

        // Icons sit 72 units apart, so the third is at x = 144. The ID and count arrays must have
        // the same length, or no warriors are drawn.
        float distance = 72;
        if (WarriorListRoot != null && PrefabWarriorIcon != null && MyInst.AvatarInstIDs.Length == MyInst.AvatarInstNums.Length)
        {
            for (int i = 0; i < MyInst.AvatarInstIDs.Length; i++)
            {
                string icon = string.Empty;
                int inst_id = MyInst.AvatarInstIDs[i];
                // An id missing from AvatarDB leaves the icon name empty but still creates the
                // entry with its count.
                if (LocalDataManager.Instance.DataBank.AvatarDB.ContainsKey(inst_id))
                {
                    AvatarData adata = LocalDataManager.Instance.DataBank.AvatarDB[inst_id];
                    icon = adata.Icon;
                }
                GameObject item = Common.CreateObject(PrefabWarriorIcon, WarriorListRoot);
                item.GetComponent<UIWarriorIconAndNumber>().Create(MyInst.AvatarInstNums[i], icon, isAttack);
                item.transform.localPosition = new Vector3(i * distance, 0f, 0f);
            }
        }
        if (PrefabPriceItem != null && RewardRoot != null)
        {
            if(UILabelRewardTitle != null)
            {
                UILabelRewardTitle.text = isWin ? Localization.Get("GetReward") : Localization.Get("LoseResource");
            }
            // Attackers see their gains and defenders see their losses; items sit 120 units apart.
            List<StorageInst> rewards = isAttack ? MyInst.GetAttackRewards() : MyInst.GetTargetRewards();
            for (int i = 0; i < rewards.Count; i++)
            {
                StorageInst rstorage = rewards[i];
                GameObject price_item = Common.CreateObject(PrefabPriceItem, RewardRoot);
                price_item.GetComponent<UIPriceItem>().Create(ProductType.Product, rstorage.ProductID, rstorage.Count);
                price_item.transform.localPosition = new Vector3(i * 120, 0f, 0f);
            }
        }

        UpdateStatus();
    }

    /// <summary>
    /// The diamond label is hidden when the value is 0, and the positive branch does not reactivate
    /// it. The unread mark shows 1 while LastCheckTime is later than the current time.
    /// </summary>
    public void UpdateStatus()
    {
        if(UILabelDefenceDiamonds != null)
        {
            if (MyInst.DefenceDiamonds > 0)
            {
                UILabelDefenceDiamonds.text = "+" + MyInst.DefenceDiamonds.ToString();
            }
            else
            {
                UILabelDefenceDiamonds.gameObject.SetActive(false);
            }
        }
        if (UINumsCount != null)
        {
            UINumsCount.UpdateNums(MyInst.LastCheckTime > CommonManager.Instance.CurDateTime ? 1 : 0);
        }
    }

    /// <summary>
    /// If both tribes are cached, the battle starts at once; otherwise it starts from
    /// OnGetTribeInstData once the replies arrive.
    /// </summary>
    public void OnClickRevenge()
    {
        m_is_revenge = true;
        TryGetIntegrityDatas();
        if (m_wait_datas == 0)
        {            
            BattleInfo.Instance.BeginCombatTribe(0, MyInst.MyTribeInst.ID, 0);
        }
    }

    public void OnClickReplay()
    {
        m_is_revenge = false;
        TryGetIntegrityDatas();
        if (m_wait_datas == 0)
        {
            BattleInfo.Instance.BeginCombatReplay(MyInst);
        }
    }

    /* 通过缓存获取所需数据，如果缓存没有，则从服务器获取 */
    private void TryGetIntegrityDatas()
    {
        // The counters are reset so that a pending wait from an earlier click does not carry over.
        // Offline, a missing tribe still raises the count but no request is sent from here.
        m_wait_datas = 0;
        m_wait_my_tribe = false;
        m_wait_target_tribe = false;
        if (MyInst.MyTribeInst == null)
        {
            m_wait_datas++;
            m_wait_my_tribe = true;
            if (AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitGetTribeByID(MyInst.TribeInstID);
            }
        }
        if (MyInst.TargetTribeInst == null)
        {
            m_wait_datas++;
            m_wait_target_tribe = true;
            if (AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitGetTribeByID(MyInst.TargetTribeInstID);
            }
        }
    }
    /// <summary>
    /// Each reply for a tribe still awaited lowers the count once; replies for cached tribes or
    /// repeat replies are ignored.
    /// </summary>
    private void OnGetTribeInstData(TribeInst tribe_inst)
    {
        if (m_wait_datas > 0)
        {
            if (m_wait_my_tribe && tribe_inst.ID == MyInst.TribeInstID)
            {
                m_wait_my_tribe = false;
                m_wait_datas--;
            }
            if (m_wait_target_tribe && tribe_inst.ID == MyInst.TargetTribeInstID)
            {
                m_wait_target_tribe = false;
                m_wait_datas--;
            }
            // The battle starts only when both pending tribes have arrived, and the action comes
            // from the last button pressed.
            if (m_wait_datas == 0)
            {
                if (m_is_revenge)
                {
                    BattleInfo.Instance.BeginCombatTribe(0, MyInst.MyTribeInst.ID, 0);
                }
                else
                {
                    BattleInfo.Instance.BeginCombatReplay(MyInst);
                }
            }
        }        
    }

    /// <summary>
    /// Opens the pop tips for this battle, refreshes the board's message count, and clears this
    /// row's unread mark.
    /// </summary>
    void OnClick()
    {
        UITaskBoard task_board = UIManager.Instance.CurTaskBoard;
        if (task_board != null)
        {
            task_board.ShowPopCombatTips(MyInst);
            task_board.UpdateMessageNums();
        }
        if (UINumsCount != null)
        {            
            UINumsCount.UpdateNums(0);
        }
    }

    /// <summary>
    /// Switches the button's normal sprite between the highlighted and plain background.
    /// </summary>
    public void SetHighlightStatus(bool highlight)
    {
        if (UIBtnClick != null)
        {
            string icon = "BGItemFriendship";
            if (highlight)
            {
                icon = "BGItemFriendshipOn";
            }
            UIBtnClick.normalSprite = icon;
        }
    }
}
