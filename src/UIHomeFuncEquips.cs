/*
 * Lays out one icon per equip of the tribe's master avatar in a horizontal row when the tab
 * starts. Awake creates the tracking list before Start fills it, and icons come from
 * PrefabEquipIcon under ItemRoot. CloseUI only deactivates the object.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIHomeFuncEquips : UITabContentBase {

    public GameObject ItemRoot;
    public GameObject PrefabEquipIcon;
    

    private List<GameObject> m_equip_obj_list = null;

    protected override void Awake() {
        base.Awake();

        m_equip_obj_list = new List<GameObject>();
    }

    protected override void Start() {
        base.Start();

        // With no master avatar, no icons are created.
        if (AccountInfo.MyTribe.MasterAvatarInst != null) {
            float span = 150;
            // config location, size, etc
            for (int i = 0; i < AccountInfo.MyTribe.MasterAvatarInst.EquipInstList.Count; i++) {
                CroodsLibs.EquipInst eInst = AccountInfo.MyTribe.MasterAvatarInst.EquipInstList[i];
                GameObject newEquipObj = Common.CreateObject(PrefabEquipIcon, ItemRoot);
                // Offsets add to the prefab's own position: 0, 150 and 300 units along x for
                // indices 0, 1 and 2.
                newEquipObj.transform.localPosition += new Vector3(span * i, 0, 0);
                m_equip_obj_list.Add(newEquipObj);
            }
        }

    }

    private void OnClickIcon(GameObject obj) {

    }

    public override void CloseUI() {
        gameObject.SetActive(false);
    }
}
