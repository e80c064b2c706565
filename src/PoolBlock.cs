/*
 * Runs a fishing pond. Start loads a fish prefab for each fish-table entry that has one, and the
 * pond then spawns fish up to FishNum, adding one per UpdateRepeat. Clicking the pond opens a
 * float menu, and CreateFloat replaces any float with a new Floats, offers its bait to every fish,
 * turns off the pond's collider and opens the pull-up UI. The float calls back CancelFloatByFish
 * and FinishPullUpFish. An empty finish shows a notice whose confirm destroys the float, while a
 * catch opens PoolComformDlg, which destroys the float when it closes.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;

public class PoolBlock : GameBehaviour
{
    public override Vector3 CurPos
    {
        get
        {
			// Shifts the reported position along x by three fifths of BodyRect.x; for example, a
			// BodyRect.x of 100 adds 60.
			return base.CurPos + new Vector3(BodyRect.x * 3 / 5, 0, 0);
        }
    }

    public GameObject FishRoot;

    public GameObject PrefabFloat;
    public GameObject PrefabSelectFloatsMenu;
    public GameObject PrefabPoolComfirm;

    public GameObject PrefabUIFloatPull;

    [HideInInspector]
    private BetterList<PoolFish> FishList;

    [HideInInspector]
    private BetterList<GameObject> PrefabFishList;

    [HideInInspector]
    private BetterList<LocalData.FishData> FishDataList;

    /// <summary>
    /// Target fish population: Start replaces 0 with 3, and each landed fish lowers it by one.
    /// </summary>
    public int FishNum;

    /// <summary>
    /// Counts fish spawned and not yet landed; fish removed through OnFishDestroy leave it
    /// unchanged.
    /// </summary>
    private int m_cur_fish_num = 0;

    private Floats m_cur_float;

    private GameObject m_float_ui_obj;
    
    private GameObject m_menu_obj;
    
    private ConfirmDlg m_confirm_dlg;

    protected override void Awake()
    {
        base.Awake();

        FishList = new BetterList<PoolFish>();
        PrefabFishList = new BetterList<GameObject>();
        FishDataList = new BetterList<LocalData.FishData>();

        DragController.OnDragControlClick += OnDragControlClick;
        
        PoolFish.OnFishDestroy += OnFishDestroy;
        BuildingInst.OnBuldingAutoAddStorage += OnBuldingAutoAddStorage;
        m_collider = GetComponent<BoxCollider>();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        DragController.OnDragControlClick -= OnDragControlClick;

        PoolFish.OnFishDestroy -= OnFishDestroy;
        BuildingInst.OnBuldingAutoAddStorage -= OnBuldingAutoAddStorage;
    }

    protected override void Start()
    {
        // With no data bank, the pond spawns nothing in Start.
        if (LocalDataManager.Instance.DataBank == null)
            return;
        foreach (var iter in LocalDataManager.Instance.DataBank.FishDB)
        {
            // An entry is added to both lists together only when its prefab loads, so one index
            // selects a matching prefab and fish record.
            if (!string.IsNullOrEmpty(iter.Value.PrefabName))
            {
                GameObject obj = (GameObject)ResourceManager.Instance.Load(ResourceManager.ResourceType.Fish, iter.Value.PrefabName);
                if (obj != null)
                {
                    FishDataList.Add(iter.Value);
                    PrefabFishList.Add(obj);
                }
            }
        }

        if (FishNum == 0)
        {
			FishNum = 3;
        }
        
		for (int i = 0; i < FishNum; ++i)
        {
            CreateNewFish();
        }
    }

    void OnDragControlClick(GameObject obj)
    {
        // A click on anything other than this pond closes the menu.
        if (obj != gameObject)
        {
            ShowUI(false);
        }
    }

    public override void OnClick()
    {
        base.OnClick();
        
        ShowUI(true);
    }
    
    void ShowUI(bool show)
    {
        // Below home grade 10 this returns before either branch, so the menu is neither opened nor
        // destroyed.
        if (AccountInfo.MyTribe == null || WorldManager.Instance == null || AccountInfo.MyTribe.GetHomeGrade() < 10)
        {
            return;
        }

        if (show)
        {
            if (m_menu_obj == null)
            {
                if (PrefabSelectFloatsMenu != null)
                {
                	// The menu is created once, offset 460 right and 180 up from the pond, and
                	// later calls only reactivate it.
                	float right_menu_width = 460f;
                
                    m_menu_obj = Common.CreateObject(PrefabSelectFloatsMenu, gameObject);
					m_menu_obj.transform.localPosition += new Vector3(right_menu_width, 180, 0);
                    m_menu_obj.GetComponent<PoolSelectFloats>().Create(this);
                    WorldManager.Instance.SetBindingCamera(this, 1f);
                }
            }
            else if (!m_menu_obj.activeSelf)
            {
                m_menu_obj.SetActive(true);
            }
        }
        else
        {
            if (m_menu_obj != null)
                Destroy(m_menu_obj);
        }
    }

    void OnMessageBox(bool IsDone)
    {
        DestroyFloat();
    }
    
    protected override void UpdateRepeat()
    {
        base.UpdateRepeat();
        
        // Adds at most one fish per call; after a catch FishNum and the count both drop, for
        // example 3 and 3 become 2 and 2, so no fish respawns.
        if (m_cur_fish_num < FishNum)
        {
            CreateNewFish();
        }
    }

    void CreateNewFish()
    {
        if (PrefabFishList.size > 0)
        {
            // One random index picks both the prefab and its data, which relies on the parallel
            // lists built in Start.
            int rand_index = NGUITools.RandomRange(0, PrefabFishList.size - 1);
            GameObject prefab_fish = PrefabFishList[rand_index];
            LocalData.FishData fish_data = FishDataList[rand_index];

            GameObject fish_obj = Common.CreateObject(prefab_fish, FishRoot);
            PoolFish fish = fish_obj.GetComponent<PoolFish>();
			fish.Create(this, fish_data.ID);
            FishList.Add(fish);

            ++ m_cur_fish_num;
        }
    }

    public void DestroyFloat()
    {
		// Does nothing when no float is out; otherwise it closes the screen mask and destroys the
		// float, which raises its OnFloatDestroy.
		if (m_cur_float != null)
		{
			Common.Instance.CloseMask();
            Destroy(m_cur_float.gameObject);
            m_cur_float = null;
        }
    }

    public void CreateFloat(Vector3 pos)
    {
        if (PrefabFloat != null)
        {
			Common.Instance.ShowMask(true);
            DestroyFloat();

            GameObject float_obj = Common.CreateObject(PrefabFloat, FishRoot);
            m_cur_float = float_obj.GetComponent<Floats>();
            m_cur_float.Create(this);
            // OnBiteCancel is assigned and replaces any earlier handler, while OnPullUpFinish is
            // added here and removed again in OnPullUpFinish.
            m_cur_float.OnBiteCancel = OnBiteCancel;
            m_cur_float.OnPullUpFinish += OnPullUpFinish;
            // pos is converted into FishRoot's space by subtracting FishRoot's local position.
            float_obj.transform.localPosition = pos - FishRoot.transform.localPosition;
            foreach (PoolFish fish in FishList)
            {
                fish.TastyBaitArrive(m_cur_float);
            }

            // The collider stays off while the float is out; Floats turns it back on in
            // FinishPullUp or CancelBite.
            if (CurBoxCollider != null)
            {
                CurBoxCollider.enabled = false;
            }
            
            ShowUI(false);
            
            CreateFloatUI();
        }
    }
    
    void OnPullUpFinish(PoolFish fish, bool timeout)
    {
        // Only an empty catch shows the notice. Its text is the timeout tip when the bite ran out
        // and the no-fish tip otherwise, and confirming it destroys the float.
        if (fish == null && m_confirm_dlg == null)
        {
          	string tips = Localization.Get("NoFishOnFloat");
			if (timeout)
			{
				tips = Localization.Get("TimeOut");
			}
			
            var dialog = UIManager.Instance.CreateConfirmDialog(Localization.Get("GetNofish")
				, tips, Localization.Get("Confirm"), null);
			dialog.OnDlgConfirm = OnMessageBox;
        }

		if (m_cur_float != null)
		{
            m_cur_float.OnPullUpFinish -= OnPullUpFinish;
		}
    }

    void OnBiteCancel()
    {
    }

    void CloseFloatUI()
    {
        if (m_float_ui_obj != null)
        {
            Destroy(m_float_ui_obj);
            m_float_ui_obj = null;
        }
    }

    void CreateFloatUI()
    {
        CloseFloatUI();
        
        m_float_ui_obj = Common.CreateObject(PrefabUIFloatPull, Common.Instance.UILayer);
        m_float_ui_obj.GetComponent<UIFloatPullUp>().Create(m_cur_float);
    }
    
    public void CancelFloatByFish(PoolFish fish)
    {
        foreach (PoolFish iter_fish in FishList)
        {
            // A null fish withdraws the bait from every fish; otherwise every fish except the
            // given one loses it.
            if (fish == null || iter_fish != fish)
            {
                iter_fish.FoodDisappear();
            }
        }
    }

    public void FinishPullUpFish(PoolFish fish)
    {
		if (fish != null)
		{
			// Both counts drop so that UpdateRepeat does not replace the landed fish.
			FishNum--;
	        m_cur_fish_num --;

            GameObject pool_comfirm_obj = Common.CreateObject(PrefabPoolComfirm, Common.Instance.UILayer);
            pool_comfirm_obj.GetComponent<PoolComformDlg>().Create(this, fish.ProtoID);

			fish.DeleteSelf();
		}
    }

    void OnFishDestroy(PoolFish fish)
    {
        FishList.Remove(fish);
    }

    void OnBuldingAutoAddStorage(BuildingInst inst, int org_prod_id, Dictionary<int, int> res)
    {
        LocalData.ProductData data = LocalDataManager.Instance.DataBank.ProductDB[org_prod_id];
        if (data.MyType == LocalData.ProductType.Fish)
        {
            // Runs for any building's automatic storage add whose product is a fish, and shows the
            // gained resources on FishRoot at half of BodyRect.x.
            Vector3 pos = new Vector3(BodyRect.x / 2, 0, 0);
    	    UIManager.Instance.ShowPopGetProducts(FishRoot, pos, res); 
        }
    }
}
