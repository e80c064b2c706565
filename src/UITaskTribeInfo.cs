/*
 * Shows the details of either a task or a tribe on the task board and starts battle, visit or
 * island-reset actions from them. The two Create overloads fill labels and icons. They then call
 * UpdateRewards and UpdateRandomPrices, which build prefab items that are tracked in
 * m_reward_obj_list so a later UpdateRewards call destroys them. For tribes whose lord is the
 * player's tribe, the panel also shows tribute, friendship and power, and the left and right
 * buttons re-run Create on neighbouring child tribes. BindIslandInstID starts a once-per-second
 * countdown that switches between the free and the diamond reset buttons. Static events from the
 * task board, tribes and network keep the panel current or close it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UITaskTribeInfo : UIGameBehavier
{
    /// <summary>
    /// Signature of the static OnTaskTribeInfoOpened event, which Refresh raises with this panel.
    /// </summary>
    public delegate void DgtOnTaskTribeInfoOpened(UITaskTribeInfo board);
    public static DgtOnTaskTribeInfoOpened OnTaskTribeInfoOpened;

    /// <summary>
    /// When set and the shown tribe is the player's own, Create shows the tribe's powered avatar
    /// instead of the tribe, and the icon is always replaced by the avatar's icon.
    /// </summary>
    public bool OnlyChild = false;
    public UILabel UILabelName;
    public UILabel UILabelInfo;
    public UISprite UISpriteBG;
    public UISprite UISpriteIcon;

    public UILabel UILableHeroExp;
    public UILabel UILableStar;

    public UILabel UILabelTribeGrade;
    public UILabel UILabelFriendship;
    public UILabel UILabelFriendshipTips;
    public UISlider UISliderFriendship;
    public UILabel UILabelCountdown;

    public GameObject PrefabProductItem;
    public GameObject ProductRoot;

    public GameObject RewardRoot;
    public GameObject PrefabRewardItem;

    public GameObject PriceRoot;
    public GameObject PrefabPriceItem;

    public GameObject PrefabAvatarItem;
    public GameObject AvatarRoot;

    public UISprite UISpriteTributeIcon;
    public UILabel UILabelTributeValue;

    public UIButton UIBtnLeft;
    public UIButton UIBtnRight;
    public UIButton UIBtnVisit;

    public TweenColor TweenColorPower;

    public UIButton UIBtnFreeReset;
    public UIButton UIBtnDiamondReset;
    public UILabel UILabelDiamond;

    public UITribePowerInfo TribePowerInfoRoot;

    UITaskBoard m_task_board = null;
    GameObject m_parent = null;
    TribeInst m_tribe_inst = null;
    TaskData m_task_data = null;
    AvatarInst m_avatar_inst = null;
    ProductData m_avatar_product_data = null;
    /// <summary>
    /// Holds every instantiated reward and random-reward item, so that UpdateRewards can destroy
    /// them all before building new ones.
    /// </summary>
    BetterList<GameObject> m_reward_obj_list = new BetterList<GameObject>();
    /// <summary>
    /// Seconds left before the island's PK tribe can be reset for free. OnUpdateCountdown lowers it
    /// by one per tick and clamps it at 0.
    /// </summary>
    float m_island_reset_countdown = 0;
    /// <summary>
    /// Nearest child tribes before and after the shown one whose power is below MaxTribePower. They
    /// are null when none exists, which hides the matching arrow button.
    /// </summary>
    TribeInst m_left_tribe = null;
    TribeInst m_right_tribe = null;

    UIPriceItem m_favour_product_item = null;

    IslandInst m_island_inst = null;
    ConfirmDlg m_confirm_dialog = null;
    /// <summary>
    /// Set by BindTaskInstID. DoGoToBattle uses it to find the task proto ID for a tribe battle
    /// when no TaskData is bound.
    /// </summary>
    int m_task_inst_id = 0;

    /// <summary>
    /// The no-power confirm dialog opened by OnClickBattleTribe. CloseUI closes it together with
    /// this panel.
    /// </summary>
    UITribeNoPowerConfirmDlg m_nopower_dialog = null;

    public TribeInst MyTribeInst
    {
        get { return m_tribe_inst; }
    }

    /// <summary>
    /// Subscribes to static events, so OnDestroy must remove the same handlers or the static
    /// delegates keep calling a destroyed panel. The network dispatcher is used only if its
    /// instance exists.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        UITaskBoard.OnTaskBoardClosed += OnTaskBoardClosed;
        TribeInst.OnTribeInstAddFriendship += OnTribeInstAddFriendship;
        TribeInst.OnTribeInstPowerUpdated += OnTribeInstPowerUpdated;
        if (NetworkDispatcher.Instance != null)
            NetworkDispatcher.Instance.OnSearchIslandTribeData += OnSearchIslandTribeData;
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        UITaskBoard.OnTaskBoardClosed -= OnTaskBoardClosed;
        TribeInst.OnTribeInstAddFriendship -= OnTribeInstAddFriendship;
        TribeInst.OnTribeInstPowerUpdated -= OnTribeInstPowerUpdated;
        if (NetworkDispatcher.Instance != null)
            NetworkDispatcher.Instance.OnSearchIslandTribeData -= OnSearchIslandTribeData;
    }

    /// <summary>
    /// Fills the panel for a task: name, grade, enemy or elite icon, info text and base rewards.
    /// For Boss and Elite tasks it also lists the possible random drops.
    /// </summary>
    public void Create(UITaskBoard ownerui, GameObject parent, TaskData task_data)
    {
        m_task_board = ownerui;
        m_parent = parent;
        m_task_data = task_data;

        if (UIBtnVisit != null)
            UIBtnVisit.gameObject.SetActive(false);

        if (UILabelName != null)
            UILabelName.text = m_task_data.Name;

        int grade = m_task_data.Grade;
        // For chapter 2 and Boss tasks, the shown grade grows with the task's finish count. For
        // example, base grade 5 finished 3 times shows 8.
        if (m_task_data.Chapter == 2 || m_task_data.MyTaskType == TaskType.Boss)
        {
            TaskInst ti = m_task_board.MyTribe.FindTaskInstByProtoID(m_task_data.ID);
            if (ti != null)
                grade += ti.TotalFinishCount;
        }

        if (UILabelTribeGrade != null)
            UILabelTribeGrade.text = grade.ToString();

        if (UISpriteIcon != null)
        {
            // Elite tasks use a fixed sprite. Any other task looks up its enemy avatar in AvatarDB
            // for the icon.
            if (m_task_data.MyTaskType == TaskType.Elite)
                UISpriteIcon.spriteName = "EliteBG";
            else
            {
                AvatarData ad = LocalDataManager.Instance.DataBank.AvatarDB[m_task_data.EnermyID];
                UISpriteIcon.spriteName = ad.Icon;
            }
            UISpriteIcon.MakePixelPerfect();
        }
            

        if (UILabelInfo != null)
            UILabelInfo.text = m_task_data.Info;


        List<StorageInst> rewards = m_task_data.GetBaseRewards(3, CommonManager.Instance.TaskRewardIncludeBuildingWoods);
        UpdateRewards(rewards);

        // Boss and Elite tasks replace the info text and add a row of possible drops with their
        // counts hidden.
        if (m_task_data.MyTaskType == TaskType.Boss || m_task_data.MyTaskType == TaskType.Elite)
        {
            if (UILabelInfo != null)
                UILabelInfo.text = Localization.Get("ChanceToHave");

            // A Dictionary keyed by product ID means a random reward with the same product as an
            // earlier entry replaces that entry.
            Dictionary<int, int> random_rewards = new Dictionary<int, int>();
            // A boss spirit is only added when the enemy avatar's type is Boss and
            // GetRandomBossSpirit returns one. Because it goes in first, a random reward with the
            // same product ID overwrites its count.
            if (m_task_data.EnermyID > 0)
            {
                AvatarData ad = LocalDataManager.Instance.DataBank.AvatarDB[m_task_data.EnermyID];
                if (ad.MyType == AvatarType.Boss)
                {
                    StorageInst boss_spirit = LocalDataManager.Instance.DataBank.GetRandomBossSpirit(m_task_data.EnermyID);
                    if (boss_spirit != null)
                        random_rewards.Add(boss_spirit.ProductID, boss_spirit.Count);
                }
            }
            List<StorageInst> rand_rewards = m_task_data.GetRandomRewards();
            for (int i = 0; i < rand_rewards.Count; ++i)
            {
                StorageInst si = rand_rewards[i];
                random_rewards[si.ProductID] = si.Count;
            }
            UpdateRandomPrices(random_rewards);
        }
    }

    /// <summary>
    /// Fills the panel for a tribe. Calling it again with the same tribe ID does nothing, which
    /// also stops the left and right buttons and network updates from rebuilding an unchanged
    /// tribe.
    /// </summary>
    public void Create(UITaskBoard ownerui, GameObject parent, TribeInst tribe_inst)
    {
        if (m_tribe_inst != null && m_tribe_inst.ID == tribe_inst.ID)
            return;
        m_task_board = ownerui;
        m_parent = parent;
        m_tribe_inst = tribe_inst;
        m_avatar_inst = m_tribe_inst.MasterAvatarInst;

        if(UISpriteBG != null)
        {
            // The background is taller while the tribe's power is below MaxTribePower.
            // OnTribeInstPowerUpdated repeats the same rule when power changes.
            int h = m_tribe_inst.Power < CommonManager.Instance.MaxTribePower ? 504 : 414;
            UISpriteBG.height = h;
        }
       
        // Must run after m_tribe_inst is assigned, because MyTribeInst returns that field. If the
        // tribe has no powered avatar, the name, grade and info labels keep their previous text.
        if (OnlyChild && tribe_inst.ID == AccountInfo.TribeInstID)
        {
            m_avatar_inst = MyTribeInst.GetPoweredAvatarInst();
            if (m_avatar_inst != null)
            {
                m_avatar_product_data = LocalDataManager.Instance.DataBank.ProductDB[m_avatar_inst.ProtoID];
                if (UILabelName != null)
                    UILabelName.text = m_avatar_inst.Name;

                if (UILabelTribeGrade != null)
                    UILabelTribeGrade.text = m_avatar_inst.Grade.ToString();

                if (UILabelInfo != null)
                {
                    UILabelInfo.text = m_avatar_inst.MyData.Info;
                }

                if (TribePowerInfoRoot != null)
                    TribePowerInfoRoot.Create(this, m_tribe_inst);
            }
        }
        else
        {
            if (UILabelName != null)
                UILabelName.text = m_tribe_inst.Name;

            if (UILabelTribeGrade != null)
                UILabelTribeGrade.text = m_tribe_inst.Grade.ToString();
        }

        // Runs after the branch above, so m_avatar_product_data follows whichever avatar was
        // chosen. UpdateFavourProduct shows no favour item while it is null.
        if (m_avatar_inst != null && LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(m_avatar_inst.ProtoID))
            m_avatar_product_data = LocalDataManager.Instance.DataBank.ProductDB[m_avatar_inst.ProtoID];
        if (UISpriteIcon != null && m_avatar_inst != null)
        {
            // The icon is replaced only for OnlyChild panels, tribes with AccountID 0, or tribes
            // with a ParentID. Otherwise the sprite already on UISpriteIcon stays.
            if (OnlyChild || m_tribe_inst.AccountID == 0 || m_tribe_inst.ParentID > 0)
            {
                UISpriteIcon.spriteName = m_avatar_inst.MyData.Icon;
                UISpriteIcon.MakePixelPerfect();
            }
        }
            

        UpdateFavourProduct();

        // Cleared on every rebuild so the arrows never point at neighbours of a previously shown
        // tribe. They are refilled only in the lord branch below.
        m_right_tribe = null;
        m_left_tribe = null;
        // Tribes whose lord is the player's tribe show their own info, tribute, friendship and
        // power. Any other tribe shows attack rewards and possible DNA drops instead.
        if (m_tribe_inst.LordTribeInstID == AccountInfo.TribeInstID)
        {
            if (UILabelInfo != null && m_tribe_inst.MyData != null)
            {
                if(m_tribe_inst.MasterAvatarInst != null)
                    UILabelInfo.text = m_tribe_inst.MasterAvatarInst.MyData.Info;
                else
                    UILabelInfo.text = m_tribe_inst.MyData.Info;
            }
            else if (UILabelInfo != null)
                UILabelInfo.text = string.Empty;

            int tributeByHours = m_tribe_inst.GetTributeByHours(1);
            // The tribute icon and value are hidden when the tribe has no tribute product or
            // yields nothing in one hour.
            if (m_tribe_inst.MyData.ProductID > 0 && tributeByHours > 0)
            {
                ProductData tributeProduct = LocalDataManager.Instance.DataBank.ProductDB[m_tribe_inst.MyData.ProductID];
                if (UISpriteTributeIcon != null)
                    UISpriteTributeIcon.spriteName = tributeProduct.Icon;
                if (UILabelTributeValue != null)
                    UILabelTributeValue.text = string.Format(Localization.Get("TributePerHour"), tributeByHours);
            }
            else
            {
                if (UISpriteTributeIcon != null)
                    UISpriteTributeIcon.gameObject.SetActive(false);
                if (UILabelTributeValue != null)
                    UILabelTributeValue.gameObject.SetActive(false);
            }

            if(TweenColorPower != null)
            {
                // The power colour tween only plays while the tribe's power is at or below
                // NoTribePower.
                TweenColorPower.enabled = m_tribe_inst.Power <= CommonManager.Instance.NoTribePower;
            }

            UpdateFriendship();

            if (TribePowerInfoRoot != null)
                TribePowerInfoRoot.Create(this, m_tribe_inst);

            // Finds this tribe in the child list, then scans backward and forward for the closest
            // tribes below MaxTribePower. For example, with [A full, B, C shown, D full, E], left
            // is B and right is E.
            if (m_task_board.MyTribe.ChildTribeInstList.Count > 1)
            {
                for (int i = 0; i < m_task_board.MyTribe.ChildTribeInstList.Count; ++i)
                {
                    TribeInst other_ti = m_task_board.MyTribe.ChildTribeInstList[i];
                    if (other_ti.ID == MyTribeInst.ID)
                    {
                        if (m_left_tribe == null)
                        {
                            for (int j = i - 1; j >= 0; --j)
                            {
                                TribeInst cti = m_task_board.MyTribe.ChildTribeInstList[j];
                                if (cti.Power < CommonManager.Instance.MaxTribePower)
                                {
                                    m_left_tribe = cti;
                                    j = -1;
                                    break;
                                }
                            }
                        }

                        if (m_right_tribe == null)
                        {
                            for (int j = i + 1; j < m_task_board.MyTribe.ChildTribeInstList.Count; ++j)
                            {
                                TribeInst cti = m_task_board.MyTribe.ChildTribeInstList[j];
                                if (cti.Power < CommonManager.Instance.MaxTribePower)
                                {
                                    m_right_tribe = cti;
                                    j = 10000;
                                    break;
                                }
                            }
                        }
                        break;
                    }
                }
            }
        }
        else
        {
            // Non-lord tribes show the rewards for attacking this tribe from the player's tribe.
            List<StorageInst> rewards = TaskInfo.Instance.GetAttackerTribeRewards(m_task_board.MyTribe, MyTribeInst, false);
            UpdateRewards(rewards);

            if (UILabelInfo != null)
                UILabelInfo.text = Localization.Get("ChanceToHave");

            Dictionary<int, int> prices = new Dictionary<int, int>();
            ProductData[] dnas = LocalDataManager.Instance.DataBank.GetDNAProducts();
            // Each DNA product from GetDNAProducts except the last array entry is listed with
            // count 0.
            for (int i = 0; i < dnas.Length - 1; ++i)
            {
                prices.Add(dnas[i].ProductID, 0);
            }
            UpdateRandomPrices(prices);
        }


        // Arrow buttons are shown only when a neighbour was found, so they are hidden for tribes
        // outside the lord branch.
        if (UIBtnLeft != null)
            UIBtnLeft.gameObject.SetActive(m_left_tribe != null);
        if (UIBtnRight != null)
            UIBtnRight.gameObject.SetActive(m_right_tribe != null);
    }

    /// <summary>
    /// Closes any open confirm dialog before announcing through OnTaskTribeInfoOpened that this
    /// panel is shown.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();
        UIManager.Instance.CloseConfirmDialog();
        if (OnTaskTribeInfoOpened != null)
            OnTaskTribeInfoOpened(this);
    }

    /// <summary>
    /// Only reacts to power changes of the tribe currently shown, and only resizes the background.
    /// </summary>
    void OnTribeInstPowerUpdated(TribeInst tribe_inst, int nums)
    {
        if (m_tribe_inst != null && tribe_inst.ID == m_tribe_inst.ID)
        {
            if (UISpriteBG != null)
            {
                int h = m_tribe_inst.Power < CommonManager.Instance.MaxTribePower ? 504 : 414;
                UISpriteBG.height = h;
            }
        }
    }

    /// <summary>
    /// Replaces the favour item with one for the avatar product's first resource and amount,
    /// passing the player tribe's remaining storage for that resource. No item is made when there
    /// is no avatar product data.
    /// </summary>
    void UpdateFavourProduct()
    {
        if (m_favour_product_item != null)
            Destroy(m_favour_product_item.gameObject);
        m_favour_product_item = null;

        if(PrefabProductItem != null && ProductRoot != null && m_avatar_product_data != null)
        {
            int remainStorage = m_task_board.MyTribe.GetRemainProductStorage(m_avatar_product_data.ResourceID1);
            GameObject go1 = Common.CreateObject(PrefabProductItem, ProductRoot);
            m_favour_product_item = go1.GetComponent<UIPriceItem>();
            m_favour_product_item.Create(ProductType.Product, m_avatar_product_data.ResourceID1, m_avatar_product_data.ResourceNum1, remainStorage, true);
        }
    }

    /// <summary>
    /// The slider shows friendship as a share of the friendship needed for the next PopGrade. For
    /// example, 30 of 120 shows "30/120" and 0.25. With no next-grade data, the label shows only
    /// the value and the slider is full.
    /// </summary>
    void UpdateFriendship()
    {
        float g = 1;
        string friendshipString = m_tribe_inst.Friendship.ToString();
        TribePopGradeGrowthData tpggd = m_tribe_inst.GetPopGradeGrowthData(m_tribe_inst.PopGrade + 1);
        if (tpggd != null)
        {
            friendshipString = friendshipString + '/' + tpggd.Friendship.ToString();
            g = (float)m_tribe_inst.Friendship / (float)tpggd.Friendship;
        }

        if (UILabelFriendship != null)
            UILabelFriendship.text = friendshipString;
        if (UILabelFriendshipTips != null)
            UILabelFriendshipTips.text = Localization.Get("PopGrade" + m_tribe_inst.PopGrade.ToString());
        if (UISliderFriendship != null)
            UISliderFriendship.value = g;
    }

    /// <summary>
    /// Adds one item per dictionary entry with its count label hidden, spaced 90 units apart. These
    /// items go into m_reward_obj_list, so the next UpdateRewards call removes them too.
    /// </summary>
    void UpdateRandomPrices(Dictionary<int, int> prices)
    {
        if(PrefabPriceItem != null && PriceRoot != null)
        {
            int count = 0;
            foreach (var item in prices)
            {
                GameObject go = Common.CreateObject(PrefabPriceItem, PriceRoot);
                UIPriceItem pi = go.GetComponent<UIPriceItem>();
                pi.UILabelNums.gameObject.SetActive(false);
                pi.Create(ProductType.Product, item.Key, item.Value, -1, false);
                go.transform.localPosition = new Vector3(90 * count, 0, 0);
                m_reward_obj_list.Add(go);
                count++;
            }
        }
    }

    /// <summary>
    /// Only Tribe islands get reset handling. A running countdown disables the free reset, and a
    /// finished one enables it at once.
    /// </summary>
    public void BindIslandInstID(IslandInst island_inst)
    {
        m_island_inst = island_inst;

        if (m_island_inst.MyType == IslandType.Tribe)
        {
            m_island_reset_countdown = m_island_inst.GetResetPKTribeCountdown();
            if (m_island_reset_countdown > 0)
            {
                SetResetButtonStatus(false);
                // One second is added because InvokeRepeating with zero delay runs
                // OnUpdateCountdown at once, and that first tick subtracts one. For example, 5
                // seconds becomes 6 and first shows 5.
                m_island_reset_countdown += 1;
                InvokeRepeating("OnUpdateCountdown", 0, 1);
            }
            else
                SetResetButtonStatus(true);
        }
    }

    /// <summary>
    /// Shows the rounded-up remaining time and its diamond price each second. At zero it clamps,
    /// switches to the free reset and stops repeating.
    /// </summary>
    void OnUpdateCountdown()
    {
        m_island_reset_countdown -= 1;
        if (UILabelCountdown != null)
            UILabelCountdown.text = Common.GetTimeStringBySeconds((int)Math.Ceiling(m_island_reset_countdown), false);
        if (UILabelDiamond != null)
            UILabelDiamond.text = CommonManager.Instance.ConvertTimeToDiamond(m_island_reset_countdown).ToString();

        if (m_island_reset_countdown <= 0)
        {
            m_island_reset_countdown = 0;
            SetResetButtonStatus(true);
            CancelInvoke("OnUpdateCountdown");
        }
    }

    /// <summary>
    /// Free reset and the countdown with the diamond button are shown as mutually exclusive sets.
    /// </summary>
    void SetResetButtonStatus(bool can_free)
    {
        if (UILabelCountdown != null)
            UILabelCountdown.gameObject.SetActive(!can_free);

        if (UIBtnDiamondReset != null)
            UIBtnDiamondReset.gameObject.SetActive(!can_free);

        if (UIBtnFreeReset != null)
            UIBtnFreeReset.gameObject.SetActive(can_free);
    }

    public void OnClickResetPKTribe()
    {
        if (m_island_inst != null)
        {
            // Resets with one second or less left count as free. Otherwise the player's diamonds
            // must cover the converted price, and the island item is told whether this was a paid
            // reset.
            bool is_countdown = m_island_reset_countdown > 1;
            if (!is_countdown || AccountInfo.MyTribe.Diamond >= CommonManager.Instance.ConvertTimeToDiamond(m_island_reset_countdown))
            {
                UIIslandItem ii_item = m_parent.GetComponent<UIIslandItem>();
                if (ii_item != null)
                    ii_item.RefreshPKTribe(is_countdown);

                CloseUI();
            }
            else
            {
                // Hides this panel behind the diamond-shortage dialog. OnDiamondNotEnoughDlg shows
                // the panel again or closes it.
                m_confirm_dialog = UIManager.Instance.ShowDiamondNotEnoughDialog();
                m_confirm_dialog.OnDlgConfirm += OnDiamondNotEnoughDlg;
                SetUIVisible(false);
            }
        }
    }

    /// <summary>
    /// Unsubscribes first, so a dialog reused later cannot call this panel again.
    /// </summary>
    void OnDiamondNotEnoughDlg(bool confirm)
    {
        if(m_confirm_dialog != null)
            m_confirm_dialog.OnDlgConfirm -= OnDiamondNotEnoughDlg;
        if (confirm)
            CloseUI();
        else
            SetUIVisible(true);
    }

    /// <summary>
    /// Closes the no-power dialog opened from this panel before closing the panel itself.
    /// </summary>
    public override void CloseUI()
    {
        if (m_nopower_dialog != null)
            m_nopower_dialog.CloseUI();

        base.CloseUI();
    }

    public void BindTaskInstID(TaskInst task_inst)
    {
        if(task_inst != null)
            m_task_inst_id = task_inst.ID;
    }

    /// <summary>
    /// Destroys all items from earlier calls, then rebuilds. Product 18 and Star rewards are shown
    /// as "+count" on their labels, and each other reward becomes an item spaced 140 units apart.
    /// </summary>
    void UpdateRewards(List<StorageInst> reward_list)
    {
        for (int i = 0; i < m_reward_obj_list.size; ++i)
            Destroy(m_reward_obj_list[i].gameObject);
        m_reward_obj_list.Clear();

        if (UILableHeroExp != null)
            UILableHeroExp.gameObject.SetActive(false);

        if (UILableStar != null)
            UILableStar.gameObject.SetActive(false);

        if (PrefabRewardItem != null && RewardRoot != null && reward_list != null)
        {
            int count = 0;
            for (int i = 0; i < reward_list.Count; ++i)
            {
                StorageInst si = reward_list[i];
                if (si.ProductID == 18)
                {
                    if (UILableHeroExp != null)
                    {
                        UILableHeroExp.gameObject.SetActive(true);
                        UILableHeroExp.text = "+" + si.Count.ToString();
                    }
                }
                else if (si.ProductID == (int)ProductType.Star)
                {
                    if (UILableStar != null)
                    {
                        UILableStar.gameObject.SetActive(true);
                        UILableStar.text = "+" + si.Count.ToString();
                    }
                }
                else
                {
                    GameObject go = Common.CreateObject(PrefabRewardItem, RewardRoot);
                    go.GetComponent<UIPriceItem>().Create(ProductType.Product, si.ProductID, si.Count, -1, false);
                    go.transform.localPosition = new Vector3(140 * count, 0, 0);
                    m_reward_obj_list.Add(go);
                    count++;
                }
            }
        }
    }

    /// <summary>
    /// When the task board reports any no-power count, the panel hides and asks for confirmation
    /// before battle. Assigning OnDlgConfirm with = replaces any handler already set on that
    /// dialog.
    /// </summary>
    public void OnClickBattleTribe()
    {
        if (m_task_board.NoPowerCount > 0)
        {
            SetUIVisible(false);
            m_nopower_dialog = m_task_board.ShowNoPowerConfirmDlg();
            m_nopower_dialog.OnDlgConfirm = OnNoPowerDlgConfirm;
        }
        else
        {
            DoGoToBattle();
        }
    }

    /// <summary>
    /// Confirming starts the battle anyway. Declining points at the no-power warrior icon and
    /// closes the panel.
    /// </summary>
    void OnNoPowerDlgConfirm(bool confirm)
    {
        if (confirm)
        {
            DoGoToBattle();
        }
        else
        {
            m_task_board.PointNoPowerWarriorIcon();
            CloseUI();
        }
    }

    /// <summary>
    /// The battle type follows what is bound: an island first, then a task, then a tribe. The panel
    /// closes before the task board starts the battle.
    /// </summary>
    void DoGoToBattle()
    {
        if (m_island_inst != null)
        {
            CloseUI();
            m_task_board.OnBeginIslandBattle(m_island_inst, m_parent);
        }
        else if (m_task_data != null)
        {
            CloseUI();
            m_task_board.OnBeginTaskBattle(m_parent, m_task_data);
        }
        else if (m_tribe_inst != null)
        {
            CloseUI();
            // For a tribe battle, the task proto ID comes from the bound task instance if there is
            // one, and is 0 otherwise.
            int task_id = 0;
            if (m_task_data != null)
                task_id = m_task_data.ID;
            else if (m_task_inst_id > 0)
            {
                TaskInst ti = TaskInfo.Instance.GetTaskInst(m_task_inst_id);
                task_id = ti.ProtoID;
            }
            m_task_board.OnBeginTribeBattle(task_id, m_tribe_inst.TribeInstID, 0, m_parent);
        }
    }

    public void OnClickVisitTribe()
    {
        if (m_tribe_inst != null)
        {
            // The island ID is 0 when no island is bound.
            int island_inst_id = 0;
            if (m_island_inst != null)
                island_inst_id = m_island_inst.ID;
            CloseUI();
            m_task_board.OnClickVisitTribe(null, m_tribe_inst.ID, island_inst_id);
        }
    }

    /// <summary>
    /// Rebuilds the panel with tribe data found for the bound island. Create ignores it if the
    /// tribe ID equals the one already shown.
    /// </summary>
    void OnSearchIslandTribeData(int island_inst_id, TribeInst tribe_inst)
    {
        if (m_island_inst != null && island_inst_id == m_island_inst.ID)
        {
            Create(m_task_board, m_parent, tribe_inst);
        }
    }

    public void OnClickClose()
    {
        CloseUI();
    }

    void OnTaskBoardClosed(UITaskBoard board)
    {
        CloseUI();
    }

    public void OnClickAddFriendship()
    {
        // Only shows a warning. No friendship is added here.
        CommonNetwork.Instance.BeginWarning(Localization.Get("NotOpened"));
    }
    /// <summary>
    /// Shows a floating gain of nums over the friendship label, then refreshes the value and
    /// slider.
    /// </summary>
    void OnTribeInstAddFriendship(TribeInst tribe_inst, int nums)
    {
        if(m_tribe_inst != null && tribe_inst.ID == m_tribe_inst.ID)
        {
            if (UILabelFriendship != null)
                Common.Instance.CreateFloatUpText(0.1f, UILabelFriendship.gameObject, Vector3.zero, Localization.Get("Friendship"), nums);
            UpdateFriendship();
        }
    }

    /// <summary>
    /// Moves the panel to the neighbouring child tribe found by Create, which also recomputes the
    /// new tribe's own neighbours.
    /// </summary>
    public void OnClickLeft()
    {
        if (m_left_tribe != null)
        {
            Create(m_task_board, m_parent, m_left_tribe);
        }
    }

    public void OnClickRight()
    {
        if (m_right_tribe != null)
        {
            Create(m_task_board, m_parent, m_right_tribe);
        }
    }
}
