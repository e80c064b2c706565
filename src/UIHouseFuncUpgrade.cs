/*
 * Shows the evolution tab of a house: the resident's current avatar info beside the next
 * evolution, and the resources needed for the next grade. Those resources come from the flag
 * makeup defined for that grade. Refresh works out the next grade and redraws both parts, and the
 * upgrade button asks the house to upgrade its resident. A static avatar-upgrade event then hides
 * the building UI and makes the resident speak once its own upgrade lands.
 */
using UnityEngine;
using System.Collections.Generic;
using static CroodsLibs.LocalData;
using CroodsLibs;

public class UIHouseFuncUpgrade : UITabContentBase 
{
	public GameObject PrefabAvatarInfo;
    public GameObject CurRoot;
    public GameObject NextRoot;

    public UIButtonBase UIBtnOwnerUpgrade;

    public GameObject PriceRoot;
    public GameObject PrefabPriceItem;

    [HideInInspector]
    public BuildingHouse OwnerBuildingHouse;

    private BetterList<GameObject> m_price_obj_list;

    private GameObject m_cur_avatar_obj;
    private GameObject m_next_avatar_obj;
    private int m_next_grade;
	
	protected override void Awake ()
	{
		base.Awake ();
		// The static subscription is removed in OnDestroy so a destroyed panel stops receiving
		// upgrade events.
		AvatarInfo.OnAvatarInstUpgrade += OnAvatarInstUpgrade;

        m_price_obj_list = new BetterList<GameObject>();

        if (UIBtnOwnerUpgrade != null)
        {
            UIBtnOwnerUpgrade.UIBtnMsgClick.target = gameObject;
            // The message is dispatched by name, so this string must match OnClickOwnerUpgradev
            // exactly.
            UIBtnOwnerUpgrade.UIBtnMsgClick.functionName = "OnClickOwnerUpgradev";
        }

        m_next_grade = 0;
	}

    protected override void OnDestroy()
    {
        base.OnDestroy();
        AvatarInfo.OnAvatarInstUpgrade -= OnAvatarInstUpgrade;
    }

    public override void Create(Building owner)
    {
        base.Create(owner);
        // If the owner is not a BuildingHouse this stays null, so Refresh treats the house as
        // empty and the upgrade button does nothing.
        OwnerBuildingHouse = owner as BuildingHouse;
    }

    public override void Refresh()
    {
        base.Refresh();

        if (OwnerBuildingHouse != null && OwnerBuildingHouse.BuildingOwner != null)
        {
            // m_next_grade is 0 with no resident, which hides the avatar info and the prices.
            m_next_grade = OwnerBuildingHouse.BuildingOwner.MyInst.Grade+1;
        }
        else
        {
            m_next_grade = 0;
        }

        UpdateAvatarInfos();
        UpdateUpgradePrices();
    }

    void UpdateAvatarInfos()
    {
        if (m_cur_avatar_obj != null)
        {
            GameObject.Destroy(m_cur_avatar_obj);
        }
        if (m_next_avatar_obj != null)
        {
            GameObject.Destroy(m_next_avatar_obj);
        }

        // The current avatar appears whenever the next grade is above 0; the next one appears only
        // if RoleEvolutionDB has an entry for the resident's proto ID, shown through its
        // NextRoleID.
        if (m_next_grade > 0)
        {
            m_cur_avatar_obj = Common.CreateObject(PrefabAvatarInfo, CurRoot) as GameObject;
            m_cur_avatar_obj.GetComponent<UIAvatarInfo>().Create(OwnerBuilding.BuildingOwner, OwnerBuilding.BuildingOwner.ProtoID,false);

            if (LocalDataManager.Instance.DataBank.RoleEvolutionDB.ContainsKey(OwnerBuilding.BuildingOwner.ProtoID))
            {
                RoleEvolutionData red = LocalDataManager.Instance.DataBank.RoleEvolutionDB[OwnerBuilding.BuildingOwner.ProtoID];
                m_next_avatar_obj = Common.CreateObject(PrefabAvatarInfo, NextRoot) as GameObject;
                m_next_avatar_obj.GetComponent<UIAvatarInfo>().Create(OwnerBuilding.BuildingOwner, red.NextRoleID,true);
            }
        }
    }

    void UpdateUpgradePrices()
    {
        // The cost comes from the flag makeup registered for the next grade, so a grade 3 resident
        // looks up grade 4; that makeup's ID is then the key into ProductDB.
        if (m_next_grade > 0 && LocalDataManager.Instance.DataBank.FlagMakeupsByGrade.ContainsKey(m_next_grade))
        {
            MakeupData mdata = LocalDataManager.Instance.DataBank.FlagMakeupsByGrade[m_next_grade];
            if (PriceRoot != null && PrefabPriceItem != null && LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(mdata.ID))
            {
                ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[mdata.ID];

                // Old price items are removed only once new prices are found, just before the new
                // ones are laid out.
                for (int i = 0; i < m_price_obj_list.size; i++)
                {
                    GameObject.Destroy(m_price_obj_list[i]);
                }
                m_price_obj_list.Clear();

                int res_count = pdata.ProduceResources.Count;
                int index = 0;
                float price_w = 150f;
                foreach (KeyValuePair<int, int> item in pdata.ProduceResources)
                {
                    GameObject obj = Common.CreateObject(PrefabPriceItem, PriceRoot) as GameObject;
                    // These items start at 0 and run right in steps of 150, giving 0, 150, 300,
                    // rather than being centered.
                    float localx = price_w*index;
                    obj.transform.localPosition = new Vector3(localx, 0, 0);

                    int tribe_keep_count = AccountInfo.MyTribe.GetRemainProductStorage(item.Key);
                    obj.GetComponent<UIPriceItem>().Create(ProductType.Product, item.Key, item.Value, tribe_keep_count, true);
				
                    m_price_obj_list.Add(obj);
                    index++;
                }
            }
		}
	}

    void OnClickOwnerUpgradev()
    {
        if (OwnerBuildingHouse != null && OwnerBuildingHouse.BuildingOwner != null)
        {
            OwnerBuildingHouse.TryUpgradeOwner();
        }
    }

	void OnAvatarInstUpgrade(AvatarInst inst)
	{
        // Only an upgrade of this house's own resident, matched by instance ID, triggers the
        // reaction.
        if (OwnerBuildingHouse != null && OwnerBuildingHouse.BuildingOwner != null && OwnerBuildingHouse.BuildingOwner.InstID == inst.ID)
        {
            OwnerBuilding.ShowUI(false);
            OwnerBuildingHouse.BuildingOwner.PlayAndTalk(true, Localization.Get("TalkWarriorUpgrade"),OwnerBuilding);
        }
    }
}
