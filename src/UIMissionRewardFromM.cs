/*
 * Shows a mission's reward panel. Create, its only working entry point, writes the mission info,
 * colours the button by whether the finish count has reached the total, and rebuilds the reward
 * items under RewardRoot. Reward items are kept in a list so that a later Create destroys them
 * before adding new ones.
 */
using UnityEngine;
using System.Collections.Generic;

using CroodsLibs;
using static CroodsLibs.LocalData;


public class UIMissionRewardFromM : MonoBehaviour
{
    MissionBase myCurMission;
    GameObject myOwner;

    public UILabel LableMisInfo;
    public GameObject RewardRoot;
    public UIButtonBase UIBtnClick;

    public GameObject PrefabRewardItem;

    BetterList<GameObject> m_reward_list = new BetterList<GameObject>();

    void Start()
    {

    }
    public void Create(MissionBase CurMission, GameObject Owner)
    {
        myCurMission = CurMission;
        myOwner = Owner;
        if (LableMisInfo != null)
        {
            LableMisInfo.text = myCurMission.MyInst.MyData.Info;
        }
        // Reaching or passing the total counts as finished, for example 5 of 5 or 6 of 5; finished
        // missions get the red button sprite and others get green.
        bool IsfinishCount = myCurMission.MyInst.FinishCount >= myCurMission.MyData.TotalCount;
        if (UIBtnClick != null)
        {
            string spriteBG=IsfinishCount?"BtnRed":"BtnGreen";
            UIBtnClick.UISpriteBG.spriteName = spriteBG;
        }
        if (RewardRoot != null)
        {
            for (int i = 0; i < m_reward_list.size; i++)
            {
                DestroyImmediate(m_reward_list[i]);
            }
            m_reward_list.Clear();
            foreach (KeyValuePair<int, int> kv in myCurMission.MyInst.MyData.RewardResources)
            {
                int resource_id = kv.Key;
                int count = kv.Value;
                // Non-positive ids or counts are skipped without leaving a gap, since the offset
                // uses the list size, so valid rewards sit at y 0, 120 and 240.
                if (resource_id > 0 && count > 0)
                {


                    ProductData product = LocalDataManager.Instance.DataBank.ProductDB[resource_id];

                    GameObject instance = Common.CreateObject(PrefabRewardItem, RewardRoot);
                    instance.GetComponent<UIPriceItem>().Create(ProductType.Product, resource_id, (int)count, -1, false);
                    instance.transform.localPosition = new Vector3(0, 120 * m_reward_list.size, 0);
                    m_reward_list.Add(instance);
                }
            }
        }
        
    }
}
