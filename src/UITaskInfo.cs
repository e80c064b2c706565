/*
 * Popup for one task that shows the task's name, description, enemy icon and reward items. The
 * owning board calls Create, and Start then passes the popup to the static OnTaskInfoOpened
 * listeners. It also listens for the board closing so it can close with it, and calls
 * OnTaskInfoClose when it is destroyed. Rewards 1 and 2 go under RewardRoot and reward 3 goes
 * under RewardRoot2.
 */
using UnityEngine;
using CroodsLibs;

public class UITaskInfo : UIGameBehavier
{
    public delegate void DgtOnTaskInfoOpened(UITaskInfo ui);
    /// <summary>
    /// Static, so any listener hears about every popup that opens, not only this one.
    /// </summary>
    public static DgtOnTaskInfoOpened OnTaskInfoOpened;

    public delegate void DgtOnTaskInfoClose();
    public DgtOnTaskInfoClose OnTaskInfoClose;

    public GameObject RewardRoot;
    public GameObject RewardRoot2;
    public GameObject PrefabRewardItem;
    public UILabel UILabelName;
    public UILabel UILabelInfo;
    public UILabel UILabelReward;
    public UILabel UILabelReward2;
    public UIButton UIBtnStart;
    public UIButton UIBtnVisit;
    public UISprite EnemyIcon;

    private UITaskBoard m_task_board;

    [HideInInspector]
    public LocalData.TaskData MyTaskData;
    /// <summary>
    /// Stays true until Create runs. After that it holds whether the task passed both the parent
    /// check and the home-grade check.
    /// </summary>
    private bool m_is_enable = true;

    private BetterList<GameObject> m_reward_obj_list = new BetterList<GameObject>();

    protected override void Awake()
    {
        base.Awake();
        // Static event: each popup must unsubscribe in OnDestroy, or the board would keep calling
        // popups that no longer exist.
        UITaskBoard.OnTaskBoardClosed += OnTaskBoardClosed;
    }

    protected override void OnDestroy()
    {
        // Runs before the base teardown, so listeners are called while this object's data is still
        // set.
        if (OnTaskInfoClose != null)
        {
            OnTaskInfoClose();
        }
        
        base.OnDestroy();
        UITaskBoard.OnTaskBoardClosed -= OnTaskBoardClosed;
    }

    public void Create(UITaskBoard owner_ui, LocalData.TaskData task_data)
    {
        this.m_task_board = owner_ui;
        this.MyTaskData = task_data;

        // The task counts as available only if both checks pass. If either fails, the start button
        // is hidden.
        m_is_enable = TaskInfo.Instance.ValidTaskByParent(m_task_board.MyTribe.ID, task_data.ID) 
            && TaskInfo.Instance.ValidTaskByHomeGrade(m_task_board.MyTribe.ID, task_data.ID);

        if (UIBtnStart != null)
        {
            UIBtnStart.gameObject.SetActive(m_is_enable);
        }

        if (UILabelName != null)
        {
            UILabelName.text = MyTaskData.Name;
        }
        if (UILabelInfo != null)
        {
            UILabelInfo.text = MyTaskData.Info;
        }

        // The enemy icon is shown only when the ID is positive, the avatar exists and it has a
        // non-empty icon name. In every other case the icon object is hidden.
        if (MyTaskData.EnermyID > 0 
            &&LocalDataManager.Instance.DataBank.AvatarDB.ContainsKey(MyTaskData.EnermyID))
        {
            var avatarData = LocalDataManager.Instance.DataBank.AvatarDB[MyTaskData.EnermyID];
            if (avatarData.Icon != string.Empty)
            {
                EnemyIcon.spriteName = avatarData.Icon;
                EnemyIcon.MakePixelPerfect();
            }
            else
            {
                EnemyIcon.gameObject.SetActive(false);
            }
        }
        else
        {
            EnemyIcon.gameObject.SetActive(false);
        }

        // A reward slot is skipped unless both its ID and its count are positive. For example, ID
        // 5 with count 0 adds nothing.
        if (MyTaskData.ResourceID1 > 0 && MyTaskData.ResourceNum1 > 0)
        {
            CreateRewardItem(MyTaskData.ResourceID1, MyTaskData.ResourceNum1, RewardRoot);
        }
        if (MyTaskData.ResourceID2 > 0 && MyTaskData.ResourceNum2 > 0)
        {
            CreateRewardItem(MyTaskData.ResourceID2, MyTaskData.ResourceNum2, RewardRoot);
        }
        
        if (MyTaskData.ResourceID3 > 0 && MyTaskData.ResourceNum3 > 0)
        {
            CreateRewardItem(MyTaskData.ResourceID3, MyTaskData.ResourceNum3, RewardRoot2);
        }
        else if(UILabelReward2 != null)
        {
            UILabelReward2.gameObject.SetActive(false);
        }
    }

    private void CreateRewardItem(int product_id, int count, GameObject root)
    {
        if (PrefabRewardItem != null && root != null)
        {
            var obj = Common.CreateObject(PrefabRewardItem, root);
            // The prefab must carry a UIPriceItem. Each item added is kept in m_reward_obj_list.
            var item = obj.GetComponent<UIPriceItem>();
            item.Create(LocalData.ProductType.Product, product_id, count);

            m_reward_obj_list.Add(obj);
        }

        // Runs even when no item was added, as long as the root is assigned.
        if (root != null)
        {
            root.GetComponent<UIGrid>().Reposition();
        }
    }

    protected override void Start()
    {
        base.Start();
        // Start runs after Create when Create is called in the same frame the popup is created, so
        // listeners get a filled-in popup.
        if (OnTaskInfoOpened != null)
        {
            OnTaskInfoOpened(this);
        }
    }

    public void OnClickVisitTribe()
    {
        // Searches the board tribe's child tribes for one whose prototype matches the task's
        // TribeID. If none is found, the click does nothing and the popup stays open.
        var child_inst = m_task_board.MyTribe.FindChildTribeInstByProtoID(MyTaskData.TribeID);
        if (child_inst != null)
        {
            var task_item = m_task_board.FindTaskItem(MyTaskData.ID);
            m_task_board.OnClickVisitTribe(task_item.gameObject, child_inst.ID, 0);
            CloseUI();
        }
    }

    public void OnClickBattleStart()
    {
        CloseUI();
    }

    private void OnTaskBoardClosed(UITaskBoard board)
    {
        CloseUI();
    }
}
