/*
 * Shows a popup for one piece of equipment: its icon, name, description and the stats it grants,
 * scaled by the instance's grade. From the popup the player can open the full equipment screen or
 * close it. Create must run first. It fills the labels and stores the building, equipment type and
 * avatar that OnBtnOpen later passes to UIHomeEquip. OnHomeUIClosed closes this popup when it
 * receives a UI whose Owner is the same building.
 */
using UnityEngine;
using System.Collections.Generic;

using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIHomeEquipInfo : UIGameBehavier {
    public UISprite SpriteIcon;
    public UILabel LableTitle;
    public UILabel LableValue;
    public UILabel LableInfo;

    /// <summary>
    /// Building this popup belongs to. OnHomeUIClosed compares it against the closing UI's Owner.
    /// </summary>
    Building owner_home;                                    // 所有者

    public GameObject PrefabUIOperation;                    // 功能以及介绍界面预制

    AvatarInst m_local_avatar_inst;
    EquipInst EquipInst;
    private EquipType type = EquipType.Body;

	protected override void Awake() {
        base.Awake();
	}


    protected override void OnDestroy() {
        base.OnDestroy();
    }


    public void Create(EquipData equip_data, Building obj_owner, EquipType parent_type, AvatarInst cur_avatar, EquipInst equipInst)
    {
        LableInfo.text = equip_data.Info;
        SpriteIcon.spriteName = equip_data.Icon;
        LableTitle.text = equip_data.Name;
        // Must be assigned before SetLableText, which reads its Grade.
        EquipInst = equipInst;
        SetLableText(equip_data);

        owner_home = obj_owner;
        type = parent_type;
        m_local_avatar_inst=cur_avatar;
    }

    //根据属性关联的属性显示
    void SetLableText (EquipData edata){
        
        Dictionary<string, int> enm = new Dictionary<string, int>();
        if(LableValue != null){
            // A grade of 0 is treated as 1, so an ungraded item shows its base values instead of
            // all zeros.
            int grade = EquipInst.Grade;
            if (grade == 0) {
                grade = 1;
            }
            // Each stat is multiplied by the grade and rounded up, so any fractional product goes
            // to the next integer; for example, HP 10 at grade 3 shows 30.
            enm.Add("HP", Mathf.CeilToInt(edata.HP * grade));               
            enm.Add("MP", Mathf.CeilToInt(edata.MP * grade));              
            enm.Add("HPRecover", Mathf.CeilToInt(edata.HPRecover * grade)); 
            enm.Add("MPRecover", Mathf.CeilToInt(edata.MPRecover * grade));
            enm.Add("DefType0", Mathf.CeilToInt(edata.Defs[0] * grade));    
            enm.Add("DefType1", Mathf.CeilToInt(edata.Defs[1] * grade));    
            enm.Add("AtkSpeed", Mathf.CeilToInt(edata.AttSpeed * grade)); 
            enm.Add("MoveSpeed", Mathf.CeilToInt(edata.MoveSpeed * grade));
            // Attack is listed under AtkType1 only when AttType is 1; every other AttType is shown
            // as AtkType0.
            string name = "AtkType0";
            if (edata.AttType == 1){
                name = "AtkType1";
            }
            enm.Add(name, Mathf.CeilToInt(edata.Att * grade)); 
            // The label is cleared only if at least one stat is positive; if none are, the label
            // keeps whatever text it already had.
            foreach (KeyValuePair<string, int> item in enm){
                if (item.Value > 0) {
                    LableValue.text = string.Empty;
                    break;
                }
            }
            foreach (KeyValuePair<string, int> item in enm)
            {
                if (item.Value > 0)
                {
                    // Zero and negative stats are skipped, and each positive one is appended as
                    // its localized name, " + ", the value and a newline.
                    LableValue.text += (Localization.Get(item.Key) + " + " + item.Value + "\n");
                }
            }
        }
        
    }


    void OnBtnClose(){
        CloseUI();
    }

    void OnBtnOpen(GameObject obj){
        if (PrefabUIOperation != null)        // 开启对应功能界面
        {
            // 显示Avatar的所有装备列表
            UIManager.Instance.ClearUIs();
            GameObject ui_go = Common.CreateObject(PrefabUIOperation, Common.Instance.UILayer);
            ui_go.GetComponent<UIHomeEquip>().Create(owner_home, type,m_local_avatar_inst);
        }
        // The popup closes whether or not an operation screen was opened.
        CloseUI();
    }

    void OnHomeUIClosed(UIGameBehavier ui_obj)
    {
        if (owner_home != null && ui_obj.Owner == owner_home)
        {
            CloseUI();
        }
    }
}
