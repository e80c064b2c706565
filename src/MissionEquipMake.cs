/*
 * Counts equipment-making (evolution events) toward a mission and guides the player from the hero
 * button to the equipment tab, then to an item icon and its make button. UpdateIndicator either
 * resumes from an already open hero home or points at "BtnHero". Each UI-open handler then places
 * the next pointer.
 */
using UnityEngine;

using EquipInfo = CroodsLibs.EquipInfo;

public class MissionEquipMake : MissionBase
{
	public MissionEquipMake() : base(){ }
	protected override void Awake ()
	{
		base.Awake ();

		EquipInfo.OnEquipInstEvolution += OnEquipInstEvolution;

		UIHome.OnUIHomeOpened += OnUIHomeOpened;
		UIHomeEquipList.OnEquipListOpen += OnEquipListOpen;
		UIHomeEquipStrengthen.OnUIEquipStrengthenChangeEquip += OnUIEquipStrengthenChangeEquip;
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();

		EquipInfo.OnEquipInstEvolution -= OnEquipInstEvolution;

		UIHome.OnUIHomeOpened -= OnUIHomeOpened;
		UIHomeEquipList.OnEquipListOpen -= OnEquipListOpen;
		UIHomeEquipStrengthen.OnUIEquipStrengthenChangeEquip -= OnUIEquipStrengthenChangeEquip;
	}

	protected override void UpdateIndicator ()
	{
		base.UpdateIndicator ();

		// If the hero home is already open, the step is set to WaitUIMain and the open handler is
		// run directly.
		if (UIManager.Instance.CurUIHeroHome != null && UIManager.Instance.CurUIHeroHome.IsOpened) {
			m_cur_step = MStep.WaitUIMain;
			OnUIHomeOpened(UIManager.Instance.CurUIHeroHome);
		} else {
			PoinToTribeButton("BtnHero");
		}
	}

	void OnUIHomeOpened(UIHome ownerui)
	{
		if (m_cur_step == MStep.WaitUIMain) {
			m_cur_step = MStep.PointWarrior;
			
			// Tab id 2 is the equipment tab pointed at here. If it is already the current tab, no
			// pointer is placed by this handler.
			int tab_id = 2;
			if (ownerui.CurFuncID != tab_id) {
				for (int i=0;i<ownerui.FuncIconList.size;++i) {
					UITabFuncIcon ui = ownerui.FuncIconList [i];
					if (ui.MyFunc.ID == tab_id) {
						Common.Instance.ShowUIPointerDelay(ui.UIBtnMsgClick, true, 0.3f, new Vector3 (-50, -50, 0));
						break;
					}
				}
			}
		}
	}

	void OnEquipListOpen(UIHomeEquipList ownerui)
	{
		// A TargetID of 0 accepts any equipment. When a strengthen panel is already shown, its
		// make button is pointed at directly. Otherwise the first icon with a matching prototype
		// (or the first icon at all, for 0) is pointed at.
		if(MyData.TargetID==0 && ownerui.CurEquipStrengthen!=null && ownerui.CurEquipStrengthen.UIBtnMake!=null)
		{
			Common.Instance.ShowUIPointerDelay(ownerui.CurEquipStrengthen.UIBtnMake, true, 0.3f);
		}
		else
		{
			for(int i=0;i< ownerui.CurItemList.size;++i)
			{
				UIHomeEquipIcon ui = ownerui.CurItemList[i];
				if( MyData.TargetID==0 || MyData.TargetID== ui.MyInst.ProtoID )
				{
					Common.Instance.ShowUIPointerDelay(ui.UIBtnIcon, true);
					break;
				}
			}
		}
	}

	void OnUIEquipStrengthenChangeEquip (UIHomeEquipStrengthen owner_ui, CroodsLibs.LocalData.EquipType etype)
	{
		if (owner_ui.UIBtnMake!=null ) {
			Common.Instance.ShowUIPointerDelay(owner_ui.UIBtnMake, true, 0.3f);
		}
	}

	void OnEquipInstEvolution(CroodsLibs.EquipInst inst)
	{
		// Only equipment of the mission's own tribe counts, and each matching evolution adds 1.
		if (inst.TribeInstID == MyInst.TribeInstID) {
			if(MyData.TargetID==0 || MyData.TargetID==inst.ProtoID)
				DoMissionAction ( 1 );
		}
	}
}
