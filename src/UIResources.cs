/*
 * Rebuilds a grid of resource items from an id-to-amount map, destroying the previous items first;
 * Create must run before UpdateResources because it makes the item list.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIResources : UIBuilding
{
    public GameObject ObjRoot;
    public GameObject PrefabUIItem;

    private BetterList<GameObject> m_obj_list;

    public override void Create(Building owner)
    {
        base.Create(owner);

        m_obj_list = new BetterList<GameObject>();
    }

    public void UpdateResources(Dictionary<int, int> resources)
    {
        // Destroy is deferred to the end of the frame, so old items are detached from the grid
        // before new ones are added.
        for (int i = 0; i < m_obj_list.size; ++i)
        {
            m_obj_list[i].transform.parent = null;
            Destroy(m_obj_list[i]);
        }
        m_obj_list.Clear();



        int index = 0;
        foreach (var items in resources)
        {
            int item_id = items.Key;
            GameObject obj = Common.CreateObject(PrefabUIItem, ObjRoot);
            // Each item gets its running position and amount along with the owner building and
            // this panel.
            obj.GetComponent<UIProductCycleItem>().Create(OwnerBuilding, this, item_id, index, items.Value);

            m_obj_list.Add(obj);
            index += 1;
        }

        // Splits the items over two lines: 5 items give CeilToInt(2.5) = 3 per line.
        ObjRoot.GetComponent<UIGrid>().maxPerLine = Mathf.CeilToInt(index / 2.0f);

        ObjRoot.GetComponent<UIGrid>().Reposition();

    }
};
