/*
 * One pop-grade row for a tribe. Create stores the tribe, the grade and its growth data, sets the
 * icon and grade name, then calls Refresh. Refresh shows the reward button when the tribe can
 * claim this grade, writes the grade and friendship numbers, and rebuilds one price item per
 * reward. A claim is sent to the network, and the row refreshes when the static TribeInst reward
 * event names its tribe and grade.
 */
using UnityEngine;

public class UIFriendshipItem : MonoBehaviour {

    public UISprite UISpriteBG;
    public UISprite UISpriteIcon;
    public UILabel UILabelName;
    public UILabel UILabelGrade;
    public UILabel UILabelFriendship;
    public GameObject RewardRoot;
    public GameObject PrefabPriceItem;
    public UIButton UIBtnGetReward;

    private int m_grade;

    private CroodsLibs.TribeInst m_tribe_inst;

    private CroodsLibs.LocalData.TribePopGradeGrowthData m_growth_data;

    private BetterList<GameObject> m_reward_obj_list = new BetterList<GameObject>();
	// Use this for initialization
	void Awake () {
        // Subscribes to a static event for the row's lifetime; OnDestroy removes it so destroyed
        // rows are not called back.
        CroodsLibs.TribeInst.OnTribeInstGetPopGradeRewards += OnTribeInstGetPopGradeRewards;
	}
	
	void OnDestroy()
    {
        CroodsLibs.TribeInst.OnTribeInstGetPopGradeRewards -= OnTribeInstGetPopGradeRewards;
    }

    public void Create(CroodsLibs.TribeInst tribe_inst, int grade)
    {
        m_tribe_inst = tribe_inst;
        m_grade = grade;
        m_growth_data = m_tribe_inst.GetPopGradeGrowthData(grade);

        if(UISpriteIcon != null)
        {
            UISpriteIcon.spriteName = m_tribe_inst.MasterAvatarInst.MyData.Icon;
        }

        if(UILabelName != null)
        {
            UILabelName.text = Localization.Get("PopGrade" + m_grade.ToString());
        }

        Refresh();
    }

    public void Refresh()
    {

        // Reward backgrounds use the highlighted sprite only on the row matching the tribe's
        // current pop grade.
        bool is_on = m_tribe_inst.PopGrade == m_grade;
        if (UIBtnGetReward != null)
        {
            UIBtnGetReward.gameObject.SetActive(m_tribe_inst.CanGetPopGradeReward(m_grade));
        }


        if(UILabelGrade != null)
        {
            UILabelGrade.text = m_growth_data.Grade.ToString();
        }
        if(UILabelFriendship != null)
        {
            UILabelFriendship.text = m_growth_data.Friendship.ToString();
        }


        if(m_growth_data != null)
        {
            // Previous reward objects are destroyed first so repeated refreshes do not duplicate
            // them.
            for(int i = 0;i < m_reward_obj_list.size; i++)
            {
                Destroy(m_reward_obj_list[i]);
            }
            m_reward_obj_list.Clear();
            if (PrefabPriceItem != null && RewardRoot != null)
            {
                for (int i = 0; i < m_growth_data.Rewards.Count; i++)
                {

                    CroodsLibs.StorageInst storage_inst = m_growth_data.Rewards[i];
                    GameObject obj_price_item = Common.CreateObject(PrefabPriceItem, RewardRoot);
                    UIPriceItem ui = obj_price_item.GetComponent<UIPriceItem>();
                    ui.Create(storage_inst, 1, false, false,true);
                    // Rewards step 270 units to the right, so the third sits at x 540.
                    obj_price_item.transform.localPosition = new Vector3(270 * m_reward_obj_list.size, 0, 0);
                    m_reward_obj_list.Add(obj_price_item);
                    if (ui.UISpriteBG != null)
                    {
                        string on_sprite_name = is_on ? "BGItemFriendshipOn" : "BGItemFriendship";
                        ui.UISpriteBG.spriteName = on_sprite_name;
                    }
                }
            }
        }
    }

    private void OnTribeInstGetPopGradeRewards(CroodsLibs.TribeInst tribe_inst, int grade)
    {
        // Matches on both tribe ID and grade, so only the affected row redraws.
        if(tribe_inst.ID == m_tribe_inst.ID && m_grade == grade)
        {
            Refresh();
        }
    }

    public void OnClickGetReward()
    {
        System.Collections.Generic.List<CroodsLibs.StorageInst> arr = m_tribe_inst.GetPopGradeRewards(m_grade);
        // A request is sent only for a non-empty reward list, and only when working on the
        // network.
        if(arr != null && arr.Count >0)
        {
            if(AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitGetPopGradeRewards(m_tribe_inst.ID,m_grade);
            }
        }
    }
}
