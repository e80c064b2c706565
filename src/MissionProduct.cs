/*
 * Tracks production of one product for the mission. Create fills the order list with the target
 * product and its total count, looks up the product data and counts stock already held. Each
 * finished production of the target adds its quantity. UpdateIndicator remembers and points at the
 * first matching production building, and when that building's pop menu opens the pointer moves to
 * its operation button.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class MissionProduct : MissionBase
{
    LocalData.ProductData m_product_data;

    Building m_cur_point_building;

    protected override void Awake()
    {
        base.Awake();

        Building.OnFinishProduct += OnFinishProduct;

        UIBuildingPopMenu.OnBuildingPopOpened += OnBuildingPopOpened;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Building.OnFinishProduct -= OnFinishProduct;
        UIBuildingPopMenu.OnBuildingPopOpened -= OnBuildingPopOpened;
    }

    public override void Create(MissionInst inst)
    {
        base.Create(inst);

        // The list is cleared first so it holds a single entry, TargetID with TotalCount, even if
        // Create runs again.
        OrderProductList.Clear();
        StorageInst temp_inst = new StorageInst();
        temp_inst.ProductID = MyData.TargetID;
        temp_inst.Count = MyData.TotalCount;
        OrderProductList.Add(temp_inst);

        // m_product_data is needed later by the indicator and pop-menu checks to match buildings
        // by product type.
        m_product_data = LocalDataManager.Instance.DataBank.ProductDB[MyData.TargetID];

        // Stock already held counts at creation: for example, 4 units in storage call
        // DoMissionAction(4). Zero or less counts nothing.
        int remain_count = AccountInfo.MyTribe.GetRemainProductStorage(MyData.TargetID);
        if (remain_count > 0)
        {
            DoMissionAction(remain_count);
        }
    }

    void OnFinishProduct(Building building, int product_id, int count)
    {
        if (product_id == MyData.TargetID)
        {
            DoMissionAction(count);
        }
    }

    protected override void UpdateIndicator()
    {
        base.UpdateIndicator();

        if (MyData.TargetID > 0)
        {
            for (int i = 0; i < WorldManager.Instance.BuildingList.size; i++)
            {
                Building building = WorldManager.Instance.BuildingList[i];
                if (building.MyType == BuildingType.Production || building.MyType == BuildingType.Factory)
                {
                    #region PointBuilding
                    // A building matches if it makes the target product or the same product type,
                    // so the first Production or Factory building in the list that does so wins.
                    if (building.ProductID == MyData.TargetID || building.MyProductType == m_product_data.MyType)
                    {
                        m_cur_point_building = building;
                        Common.Instance.ShowIndicator(building);
                        break;
                    }
                    #endregion
                }
            }
        }
    }

    void OnBuildingPopOpened(UIBuildingPopMenu ui)
    {
        // Only the building this mission pointed at triggers the button pointer;
        // m_cur_point_building stays null until UpdateIndicator finds a match.
        if (m_cur_point_building == ui.OwnerBuilding)
        {
            if (ui.OwnerBuilding.ProductID == MyData.TargetID || ui.OwnerBuilding.MyProductType == m_product_data.MyType)
            {
                GameObject btn_obj = GameObject.Find("BtnOperation");
                if (btn_obj != null)
                {
                    Common.Instance.ShowUIPointerDelay(btn_obj.GetComponent<UIButton>(), true, 0.3f);
                }
            }
        }
    }
}
