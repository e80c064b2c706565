/*
 * Shows friendship progress for the player's child tribes. The first Refresh builds one tab per
 * child tribe, and every Refresh simulates a click on the first tab. Every tab click goes through
 * the static item delegate to ShowChildTribeInfo and then UpdateItemPosition. ShowChildTribeInfo
 * fills the title, friendship count, slider and next-grade label from the next pop-grade growth
 * data. It then rebuilds the grade rows and centers the row matching the tribe's grade.
 */
using UnityEngine;
using static CroodsLibs.LocalData;

public class UIFriendshipBoard : UIGameBehavier {

    public GameObject ItemRoot;
    public GameObject PrefabTribeItem;
    public GameObject PrefabTribeFriendshipItem;
    public GameObject ContentRoot;
    public UISlider UISliderFriendship;
    public UILabel UILabelFriendship;
    public UILabel UILabelTribeTitle;
    public UILabel UILabelNextTitle;

    /// <summary>
    /// The tribe currently displayed, compared by reference so that clicking the same tab again
    /// skips the rebuild.
    /// </summary>
    private CroodsLibs.TribeInst m_cur_tribe_inst;

    private BetterList<UIChildTribeItem> m_cur_item_list = new BetterList<UIChildTribeItem>();
    private BetterList<UIFriendshipItem> m_cur_content_list = new BetterList<UIFriendshipItem>();

    private UIFriendshipItem m_cur_grade_item;

    protected override void Awake()
    {
        base.Awake();

        // The delegate is static, so the matching removal in OnDestroy keeps it from holding this
        // board after destruction.
        UIChildTribeItem.OnChildTribeItemClick += OnChildTribeItemClick;

    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        UIChildTribeItem.OnChildTribeItemClick -= OnChildTribeItemClick;
    }

	public override void Refresh ()
    {
        base.Refresh();

        Common.Instance.ShowMask(false);

        UpdateItemList();
        // Clicking the first tab in code selects it and lays the tabs out; with no child tribes
        // nothing is shown.
        if(m_cur_item_list.size > 0)
        {
            m_cur_item_list[0].OnClickItem();
        }
	}

    public override void CloseUI()
    {
        base.CloseUI();

        Common.Instance.CloseMask();
    }

    private void UpdateItemList()
    {
        // The size check limits tab creation to the first Refresh; later refreshes reuse the
        // existing tabs.
        if (PrefabTribeFriendshipItem != null && ItemRoot != null && m_cur_item_list.size == 0)
        {
            for (int i = 0; i < AccountInfo.MyTribe.ChildTribeInstList.Count; i++)
            {
                CroodsLibs.TribeInst tribe_inst = AccountInfo.MyTribe.ChildTribeInstList[i];
                GameObject obj_tribe_item = Common.CreateObject(PrefabTribeItem, ItemRoot);
                UIChildTribeItem ui_tribe_item = obj_tribe_item.GetComponent<UIChildTribeItem>();
                ui_tribe_item.Create(tribe_inst);
                m_cur_item_list.Add(ui_tribe_item);
            }
        }
    }

    private void UpdateItemPosition()
    {
        float x_pos = 0;
        for (int i = 0; i < m_cur_item_list.size; i++)
        {
            UIChildTribeItem item = m_cur_item_list[i];
            // Tabs run left to right, each offset by the widths of the backgrounds before it;
            // widths 100 and 120 place three tabs at x 0, 100 and 220.
            item.UpdateSelectStatus(item.MyTribe.ID == m_cur_tribe_inst.ID);
            item.transform.localPosition = new Vector3(x_pos, 0, 0);
            x_pos += item.UISpriteBG.width;
        }
    }

    private void OnChildTribeItemClick(UIChildTribeItem item)
    {
        ShowChildTribeInfo(item.MyTribe);

        UpdateItemPosition();
    }

    private void ShowChildTribeInfo(CroodsLibs.TribeInst tribe_inst)
    {
        if(m_cur_tribe_inst != tribe_inst)
        {
            m_cur_tribe_inst = tribe_inst;

            // Growth data for the next pop grade; when it is null the label shows no target, the
            // slider is full and the next title is empty.
            TribePopGradeGrowthData next_growth_data = m_cur_tribe_inst.GetPopGradeGrowthData(m_cur_tribe_inst.PopGrade + 1);

            if (UILabelTribeTitle != null)
            {
                UILabelTribeTitle.text = m_cur_tribe_inst.Name + Localization.Get("Friendship");
            }

            if (UILabelFriendship != null)
            {
                string friendship_text = m_cur_tribe_inst.Friendship.ToString();
                if(next_growth_data != null)
                {
                    friendship_text += "/" + next_growth_data.Friendship.ToString();
                }
                UILabelFriendship.text = friendship_text;
            }

            if(UISliderFriendship != null)
            {
                float value = 1.0f;
                if(next_growth_data != null)
                {
                    // For example, a friendship of 30 against 120 needed gives 0.25; without a
                    // next grade the value stays 1.
                    value = (float)m_cur_tribe_inst.Friendship / (float)next_growth_data.Friendship;
                }
                UISliderFriendship.value = value;
            }

            if(UILabelNextTitle != null)
            {
                if (next_growth_data != null)
                {
                    UILabelNextTitle.text = Localization.Get("PopGrade" + next_growth_data.Grade);
                }
                else
                {
                    UILabelNextTitle.text = string.Empty;
                }
            }


            // Old rows are destroyed before rebuilding so that switching tribes does not stack
            // rows.
            for(int i = 0;i < m_cur_content_list.size; i++)
            {
                Destroy(m_cur_content_list[i].gameObject);
            }
            m_cur_content_list.Clear();
            m_cur_grade_item = null;
            // Grades are visited from 4 down to 1 because real_cur_grade is 5 minus cur_grade. The
            // highest grade sits at y 0 and each row below is 120 units lower. Grades without data
            // leave no gap.
            for(int cur_grade = 1;cur_grade < 5; cur_grade++)
            {
                int real_cur_grade = 5 - cur_grade;
                TribePopGradeGrowthData growth_data = m_cur_tribe_inst.GetPopGradeGrowthData(real_cur_grade);
                if(growth_data != null)
                {
                    GameObject obj_item = Common.CreateObject(PrefabTribeFriendshipItem, ContentRoot);
                    UIFriendshipItem item = obj_item.GetComponent<UIFriendshipItem>();
                    item.Create(m_cur_tribe_inst, real_cur_grade);
                    obj_item.transform.localPosition = new Vector3(0, -120 * m_cur_content_list.size, 0);
                    m_cur_content_list.Add(item);
                    if(m_cur_tribe_inst.Grade == real_cur_grade)
                    {
                        m_cur_grade_item = item;
                    }
                }
            }
            if(m_cur_grade_item != null)
            {
                // Needs a UICenterOnChild on ContentRoot; it scrolls the list to the row for the
                // tribe's grade.
                ContentRoot.GetComponent<UICenterOnChild>().CenterOn(m_cur_grade_item.transform);
            }
        }
    }

}
