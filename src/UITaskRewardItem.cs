/*
 * Shows one star tier of a task's rewards. Only the star marker for that tier is shown, and the
 * background shows whether the tier has been received. Either the resource list is scaled by the
 * tier's star count, or money and experience labels are filled in.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;

public class UITaskRewardItem : MonoBehaviour
{
    public GameObject PrefabPriceItem;
    public GameObject PriceRoot;
    public List<GameObject> StarRoot;
    public UILabel LableMoney;
    public UILabel LableExp;
    public UITaskInfoShowReward ItemBg;

    /// <summary>
    /// Created in Awake. Create must therefore run after Awake, or Add will fail on a null list.
    /// </summary>
    private BetterList<GameObject> m_cur_obj_list;

    private void Awake()
    {
        m_cur_obj_list = new BetterList<GameObject>();
    }

    public void Create(int curStarCount, bool is_finish, Dictionary<int,int> resourecs)
    {
        // Star counts start at 1 and list indexes at 0: a count of 2 shows StarRoot[1]. A count of
        // 0 gives index -1 and hides every star.
        HideOtherStar(curStarCount - 1);
        if (is_finish)
        {
            ItemBg.GetedCurStar(true);
        }
        else
        {
            ItemBg.GetedCurStar(false);
        }

        if(PrefabPriceItem != null && PriceRoot != null)
        {
            foreach(var item in resourecs)
            {
                var ID = item.Key;
                var Value = item.Value;
                GameObject obj = Common.CreateObject(PrefabPriceItem, PriceRoot);
                var price = obj.GetComponent<UIPriceItem>();
                // The amount grows with the tier: a base value of 10 at 3 stars shows 30.
                price.Create(LocalData.ProductType.Product, ID, Value * curStarCount );
                // Unlike the NPC popup, this adds the offset to the prefab's own position: each
                // item sits 40 units lower than the one before it.
                obj.transform.localPosition = obj.transform.localPosition + new Vector3(0, -40 * m_cur_obj_list.size, 0);
                m_cur_obj_list.Add(obj);
            } 
        }
    }

    // 这个系列地图的Item UI
    public void Create(int curStarCount, int money, int exp, int FinStarNum)
    {
        if (LableMoney != null)
        {
            LableMoney.text = money.ToString();
        }
        if (LableExp != null)
        {
            LableExp.text = exp.ToString();
        }

        HideOtherStar(curStarCount - 1);
        // A tier counts as received once the finished stars reach it: 2 finished stars cover tier
        // 2 but not tier 3.
        if (FinStarNum >= curStarCount)
        {
            ItemBg.GetedCurStar(true);
        }
        else
        {
            ItemBg.GetedCurStar(false);
        }
    }

    void HideOtherStar(int starIndex)
    {
        // Each marker is set on every call, so one row can be reused for a different tier.
        for (int i = 0; i < StarRoot.Count; i++)
        {
            if(i == starIndex)
            {
                StarRoot[i].SetActive(true);
            }
            else
            {
                StarRoot[i].SetActive(false);
            }
        }
    }
}
