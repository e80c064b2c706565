/*
 * Shows a reward box that, when clicked, pays out either an island's rewards or a memo box's
 * rewards, then destroys itself once the reward window finishes. Which source is used depends on
 * which Create overload ran.
 */
using UnityEngine;
using System.Collections;
using CroodsLibs;
using System.Collections.Generic;
using static CroodsLibs.LocalData;

public class UIRewardBox : MonoBehaviour
{
    public delegate void DgtOnRewardBoxDestroy();
    public delegate void DgtOnRewardBoxOpened();

    /// <summary>
    /// Raised only from OnGetRewardFinish, just before the box destroys itself.
    /// </summary>
    public DgtOnRewardBoxDestroy OnRewardBoxDestroy;
    public static DgtOnRewardBoxOpened OnRewardBoxOpened;
    public UISprite UISpriteIcon;
    public float BoxDisapearTime = 1f;
    public GameObject PrefabPriceItem;
    private int TribeInstID;
    private int BoxInstID;
    private GameObject m_parent;
    private IslandInst m_island_inst;

    void OnStart()
    {
        if (OnRewardBoxOpened != null)
        {
            OnRewardBoxOpened();
        }
    }

    /// <summary>
    /// Island mode: a non-null island instance makes OnClickGetReward take the island branch.
    /// </summary>
    public void Create(GameObject parent, IslandInst island_inst)
    {
        m_parent = parent;
        m_island_inst = island_inst;
    }

    /// <summary>
    /// Memo mode: the box is tied to the current account's tribe and the given box id.
    /// </summary>
    public void Create(GameObject parent, int boxID)
    {
        m_parent = parent;
        TribeInstID = AccountInfo.TribeInstID;
        BoxInstID = boxID;
    }

    public void OnClickGetReward()
    {
        Dictionary<int, int> rewards = null;
        // Island rewards are shown without waiting for a click, while memo rewards wait for one.
        if (m_island_inst != null)
        {
            rewards = m_island_inst.GetRewards();
            if (AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitGetIslandRewards(m_island_inst.ID);
            }
            UIGetReward ui_reward = UIManager.Instance.ShowUIGetReward(rewards, false);
            ui_reward.OnGetRewardFinish = OnGetRewardFinish;
        }
        else
        {
            rewards = MemoInfo.Instance.GetRewardByBoxInst(TribeInstID, BoxInstID);
            // An empty memo reward leaves the box in place and sends nothing to the server.
            if (rewards.Count > 0)
            {
                OnGetBoxRewardByMemo(BoxInstID, rewards);
                if (AccountInfo.WorkingOnNetwork)
                {
                    NetworkDispatcher.Instance.SubmitGetBoxRewardByMome(TribeInstID, BoxInstID);
                }
            }
        }
    }
    void OnGetRewardFinish()
    {
        if (OnRewardBoxDestroy != null)
        {
            OnRewardBoxDestroy();
        }
        GameObject.Destroy(this.gameObject);
    }

    void OnGetBoxRewardByMemo(int boxID, Dictionary<int, int> rewards)
    {
        // The id check passes here, since OnClickGetReward passes the box's own id.
        if (BoxInstID == boxID)
        {
            UIGetReward ui_reward = UIManager.Instance.ShowUIGetReward(rewards, true);
            ui_reward.OnGetRewardFinish = OnGetRewardFinish;
        }
    }

    /// <summary>
    /// Floats each reward up 200 units from a stack 90 units apart, so the third one moves from y =
    /// 180 to y = 380. Only the first tween's finish destroys the box, and the icon hides after
    /// BoxDisapearTime seconds.
    /// </summary>
    void ShowRewardEffects(Dictionary<int, int> rewards)
    {
        StartCoroutine(WaitToDisapear());
        int index = 0;
        foreach (int id in rewards.Keys)
        {
            GameObject priceObj = Common.CreateObject(PrefabPriceItem, this.gameObject);
            UIPriceItem price_item = priceObj.GetComponent<UIPriceItem>();
            price_item.Create(ProductType.Product, id, rewards[id], -1, false);
            TweenPosition tw_position = priceObj.GetComponent<TweenPosition>();

            tw_position.from = new Vector3(0, 0 + 90 * index, 0);
            tw_position.to = new Vector3(0, 200 + 90 * index, 0);
            tw_position.ResetToBeginning();
            tw_position.PlayForward();

            if (index == 0)
            {
                EventDelegate.Add(tw_position.onFinished, OnRewardFadeoutFinish);
            }
            index++;
        }
    }

    IEnumerator WaitToDisapear()
    {
        yield return new WaitForSeconds(BoxDisapearTime);
        if (UISpriteIcon != null)
        {
            UISpriteIcon.enabled = false;
        }
    }

    void OnRewardFadeoutFinish()
    {
        GameObject.Destroy(this.gameObject);
    }
}
