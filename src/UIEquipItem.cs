/*
 * Equipment list entry that shows a title and a cover overlay. Its Create overloads resolve
 * EquipData from EquipDB by prototype ID, either given directly or read from an equipment
 * instance. The instance-only overload chains through the others and then overwrites the title
 * with a localized slot name.
 */
using UnityEngine;
using static CroodsLibs.LocalData;

public class UIEquipItem : MonoBehaviour {
	
	public UILabel UILabelTitle;
	public GameObject UICover;
	public int thisEquipsID = 0;
	public int thisEquipInstID = 0;
	
	private EquipData thisEquipData;
	[HideInInspector]
	public GameObject EquipsList;
	[HideInInspector]
	public bool IsChild = false;
	private GameObject hisFather;
	
	public bool IsFromEquipID = false;
	
	public void Create(int equip_id, GameObject father) {
		hisFather = father;
		// Chains into Create(int), which sets the title to the equipment name and hides the cover.
		Create(equip_id);
	}
	
	public void Create(GameObject father, int equipInst_id) {
		thisEquipInstID = equipInst_id;
		var equipInst = CroodsLibs.EquipInfo.Instance.GetEquipInst(equipInst_id);
    // Sets the name and hides the cover first; the switch below may then replace the name.
    Create(equipInst.ProtoID, father);
    var equipData = CroodsLibs.LocalDataManager.Instance.DataBank.EquipDB[equipInst.ProtoID];
    var type = equipData.MyType;
    // Body, Weapon and Hair get a localized slot label; any other type keeps the equipment name.
    switch (type) {
      case CroodsLibs.LocalData.EquipType.Body: {
        UILabelTitle.text = Localization.Get("Apparel");
      } break;

      case CroodsLibs.LocalData.EquipType.Weapon: {
        UILabelTitle.text = Localization.Get("Weapon");
      } break;

      case CroodsLibs.LocalData.EquipType.Hair: {
        UILabelTitle.text = Localization.Get("Hair");
      } break;
    }
	}
	
	public void Create(int equip_id) {
		EquipData edata = CroodsLibs.LocalDataManager.Instance.DataBank.EquipDB[equip_id];
		thisEquipsID = equip_id;
		// Only this overload stores thisEquipData.
		thisEquipData = edata;
		Create(edata);
	}

	public void Create(EquipData edata) {
		UILabelTitle.text = edata.Name;
		SetCover(false);
	
	}
	
	public void Create(CroodsLibs.EquipInst eInst, GameObject father, bool show) {
    hisFather = father;
		thisEquipInstID = eInst.ID;
		EquipData edata = CroodsLibs.LocalDataManager.Instance.DataBank.EquipDB[eInst.ProtoID];
		UILabelTitle.text = edata.Name;
		thisEquipsID = eInst.ProtoID;
		SetCover(show);
	}
	
	public void Create(int equipID, GameObject father, bool show) {
    hisFather = father;
		// Only this overload sets IsFromEquipID; the instance-based overload leaves it unchanged.
		IsFromEquipID = true;
		EquipData edata = CroodsLibs.LocalDataManager.Instance.DataBank.EquipDB[equipID];
		UILabelTitle.text = edata.Name;
		thisEquipsID = equipID;
		SetCover(show);
	}
	
	public void SetCover(bool show){
		if (show) {
			this.UICover.SetActive(true);
		}else {
			this.UICover.SetActive(false);			
		}
	}
}
