/*
 * Warrior factory panel built on the general factory UI. Refresh takes the owner as a
 * BuildingWarrior, looks for a technology building to decide whether the evolution button shows,
 * and then raises OnUIWarriorOpened. UpdateProductList adds an icon for each avatar instance it
 * has not seen before, so icons pile up across refreshes and are never rebuilt. Clicking an icon
 * switches to the produce view and asks the building to produce that warrior. The info button
 * switches to the info view for that warrior. The storage label compares queued plus existing
 * warriors against the tribe's maximum.
 */
using UnityEngine;
using System.Text;

using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIWarrior : UIFactory
{
	/// <summary>
	/// Raised at the end of every Refresh, after the base refresh and the evolution button update,
	/// with this panel as the argument.
	/// </summary>
	public static DgtOnUIWarriorOpened OnUIWarriorOpened;

    public delegate void DgtOnUIWarriorOpened(UIWarrior ui);

    public UIButton UIBtnGotoEvoluton;
    public UIButton UIBtnReturnFactory;
	public GameObject	StorageRoot;
	public UISprite		WorkingListArrow;

	[HideInInspector]
	public BuildingWarrior OwnerBuildingWarrior;

    Building m_building_technology;

	BetterList<UIWarriorIcon> m_cur_icon_list = new BetterList<UIWarriorIcon>();
	
	BetterList<AvatarInst> m_cached_avatar_inst_list = new BetterList<AvatarInst>();
	
	protected override void Start () 
	{
		base.Start();

        // Clicking the info area sends OnClickCloseWarriorInfo here, which returns to the produce
        // view.
        UIButtonMessage btn_info = ProductInfoRoot.GetComponent<UIButtonMessage>();
        if (btn_info != null)
        {
            btn_info.target = this.gameObject;
            btn_info.functionName = "OnClickCloseWarriorInfo";
        }
        
        if ( UIBtnGotoEvoluton != null )
        {
            EventDelegate ed = new EventDelegate(this, "OnClickGotoEvolution");
            UIBtnGotoEvoluton.onClick.Add(ed);
        }

        if (UIBtnReturnFactory != null)
        {
            EventDelegate ed = new EventDelegate(this, "OnClickReturnFactory");
            UIBtnReturnFactory.onClick.Add(ed);
        }
	}
	
	public override void Refresh()
	{
		// Set before base.Refresh so OwnerBuildingWarrior is already current for anything that
		// refresh runs. It is null when the owner is not a BuildingWarrior, and the overrides
		// below check for that.
		OwnerBuildingWarrior = OwnerBuilding as BuildingWarrior;

		base.Refresh();
        
        // Only the first matching building is used. The field is never reset here, so once a
        // technology building is found it stays set even if a later search finds none.
        Building[] list = WorldManager.Instance.FindBuildingsByID(CommonManager.Instance.TechnologyProtoID);
        if (list != null && list.Length > 0)
        {
            m_building_technology = list[0];
        }

        if (UIBtnGotoEvoluton != null)
        {
            UIBtnGotoEvoluton.gameObject.SetActive(m_building_technology != null);
        }

        if (OnUIWarriorOpened != null)
        {
            OnUIWarriorOpened(this);
        }
    }
    
    public BetterList<UIWarriorIcon> CurWarriorIconList
    {
        get { return m_cur_icon_list; }
    }
	
	protected override void UpdateProductList()
	{
		if ( OwnerBuildingWarrior != null )
		{
			// 已经生产的
			int cur_nums = m_cur_icon_list.size;
			for ( int i = 0; i < OwnerBuildingWarrior.MyAvatarInstList.size; ++i )
			{
				AvatarInst avatarinst = OwnerBuildingWarrior.MyAvatarInstList[i];
				// Instances already in the cache are skipped, so a refresh only appends icons for
				// new instances. Nothing here removes icons for instances that are gone.
				if ( m_cached_avatar_inst_list.Contains(avatarinst) )
				{
					continue;
				}
				
				m_cached_avatar_inst_list.Add(avatarinst);
				
				GameObject obj = Common.CreateObject(PrefabProductItem, StorageRoot);
				obj.name = "Warrior_" + avatarinst.ProtoID.ToString();
				UIWarriorIcon icon = obj.GetComponent<UIWarriorIcon>();
				icon.Create(OwnerBuilding, this, avatarinst);
				if ( icon.UIBtnMsgClick != null )
				{
					EventDelegate ed = new EventDelegate(this, "OnClickWarriorProduce");
					icon.UIBtnMsgClick.onClick.Add(ed);
				}
				if ( icon.UIBtnInfo != null )
				{
					EventDelegate ed = new EventDelegate(this, "OnClickWarriorInfo");
					icon.UIBtnInfo.onClick.Add(ed);
				}

                if (icon.UILabelGrade != null)
                {
                    icon.UILabelGrade.gameObject.SetActive(false);
                }
				
				// Three columns; cur_nums starts after the icons already placed, so icons added in
				// a later refresh follow the existing ones.
				float x_offset = (cur_nums%3) * m_product_width;
				float y_offset = -(cur_nums/3) * m_product_height;
				obj.transform.localPosition += new Vector3(m_product_start_x+x_offset, y_offset, 0);
				
				m_cur_icon_list.Add(icon);
				
				cur_nums++;
			}
		}
	}

    /// <summary>
    /// prod_id is looked up as an avatar instance, and its proto ID then selects the product data.
    /// The result is null when the owner is not a warrior building, no instance has that ID, or the
    /// proto ID is missing from ProductDB.
    /// </summary>
    protected override ProductData GetProductDataByID(int prod_id)
    {
        ProductData data = null;
		if ( OwnerBuildingWarrior != null )
		{
            AvatarInst avatar_inst = OwnerBuildingWarrior.GetAvatarInstByID(prod_id);
            if (avatar_inst != null && LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(avatar_inst.ProtoID))
            {
                data = LocalDataManager.Instance.DataBank.ProductDB[avatar_inst.ProtoID];
            }
        }
        return data;
    }

    protected override void UpdateStorageCount()
    {
        if (UILabelStorage != null)
        {
            // Example: 2 queued products plus 5 warriors against a max of 6 gives "[ff0000]7[-]/6"
            // in red. Exactly 6 gives an uncolored "6/6". Anything below the max is wrapped in
            // green.
            int total_count = this.m_total_products + AccountInfo.MyTribe.GetTotalWarriorCount();
            int max_count = AccountInfo.MyTribe.GetMaxWarriorCount();

            StringBuilder sb = new StringBuilder();
            sb.Append(total_count);
            if (total_count > max_count)
            {
                sb.Insert(0, "[ff0000]");
                sb.Append("[-]");
            }
            else if (total_count < max_count)
            {
                sb.Insert(0, "[00ff00]");
                sb.Append("[-]");
            }
            sb.Append("/" + max_count.ToString());

            UILabelStorage.text = sb.ToString();
        }
    }

	void OnClickCloseWarriorInfo()
	{
		ShowProduceRoot(true);
	}
	
	public void OnClickWarriorProduce()
	{
		ShowProduceRoot(true);
		
		// UIButton.current is the button being clicked; for the produce click the UIWarriorIcon
		// sits on that button's own object.
		GameObject obj = UIButton.current.gameObject;
		UIWarriorIcon icon = obj.GetComponent<UIWarriorIcon>();
		if ( icon != null && OwnerBuildingWarrior != null)
		{
			OwnerBuildingWarrior.TryProduce(icon.MyAvatarInst);

        }
	}
	
	public void OnClickWarriorInfo()
	{
		ShowProduceRoot(false);

		GameObject obj = UIButton.current.gameObject;
        // The info button is a child of the icon, so the UIWarriorIcon is read from its parent
        // instead.
        UIWarriorIcon icon = obj.transform.parent.gameObject.GetComponent<UIWarriorIcon>();
		if ( icon != null)
		{
			ShowWarriorInfo(icon.MyAvatarInst);
		}
	}

	void ShowWarriorInfo(AvatarInst avatar_inst)
	{
        UIWarriorInfoBase info_ui = ProductInfoRoot.GetComponent<UIWarriorInfoBase>();
        info_ui.Create(OwnerBuilding, avatar_inst, false);
	}

    public void OnClickReturnFactory()
    {
        ShowProduceRoot(true);
    }

    public void OnClickGotoEvolution()
    {
        if (m_building_technology != null)
        {
            // Closes this panel first, then acts as if the technology building was clicked.
            CloseUI();
            m_building_technology.OnClick();
        }
    }

	/// <summary>
	/// Only closes the mask and hides the panel; base.CloseUI is not called.
	/// </summary>
	public override void CloseUI()
	{
        Common.Instance.CloseMask();

		SetUIVisible(false);
	}
}
