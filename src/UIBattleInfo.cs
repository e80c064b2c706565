/*
 * Shows the battle's progress stars and the player's tribe money and woods. Stars react to the
 * battle info event and light only those earned since the last update, each with a scale pop.
 * Money and wood gains from tribe events move a target value. Update then counts the shown number
 * from the old value up to the target over TotalFloatTime seconds while a scale tween plays.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using LocalData = CroodsLibs.LocalData;

public class UIBattleInfo : MonoBehaviour
{
    public UILabel UILabelCompletion;       // 进度
    public UILabel UILabelMoney;            // 角色现有金钱
    public UILabel UILabelWoods;            // 木材数量

    public List<UISprite> StarList;          // 星星
    public TweenScale TweenScaleMoney;      // 角色营地资金增加动画
    public TweenScale TweenScaleWoods;      // 木材增加动画

    public float TotalFloatTime = 1;

    private int m_cur_money;
    private int m_cur_woods;
    private int m_tar_money;
    private int m_tar_woods;
    private float m_float_tick_time;
    private int m_cur_star_count;

    public TribeInst MyTribe
    {
        get
        {
            // Looked up again on every access from the account's tribe ID, so it is null until
            // that tribe is known.
            return TribeInfo.Instance.GetTribeInst(AccountInfo.TribeInstID);
        }
    }

    private void Awake()
    {
        TribeInfo.OnTribeMoneyAdd += OnTribeMoneyAdd;
        TribeInfo.OnTribeWoodsAdd += OnTribeWoodsAdd;

        BattleManager.OnBattleInitialized += OnBattleInitialized;
        BattleManager.OnBattleInfoUpdated += OnBattleInfoUpdated;


        foreach (UISprite spr_star in StarList)
        {
            // Unearned stars are drawn as half-transparent black.
            spr_star.color = new Color(0, 0, 0, 0.5f);
        }
    }

    private void OnDestroy()
    {
        TribeInfo.OnTribeMoneyAdd -= OnTribeMoneyAdd;
        TribeInfo.OnTribeWoodsAdd -= OnTribeWoodsAdd;

        BattleManager.OnBattleInitialized -= OnBattleInitialized;
        BattleManager.OnBattleInfoUpdated -= OnBattleInfoUpdated;
    }
    
    void OnBattleInitialized()
    {
    }

    void OnBattleInfoUpdated()
    {
        /* 星星 */
        if (StarList.Count > 0)
        {
            int cur_star_count = BattleManager.Instance.FinishStars;
            for (int idx = 0; idx < StarList.Count; idx++)
            {
                // For example, with 1 star shown and FinishStars at 3, indices 1 and 2 light up
                // and animate; index 0 is left as it is.
                if (idx + 1 > m_cur_star_count && idx + 1 <= cur_star_count)
                {
                    UISprite spr = StarList[idx];
                    spr.color = Color.white;
                    TweenScale tween = spr.gameObject.GetComponent<TweenScale>();
                    if (tween != null)
                    {
                        tween.ResetToBeginning();
                        tween.PlayForward();
                    }
                }
            }

            m_cur_star_count = cur_star_count;
        }
    }

    void OnTribeMoneyAdd(int inst_id, int nums)
    {
        if (MyTribe != null && MyTribe.ID == inst_id)
        {
            // Each gain counts from the previous target, so a gain that lands mid-count makes the
            // shown value jump to the old target and count on from there.
            m_cur_money = m_tar_money;
            m_tar_money = m_tar_money + nums;
            m_float_tick_time = 0;
        }
    }

    void OnTribeWoodsAdd(int inst_id, int nums)
    {
        if (MyTribe != null && MyTribe.ID == inst_id)
        {
            m_cur_woods = m_tar_woods;
            m_tar_woods = m_tar_woods + nums;
            // Money and woods share this timer, so a wood gain restarts the money count from its
            // current start value too.
            m_float_tick_time = 0;        
        }
    }

    /* 让数字跳动起来，更炫一点 */
    void Update()
    {
        // A negative tick means idle. The field starts at 0, so the first frames run one pass that
        // writes the starting totals.
        if (m_float_tick_time >= 0)
        {
            m_float_tick_time += Time.deltaTime;

            float process = m_float_tick_time / TotalFloatTime;
            if (process > 1.0f)
            {
                process = 1.0f;
                m_float_tick_time = -1;
                m_cur_money = m_tar_money;
                m_cur_woods = m_tar_woods;
            }

            if (m_tar_money != m_cur_money)
            {
                // The tween restarts only when it is not already running, so it is not reset every
                // frame.
                if(TweenScaleMoney != null && !TweenScaleMoney.enabled)
                {
                    TweenScaleMoney.ResetToBeginning();
                    TweenScaleMoney.PlayForward();
                }
                // For example, counting from 100 toward 150 at process 0.5 shows 100 + floor(25) =
                // 125. Once process passes 1, the current values snap to the targets and the else
                // branch shows them.
                int add_value = Mathf.FloorToInt((m_tar_money - m_cur_money) * process);
                SetMoney(add_value + m_cur_money);
            }
            else
            {
                if (TweenScaleMoney != null)
                {
                    // Once the count matches the target the scale tween is switched off.
                    TweenScaleMoney.enabled = false;
                }
                SetMoney(m_tar_money);
            }

            if (m_tar_woods != m_cur_woods)
            {
                if(TweenScaleWoods != null && !TweenScaleWoods.enabled)
                {
                    TweenScaleWoods.ResetToBeginning();
                    TweenScaleWoods.enabled = true;
                    TweenScaleWoods.PlayForward();
                }
                int add_value = Mathf.FloorToInt((m_tar_woods - m_cur_woods) * process);
                SetWoods(add_value + m_cur_woods);
            }
            else
            {
                if (TweenScaleWoods != null)
                {
                    TweenScaleWoods.enabled = false;
                }
                SetWoods(m_tar_woods);
            }
        }
    }

    void SetMoney(int nums)
    {
        if(UILabelMoney != null)
        {
            UILabelMoney.text = nums.ToString();
        }
    }

    void SetWoods(int nums)
    {
        if(UILabelWoods != null)
        {
            UILabelWoods.text = nums.ToString();
        }
    }
}
