/*
 * Shows the makeups of one type that belong to the owner building's prototype as a column of
 * icons, plus details for the selected one. The details are name, info, a sprite or 3D model
 * preview, positive attribute bonuses, a lock when the tribe's home grade is too low, and resource
 * prices with a buy button. Create(owner, type) must run before Refresh, since it loads the data
 * list that Refresh builds icons from. Choosing an icon goes through OnSelectMakeup, which redraws
 * the details and raises the static OnMakeupSelected event with the building and makeup ID.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIHouseFuncMakeupContent : UIBuilding
{
    public static DgtOnMakeupSelected OnMakeupSelected; 
    public Shader ItemShader;
    public GameObject ItemRoot;
    public GameObject PrefabMakeupIcon;
    public GameObject PriceRoot;
	public GameObject PrefabPriceItem;
	public GameObject AttribRoot;
	public GameObject PrefabAttribItem;
    public UIButtonBase UIBtnConfirm;
    public UILabel UILabelName;
    public UILabel UILabelInfo;
    public UISprite UISpriteIcon;
    public GameObject ModelRoot;
    public UISprite ArrowUp;
    public UISprite ArrowDown;

    public GameObject PrefabLockItem;

	private BetterList<GameObject> m_cur_Obj_list;
	private BetterList<GameObject> AtrList = new BetterList<GameObject>();
	private BetterList<GameObject> m_price_obj_list;
	private MakeupType m_makeup_type;
	private List<MakeupData> m_makeup_data_list;
	/// <summary>
	/// Set to 0 only in Awake; 0 or below means nothing is selected yet, and once set it survives
	/// later refreshes of this panel.
	/// </summary>
	private int m_cur_makeup_id;
    private GameObject m_cur_makeup_obj;

    private GameObject LockItem;
    private bool TribeLvlIsLow = false;

    private float AtrItemH = 43f;

    public MakeupType MyMakeupType
    {
        get
        {
            return m_makeup_type;
        }
    }

    protected override void Awake()
    {
        base.Awake();

		m_cur_makeup_id = 0;
		m_cur_Obj_list = new BetterList<GameObject>(); 
		m_price_obj_list = new BetterList<GameObject>(); 
        m_makeup_data_list = new List<MakeupData>();

		if (UIBtnConfirm != null)
		{
            UIBtnConfirm.UIBtnMsgClick.target = gameObject;
            UIBtnConfirm.UIBtnMsgClick.functionName = "OnClickChangeMakeup";
		}
    }

    public void Create(Building owner, MakeupType mtype)
    {
        Create(owner);
        m_makeup_type = mtype;
        m_makeup_data_list = LocalDataManager.Instance.DataBank.GetMakeupListByType(m_makeup_type);
    }

    public override void Refresh()
    {
        base.Refresh();

        UpdateMakeupList();
    }

    void UpdateMakeupList()
    {
		for (int i = 0; i < m_cur_Obj_list.size;i++)
		{
			GameObject.Destroy(m_cur_Obj_list[i]);
		}
		m_cur_Obj_list.Clear();
		
        float itemSize = 130f;
		
        float startLocalY = 400f;
        // With a 400-unit area and 130-unit items this gives 135, so icons are offset to 135, 5,
        // -125 and so on downward.
        startLocalY = startLocalY/2f - itemSize / 2f;

        MakeupData defaultMakeup = new MakeupData();
		int makerupIndex = 0;
        for (int i = 0;i < m_makeup_data_list.Count;i++)
        {
            MakeupData mdata = m_makeup_data_list[i];
            // Without an instance no icon is built, and the filter keeps only makeups made for
            // this building's prototype.
            if (OwnerBuilding.MyInst != null && mdata.BuildingID == OwnerBuilding.MyInst.ProtoID)
            {
                GameObject obj = Common.CreateObject(PrefabMakeupIcon, ItemRoot) as GameObject;
                UIHouseMakeupIcon uiItem = obj.GetComponent<UIHouseMakeupIcon>();
                uiItem.Create(OwnerBuilding,this,mdata.ID);
                uiItem.OnMark(false);
                uiItem.UIBtnMsgIcon.target = gameObject;
                uiItem.UIBtnMsgIcon.functionName = "OnclickIcon";

                // The offset is added to the prefab's own local position rather than replacing it.
                obj.transform.localPosition += new Vector3(0,(startLocalY - itemSize*makerupIndex),0);

                m_cur_Obj_list.Add(obj);

                // The first owned makeup becomes the selection only while nothing is selected yet;
                // its icon gets the "Makeup_" name and every other icon the "MakeupUn_" name.
                if (m_cur_makeup_id <= 0 && OwnerBuilding.MyInst.GetMakupIndex(mdata.ID) >= 0)
				{
					m_cur_makeup_id = mdata.ID;
                    obj.name = "Makeup_"+mdata.ID;
				}
                else
                {
                    obj.name = "MakeupUn_"+mdata.ID;
                }
				
				makerupIndex++;
                // The first matching makeup is kept as the fallback for when none is owned.
                if (makerupIndex == 1)
                {
                    defaultMakeup = mdata;
                }
            }  
        }
		
		// OnSelectMakeup ignores IDs of 0 or below, so when nothing is owned this call does
		// nothing and the fallback below selects the first listed makeup.
		OnSelectMakeup(m_cur_makeup_id);
        if (m_cur_makeup_id <= 0)
        {            
            OnSelectMakeup(defaultMakeup.ID);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Only colliders whose name contains the icon prefab's name switch the scroll arrows: the
        // first icon shows only the up arrow, the last only the down arrow, any other both.
        if (other.name.Contains(PrefabMakeupIcon.name))
        {
            
            if (m_cur_Obj_list[0]  == other.gameObject)
            {
                ArrowUp.gameObject.SetActive(true);
                ArrowDown.gameObject.SetActive(false);
            }
            else if(m_cur_Obj_list[m_cur_Obj_list.size-1] == other.gameObject)
            {
                ArrowUp.gameObject.SetActive(false);
                ArrowDown.gameObject.SetActive(true);
            }
            else
            {
                ArrowUp.gameObject.SetActive(true);
                ArrowDown.gameObject.SetActive(true);
            }  
        }

    }

	void OnSelectMakeup(int id)
	{
		if (id > 0)
		{
			m_cur_makeup_id = id;
			UpdateMakeup();
			
			if (OnMakeupSelected != null)
			{
				OnMakeupSelected(OwnerBuilding, m_cur_makeup_id);
			}		
		}
	}

    void OnclickIcon(GameObject obj)
    {
        UIHouseMakeupIcon uiMakeup = obj.GetComponent<UIHouseMakeupIcon>();
        OnSelectMakeup(uiMakeup.ObjectID);
    }

	void OnClickChangeMakeup(GameObject obj)
	{
        // Buying is blocked while the selected makeup needs a higher home grade, and when nothing
        // is selected.
        if (!TribeLvlIsLow)
        {
            if (m_cur_makeup_id > 0)
            {
                OwnerBuilding.BuyMakeup(m_cur_makeup_id);
            }
        }
	}

    void UpdateMakeup()
    {
        // The current ID is looked up with the indexer and no key check, so it must be present in
        // MakeupDB.
        MakeupData mdata = LocalDataManager.Instance.DataBank.MakeupDB[m_cur_makeup_id];
        UILabelName.text = mdata.Name;
        UILabelInfo.text = mdata.Info;
        // A sprite preview takes priority; the 3D model is built only when there is no sprite and
        // a model root exists.
        if (UISpriteIcon != null)
        {
            UISpriteIcon.spriteName = mdata.Icon;
            UISpriteIcon.MakePixelPerfect();
        }
        else if(ModelRoot != null)
        {
            if (m_cur_makeup_obj != null)
            {
                GameObject.Destroy(m_cur_makeup_obj);
            }
            
            GameObject makeup_pro = ResourceManager.Instance.Load(ResourceManager.ResourceType.Makeup, mdata.PrefabName) as GameObject;
            m_cur_makeup_obj = Common.CreateObject(makeup_pro, ModelRoot) as GameObject;
            m_cur_makeup_obj.transform.localRotation = Quaternion.identity;

            Makeup makeup_com = m_cur_makeup_obj.GetComponent<Makeup>();
            makeup_com.Create(OwnerBuilding, mdata.ID);
            MeshRenderer[] renderer_list = m_cur_makeup_obj.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer iRenderer in renderer_list)
            {
                if (ItemShader != null)
                {
                    // Reading material gives each renderer its own material instance, so the
                    // shader swap affects only this preview model.
                    iRenderer.material.shader = ItemShader;
                }
            }
        }

        // When the tribe's home grade is below the makeup's requirement, a lock item is created
        // once at the confirm button's position and filled with the building name and required
        // grade; otherwise any lock item is destroyed.
        if (AccountInfo.MyTribe.GetHomeGrade() < mdata.HomeGrade)
        {
            TribeLvlIsLow = true;

            if (LockItem == null)
            {
                LockItem = Common.CreateObject(PrefabLockItem, gameObject) as GameObject;
                LockItem.transform.localPosition = UIBtnConfirm.gameObject.transform.localPosition;
            }
            LockItem.GetComponent<UILockItem>().Create(OwnerBuilding.MyData.Name, mdata.HomeGrade);

        }
        else
        {
            TribeLvlIsLow = false;
            if (LockItem != null)
            {
                GameObject.Destroy(LockItem);
            }
        }
		
		if (AttribRoot != null && PrefabAttribItem != null)
		{
			//属性加成
			for (int i = 0; i < AtrList.size;i++)
			{
				
				// DestroyImmediate removes the old rows at once, before the new rows are added
				// under the same root.
				GameObject.DestroyImmediate(AtrList[i]);
			}
			AtrList.Clear();
			
			// Attribute types 1 to 4 are checked, and only positive values get a row.
			for (int i = 1; i < 5;i++)
			{
				AttribType atype = (AttribType)i;
				float atr_value = mdata.GetAttribValueByType(atype);
                if (atr_value > 0)
				{
					GameObject obj = Common.CreateObject(PrefabAttribItem,AttribRoot) as GameObject;
                    obj.GetComponent<UIAvatarAttribItem>().Create(atype, atr_value, Color.blue, true, true);
					// Rows stack downward 43 units apart by the number already added, so skipped
					// attributes leave no gap: 0, -43, -86.
					float localY = -AtrItemH*AtrList.size;
                    obj.transform.localPosition = new Vector3(0,localY,0);
                    AtrList.Add(obj);
				}
			}
		}
		
		for (int i = 0; i < m_price_obj_list.size;i++)
		{
			GameObject.Destroy(m_price_obj_list[i]);
		}
		m_price_obj_list.Clear();

        bool show_confirm_btn = false;
        // Prices, and with them the confirm button, appear only when the makeup has product data
        // and the building does not own it yet.
        if (PriceRoot != null && PrefabPriceItem != null && 
		    LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(m_cur_makeup_id) && 
                OwnerBuilding.MyInst.GetMakupIndex(m_cur_makeup_id) < 0)
        {
            show_confirm_btn = true;
			
			float price_w = 160f;
			ProductData pro_data = LocalDataManager.Instance.DataBank.ProductDB[m_cur_makeup_id];
			int res_count = pro_data.ProduceResources.Count;
			int index = 0;
			foreach (KeyValuePair<int,int> item in pro_data.ProduceResources)
			{
				GameObject obj = Common.CreateObject(PrefabPriceItem, PriceRoot) as GameObject;
                // Centers the row of 160-unit price items on 0: with three resources, x is -160, 0
                // and 160; with one, 0.
                float localx = -price_w*res_count/2f+price_w/2f+ price_w * index;
				obj.transform.localPosition = new Vector3(localx, 0, 0);
				
				int tribe_keep_count = AccountInfo.MyTribe.GetRemainProductStorage(item.Key);
            	obj.GetComponent<UIPriceItem>().Create(ProductType.Product,item.Key, item.Value, tribe_keep_count, true);
	
				m_price_obj_list.Add(obj);
				index ++;
			}
        }

        // The confirm button shows only for a makeup that is unlocked, not owned, and has a price.
        if (!TribeLvlIsLow && show_confirm_btn)
        {
            UIBtnConfirm.gameObject.SetActive(true);
        }
        else
        {
            UIBtnConfirm.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Clears all open UIs through the UI manager when a makeup is bought.
	/// </summary>
	void OnBuildingBuyMakeup(int makeup_id)
	{
		UIManager.Instance.ClearUIs();
	}

    public delegate void DgtOnMakeupSelected(Building building, int id);
};
