/*
 * Shows one mission as an entry on a mission board. Create fills the icon, name, info, reward
 * items and need items from the mission data, then sets the highlight and button state. Entries
 * subscribe in Awake to the static MissionBase.OnMissionAchieved event and refresh their status
 * when it fires. Clicks are reported through the static OnClickMission delegate. For Main missions
 * the entry switches between a Go button, which starts the mission's indicator and closes the
 * owning board, and a confirm button that claims the reward; new entries slide and scale in when
 * Start runs.
 */
using UnityEngine;
using System.Collections.Generic;
using static CroodsLibs.LocalData;
using CroodsLibs;


public class UIMissionItem : MonoBehaviour {

    /// <summary>
    /// Static, so one handler serves every entry; OnClick passes the clicked entry's mission to it
    /// and calls nothing while it is null.
    /// </summary>
    public static DgtOnClickMission OnClickMission;

    public delegate void DgtOnClickMission(MissionBase mission);

    public UIButton UIBtnConfirm;
    public UIButton UIBtnGo;
    public UIButton UIBtnCancel;
    public UILabel UILabelConfirm;
    public UILabel UILabelCancel;

    public UISprite UISpriteMark;
    public UISprite UISpriteBG;
    public UISprite UISpriteTitleBG;
    public UILabel UILabelName;
    public UILabel UILabelInfo;
    public UILabel UILabelCount;
    public UISprite UISpriteIcon;
    public UISprite UISpriteHero;
    public GameObject ModelRoot;

    public UILabel UILabelNeedTitle;
    public UILabel UILabelRewardTitle;
    public GameObject PrefabRewardItem;
    /// <summary>
    /// Reward item objects made by Create, kept so that a later Create can destroy them before it
    /// rebuilds the list.
    /// </summary>
    BetterList<GameObject> m_reward_list = new BetterList<GameObject>();
    public GameObject RewardRoot;
    public GameObject PrefabNeedsItem;
    /// <summary>
    /// Need item objects made by Create, destroyed and rebuilt the same way as the reward list.
    /// </summary>
    BetterList<GameObject> m_need_list = new BetterList<GameObject>();
    public GameObject NeedsRoot;
    public TweenScale TweenScaleStart;
    public TweenPosition TweenPositionStart;

    [HideInInspector]
    public MissionBase MyMission;
    /// <summary>
    /// Background sprite name captured in Awake, before UpdateCurrent appends "On", so turning the
    /// highlight off can restore it.
    /// </summary>
    string m_org_bg_name;
    Color m_org_name_color;

    protected GameObject m_cur_avatar_mesh_obj;
    /// <summary>
    /// Set by Create and read in Start, so Create must run before Unity calls Start for the
    /// entry-in animation to play.
    /// </summary>
    bool m_is_new;
    [HideInInspector]
    public UIMissionBoard OwnerUIMissionBoard;

    void Awake() 
    {
        // The event is static and fires for every mission, so each entry filters by its own
        // mission in OnMissionAchieved.
        MissionBase.OnMissionAchieved += OnMissionAchieved;

        if (UISpriteBG != null)
        {
            m_org_bg_name = UISpriteBG.spriteName;
        }
        if (UILabelName != null)
        {
            m_org_name_color = UILabelName.color;
        }
    }

    void OnDestroy()
    {
        // Unsubscribing keeps the static event from calling into a destroyed entry.
        MissionBase.OnMissionAchieved -= OnMissionAchieved;
    }

    public void Create(UIMissionBoard owner_board, MissionBase mission, bool is_new)
    {
        MyMission = mission;
        this.OwnerUIMissionBoard = owner_board;
        m_is_new = is_new;

        if (UISpriteIcon != null)
        {
            UISpriteIcon.spriteName = MyMission.MyData.Icon;
        }
        if (UILabelName != null)
        {
            UILabelName.text = MyMission.MyInst.MyData.Name;
        }
        if (UILabelInfo != null)
        {
            UILabelInfo.text = MyMission.MyInst.MyData.Info;
        }
        
        if (RewardRoot != null)
        {
            // DestroyImmediate removes the old items at once, so they are gone before the new ones
            // are added under RewardRoot.
            for (int i = 0; i < m_reward_list.size; i++)
            {
                DestroyImmediate(m_reward_list[i]);
            }
            m_reward_list.Clear();
            foreach (KeyValuePair<int, int> kv in mission.MyInst.MyData.RewardResources)
            {
                int resource_id = kv.Key;
                int count = kv.Value;
                // Entries with a non-positive id or count are skipped. Because the y offset uses
                // the list size rather than the loop position, skipped entries leave no gap; for
                // example, three valid rewards sit at y 0, 40 and 80.
                if (resource_id > 0 && count > 0)
                {
                    GameObject instance = Common.CreateObject(PrefabRewardItem, RewardRoot);
                    instance.GetComponent<UIPriceItem>().Create(ProductType.Product, resource_id, (int)count, -1, false);
                    instance.transform.localPosition = new Vector3(0, 40 * m_reward_list.size, 0);
                    m_reward_list.Add(instance);
                }
            }
        }
        
        if (UILabelNeedTitle != null)
        {
            // Order missions title their lists as needed and exchanged resources; every other type
            // shows them as target and reward.
            if (MyMission.MyInst.MyData.MyType == MissionType.Order)
            {
                UILabelNeedTitle.text = Localization.Get("NeedResources");
            }
            else
            {
                UILabelNeedTitle.text = Localization.Get("MissionTarget");
            }
        }
        if (UILabelRewardTitle != null)
        {
            if (MyMission.MyInst.MyData.MyType == MissionType.Order)
            {
                UILabelRewardTitle.text = Localization.Get("ExchangeResource");
            }
            else
            {
                UILabelRewardTitle.text = Localization.Get("GetReward");
            }
        }
        if (NeedsRoot != null)
        {
            for (int i = 0; i < m_need_list.size; i++)
            {
                DestroyImmediate(m_need_list[i]);
            }
            m_need_list.Clear();

            for (int i = 0; i < MyMission.OrderProductList.Count; i++)
            {
				StorageInst each_order = MyMission.OrderProductList[i];
                int storage = 0;
				
				
				// Products missing from ProductDB get no item. The x offset uses the loop index,
				// so a skipped product leaves a gap; for example, if the second of three is
				// missing, the third sits at x 300.
				if (LocalDataManager.Instance.DataBank.ProductDB.ContainsKey (each_order.ProductID)) {
					
					ProductData product = LocalDataManager.Instance.DataBank.ProductDB [each_order.ProductID];
					
					if (product.MyType == ProductType.Warrior) {
							storage = MyMission.MyInst.FinishCount;
					} else {
						storage = AccountInfo.MyTribe.GetRemainProductStorage(each_order.ProductID);

					}
					GameObject instance = Common.CreateObject (PrefabNeedsItem, NeedsRoot);
					instance.GetComponent<UIPriceItem> ().Create (each_order, -1, false, false);
					instance.transform.localPosition = new Vector3 (150 * i, 0, 0);
					m_need_list.Add (instance);
				}
            }
        }
        // Highlight and button state are set last, once the mission fields they read are in place.
        UpdateCurrent(MissionManager.Instance.CurIndicateMission);
        UpdateMissionStatus();
    
    }

    void Start()
    {
        if (m_is_new)
        {
            if (TweenPositionStart != null)
            {
                // Slides from 700 units above the entry's current local position down to that
                // position.
                TweenPositionStart.from = gameObject.transform.localPosition + new Vector3(0, 700, 0);
                TweenPositionStart.to = gameObject.transform.localPosition;
                TweenPositionStart.PlayForward();
            }
            if (TweenScaleStart != null)
            {
                TweenScaleStart.PlayForward();
                // The scale tween's finish triggers the child OrderItemTween, so that tween plays
                // only after the entry has finished scaling in.
                EventDelegate.Add(TweenScaleStart.onFinished, OnTweenStartFinish);
            }
        }
    }

    void OnTweenStartFinish()
    {
        OrderItemTween itemTween = gameObject.GetComponentInChildren<OrderItemTween>();
        if (itemTween != null)
        {
            itemTween.PlayTween();
        }
    }

    /// <summary>
    /// When this entry holds the given mission, the background gets the "On" suffix and the title
    /// gets the other sprite; otherwise both revert to their plain forms.
    /// </summary>
    public void UpdateCurrent(MissionBase mission)
    {
        if (mission == MyMission)
        {
            if (UISpriteBG != null)
            {
                UISpriteBG.spriteName = m_org_bg_name + "On";
            }

            if (UISpriteTitleBG != null)
            {
                UISpriteTitleBG.spriteName = "BgBlockG2";
           }
        }
        else
        {
            if (UISpriteBG != null)
            {
                UISpriteBG.spriteName = m_org_bg_name;
            }
    
            if (UISpriteTitleBG != null)
            {
                UISpriteTitleBG.spriteName = "BgBlockG2R";

            }
        }
    }

    /// <summary>
    /// Button wiring is changed only for Main missions; entries of other types keep whatever
    /// their prefab set up.
    /// </summary>
    public void UpdateMissionStatus()
    {
        if (UILabelCount != null)
        {
            // Shows progress as finished over total, for example 3/5.
            UILabelCount.text = MyMission.MyInst.FinishCount.ToString() + "/" + MyMission.MyData.TotalCount.ToString();

        }

        if (UISpriteMark != null)
        {
            // The mark is visible only while the mission is in the Achieve step.
            UISpriteMark.gameObject.SetActive(MyMission.MyInst.MyStep == MissionStep.Achieve);
        }
        if (MyMission.MyInst.MyData.MyType == MissionType.Main)
        {
            if (UIBtnConfirm != null && UIBtnGo != null)
            {
               // Clearing first keeps repeated status updates from stacking handlers. The true
               // flag passed to EventDelegate.Add makes each handler one-shot, so it is removed
               // after its first call until the next update adds it again.
               UIBtnConfirm.onClick.Clear();
               UIBtnGo.onClick.Clear();
                
                if (MyMission.MyInst.MyStep == MissionStep.Achieve)
                {
                    EventDelegate.Add(UIBtnConfirm.onClick, OnClickGetReward, true);

                    UIBtnConfirm.normalSprite = "ButtonGreen";
                    if (UILabelConfirm != null)
                    {
                        UILabelConfirm.text = Localization.Get("GetReward");
                    }
                    UIBtnGo.gameObject.SetActive(false);
                    UIBtnConfirm.gameObject.SetActive(true);

                    // The pointer tip is shown only when this mission is the one currently
                    // indicated.
                    if (MissionManager.Instance.CurIndicateMission == MyMission)
                    {
                        ShowTipsToConfirm();
                    }
                    
                }
                else
                {   
                    UIBtnGo.gameObject.SetActive(true);
                    UIBtnConfirm.gameObject.SetActive(false);

                    EventDelegate.Add(UIBtnGo.onClick, OnClickGo, true);

                    UIBtnGo.normalSprite = "ButtonYellow";
                    if (UILabelConfirm != null)
                    {
                        UILabelConfirm.text = Localization.Get("Go");
                    }
                }
            }
            if (UIBtnCancel != null)
            {
                // Main missions never show the cancel button.
                UIBtnCancel.gameObject.SetActive(false);
            }
        }
    }

    public void OnMissionAchieved(MissionBase mission)
    {
        // Every entry receives every achieved mission, so only the matching entry refreshes.
        if (mission == MyMission)
        {
            UpdateMissionStatus();
        }
    }

    public void ShowTipsToConfirm()
    {
        if (UIBtnConfirm != null)
        {
            Common.Instance.ShowUIPointerDelay(UIBtnConfirm, true, 0.3f, 0);
        }
    }

    public void OnClick()
    {
        // Plays the child OrderItemTween, if there is one, before reporting the click through the
        // static OnClickMission delegate.
        OrderItemTween itemTween = gameObject.GetComponentInChildren<OrderItemTween>();
        if (itemTween != null)
        {
            itemTween.PlayTween();
        }
        if (OnClickMission != null)
        { 
            OnClickMission(MyMission);
        }
    }

    public void OnClickGo()
    {
        MyMission.StartIndicator(false);

        // The board is closed only when Create was given an owner.
        if (OwnerUIMissionBoard != null)
        {
            OwnerUIMissionBoard.CloseUI();
        }
    }

    public void OnClickGetReward()
    {
        MyMission.GetReward();
    }

   
    void ClearAvatarMesh()
    {
        if (m_cur_avatar_mesh_obj != null)
        {
            Destroy(m_cur_avatar_mesh_obj);
            m_cur_avatar_mesh_obj = null;
        }
    }

    int m_last_avatar_id = 0;
    void InitAvatarMesh(int proto_id)
    {
        if (ModelRoot == null || m_last_avatar_id == proto_id)
        { return; }

        ClearAvatarMesh();

        m_last_avatar_id = proto_id;

        GameObject prefab = WorldManager.Instance.GetAvatarMesh(proto_id);
        m_cur_avatar_mesh_obj = Common.CreateMeshObject(prefab, ModelRoot);
        m_cur_avatar_mesh_obj.transform.localRotation = Quaternion.identity;

        MeshRenderer[] renders = m_cur_avatar_mesh_obj.GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < renders.Length; i++)
        {
            var render = renders[i];
            render.material.renderQueue += 100;
        }

    }


}
