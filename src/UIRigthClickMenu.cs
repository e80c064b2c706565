/*
 * Builds a row of building action buttons when opened for a building: move left, destroy and move
 * right, with each move button shown only where the building's position allows it. Each button
 * sends its click by name to this object.
 */
using UnityEngine;

public class UIRigthClickMenu : UIBuilding
{
    public GameObject ItemRoot;
    public GameObject PrefabRightClickButton;

    private BetterList<GameObject> m_cur_obj_list;

    protected override void Start()
    {
        base.Start();

        if(OwnerBuilding==null)
        {
            return;
        }

        m_cur_obj_list = new BetterList<GameObject>();

        CreateMenu();
    }

    void CreateMenu()
    {
        int index = 0;

        if(OwnerBuilding.MyInst != null)
        {
            index = OwnerBuilding.MyInst.Position;
        }

        if(index>1)
        {
            CreateButton("OnClickMoveLeft", "MoveLeftBuilding");
        }

        CreateButton("OnClickDestroy", "DelBuild");

        // Moving right needs the position to be below the building count minus 3.
        if (index< WorldManager.Instance.BuildingList.size-3 )
        {
            CreateButton("OnClickMoveRight", "MoveRightBuilding");
        }

        float interval = 150.0f;
        // base_x is -150, so three buttons sit at -150, 0 and 150; with no left button it moves to
        // 0, keeping destroy at 0 and the right button at 150.
        float base_x = -interval * 3 / 2 + interval / 2;


        if(index<=1)
        {
            base_x += interval;
        }


        for (int i = 0; i < m_cur_obj_list.size; ++i)
        {
            float offset = base_x + interval * i;

            m_cur_obj_list[i].transform.localPosition = new Vector3(offset, 0, 0);
        }
    }

    void CreateButton(string func_name,string text)
    {
        if (PrefabRightClickButton != null)
        {
            GameObject obj = Common.CreateObject(PrefabRightClickButton, ItemRoot);
            UIButtonBase in_obj = obj.GetComponent<UIButtonBase>();
            in_obj.UIBtnMsgClick.target = gameObject;
            in_obj.UIBtnMsgClick.functionName = func_name;
            in_obj.UILabelName.text = Localization.Get(text);

            m_cur_obj_list.Add(obj);
        }
    }
    
};
