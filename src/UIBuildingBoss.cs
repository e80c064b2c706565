/*
 * Builds the list of the tribe's boss-type avatars and, when one is clicked, shows its details and
 * raises a static selection event. Start rebuilds the list from
 * AccountInfo.MyTribe.AvatarInstList, and MyAvatarInstList and m_cur_obj_list are filled together
 * as each item object is spawned. A click finds the clicked item's UIWarriorIcon. ShowFactoryInfo
 * then fills the info panel for that avatar if it is in MyAvatarInstList, and only then notifies
 * OnSelectAvatar subscribers.
 */
using UnityEngine;
using CroodsLibs;

public class UIBuildingBoss : UIBuilding {
    public delegate void DgtOnSelectAvatar(UIBuilding owner_uid, AvatarInst inst);
    /// <summary>
    /// Static, so one set of handlers is shared by every instance of this panel; handlers receive
    /// the panel itself (typed as UIBuilding) and the chosen avatar.
    /// </summary>
    public static DgtOnSelectAvatar OnSelectAvatar = null;
    /* 预设值 */
    public GameObject WarriorListRoot;
    public GameObject PrefabWarriorItem;
    public GameObject ProductInfoRoot;
    /* 其它变量 */
    [HideInInspector]
    public BuildingBoss OwnerBuildingBoss = null;
    /// <summary>
    /// Holds only the boss avatars currently listed; ShowFactoryInfo ignores any avatar not found
    /// here.
    /// </summary>
    [HideInInspector]
    public BetterList<AvatarInst> MyAvatarInstList = null;
    /* 私有变量 */
    BetterList<GameObject> m_cur_obj_list = new BetterList<GameObject>();

    /* -------------- API -------------- */

    // Use this for initialization
    protected override void Awake() {
        base.Awake();
        // Created in Awake so the list exists before Start calls UpdateAvatarList to fill it.
        MyAvatarInstList = new BetterList<AvatarInst>();
    }

    protected override void Start() {
        base.Start();
        UpdateAvatarList();
    }

    /* -------------- 内部函数 -------------- */
    // 刷流奴列表
    void UpdateAvatarList() {
        // 移除旧物件
        foreach (GameObject obj in m_cur_obj_list) {
            // Old items are destroyed and both lists cleared first, so calling this again replaces
            // the list instead of appending to it.
            Destroy(obj);
        }
        m_cur_obj_list.Clear();
        MyAvatarInstList.Clear();
        // 生成新物件
        for (int i = 0; i < AccountInfo.MyTribe.AvatarInstList.Count; i++) {
            AvatarInst ava_inst = AccountInfo.MyTribe.AvatarInstList[i];
            // Null entries and non-Boss types are skipped; for example, a tribe list of 5 avatars
            // holding 2 bosses yields 2 items.
            if (ava_inst != null && ava_inst.MyType == LocalData.AvatarType.Boss) {
                MyAvatarInstList.Add(ava_inst);
                GameObject new_obj = Common.CreateObject(PrefabWarriorItem, WarriorListRoot);
                new_obj.GetComponent<UIWarriorIcon>().Create(OwnerBuilding, this, ava_inst);
                UIWarriorIcon item_ui = new_obj.GetComponent<UIWarriorIcon>();
                if (item_ui.UIBtnMsgClick != null) {
                    // The delegate is bound by method name, so renaming OnClickAvatarInfo would
                    // leave the click without a target.
                    EventDelegate click_delegate = new EventDelegate(this,"OnClickAvatarInfo");
                    item_ui.UIBtnMsgClick.onClick.Add(click_delegate);
                }
                if (item_ui.UIBtnInfo != null) {
                    // The info button is hidden, leaving UIBtnMsgClick as the item's click path.
                    item_ui.UIBtnInfo.gameObject.SetActive(false);
                }
                new_obj.name = "BossItem_" + ava_inst.ID.ToString();
                m_cur_obj_list.Add(new_obj);
            }
        }
        // 刷新List
        WarriorListRoot.GetComponent<UIGrid>().Reposition();
    }

    public void OnClickAvatarInfo() {
        // The sender comes from UIButton.current, so this is only meaningful inside a button click
        // callback; the icon is searched on the button's parent first, then on the button itself.
        GameObject item_root = UIButton.current.gameObject;
        UIWarriorIcon item_ui = item_root.transform.parent.gameObject.GetComponent<UIWarriorIcon>();
        if (item_ui == null) {
            item_ui = item_root.GetComponent<UIWarriorIcon>();
        }
        if (item_ui != null) {
            ShowFactoryInfo(item_ui.MyAvatarInst);
        }
    }

    // 显示详细信息
    void ShowFactoryInfo(AvatarInst curAvaInst) {
        if (ProductInfoRoot != null) {
            // 是否含有该兵种
            if (MyAvatarInstList.Contains(curAvaInst)) {
                ProductInfoRoot.SetActive(true);
                UIWarriorInfoBase warrior_info = ProductInfoRoot.GetComponent<UIWarriorInfoBase>();
                warrior_info.Create(OwnerBuilding, curAvaInst, true);
                // 选择流奴
                if (OnSelectAvatar != null) {
                    OnSelectAvatar(this, curAvaInst);
                }
            }
        }
    }
}
