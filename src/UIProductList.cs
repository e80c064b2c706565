/*
 * Fills a grid with one draggable item per product of the chosen type, limited to the products the
 * tribe's home grade already reaches plus those of the next grade above it. Create stores the
 * owner building, parent UI and type, and Start builds the list once, so Create has to run before
 * Start for MyType to take effect. Visibility changes are passed on to the parent UI.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;
using System.Collections.Generic;

public class UIProductList : UIBuilding
{
    public ProductType MyType;
    public GameObject ItemRoot;
    public GameObject PrefabItem;

    private BetterList<GameObject> m_cur_obj_list;

    [HideInInspector]
    private UIBuilding OwnerUI;

    protected override void Awake()
    {
        base.Awake();
        m_cur_obj_list = new BetterList<GameObject>();
    }

    public void Create(Building owner, UIBuilding owner_ui, ProductType ptype)
    {
        Create(owner);

        OwnerUI = owner_ui;
        MyType = ptype;
        MyFuncType = UIFuncType.ProductList;

    }

    protected override void Start()
    {
        base.Start();
        UpdateList();
    }

    void UpdateList()
    {
        List<ProductData> UIList = new List<ProductData>();
        // Starts above any expected grade so the lowest grade found above the home grade replaces
        // it; if no product exceeds the home grade it stays 1000, and every product up to grade
        // 1000 passes the filter below.
        int min_grade = 1000;
        foreach (var values in LocalDataManager.Instance.DataBank.ProductDB)
        {
            ProductData data = values.Value;
            if (data.MyType != MyType)
                continue;

            if (data.BuildingGrade > AccountInfo.MyTribe.GetHomeGrade() && data.BuildingGrade<min_grade)
            {
                min_grade = data.BuildingGrade;
            }

            UIList.Add(data);
        }

        for (int i = 0; i < UIList.Count; i++)
        {
            // Example: home grade 2 and products of grades 1, 2, 3 and 4 give min_grade 3, so
            // grades 1 to 3 get items and grade 4 is left out.
            if (UIList[i].BuildingGrade <= min_grade)
            {
                GameObject obj = Common.CreateObject(PrefabItem, ItemRoot);
                obj.name = "DragItem_" + UIList[i].ProductID.ToString();
                m_cur_obj_list.Add(obj);
            }
        }

        ItemRoot.GetComponent<UIGrid>().Reposition();
    }

    public override void SetUIVisible(bool visible)
    {
        base.SetUIVisible(visible);

        if(OwnerUI != null)
        {
            OwnerUI.SetUIVisible(visible);
        }
    }
};
