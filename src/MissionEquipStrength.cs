/*
 * Counts equipment upgrades toward a mission and guides the player through the hero home's
 * equipment tab to the strengthen button. UpdateIndicator picks the starting point: an open hero
 * home, the world map's back-to-home button, or the "BtnHero" tribe button. The open-home,
 * list-open and equipment-change handlers chain on m_cur_step. A game-state change back to home
 * re-runs the guidance while the step value is below 3.
 */
using UnityEngine;

using EquipInfo = CroodsLibs.EquipInfo;

public class MissionEquipStrength : MissionBase
{
	public MissionEquipStrength() : base(){ }
	protected override void Awake ()
	{
		base.Awake ();
	
		EquipInfo.OnEquipInstUpgrade += OnEquipInstUpgrade;
		
		UIHome.OnUIHomeOpened += OnUIHomeOpened;
		UIHomeEquipList.OnEquipListOpen += OnEquipListOpen;
		UIHomeEquipStrengthen.OnUIEquipStrengthenChangeEquip += OnUIEquipStrengthenChangeEquip;

		Common.OnGameStateChanged += OnHomeStateChanged;
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		
		EquipInfo.OnEquipInstUpgrade -= OnEquipInstUpgrade;
		
		UIHome.OnUIHomeOpened -= OnUIHomeOpened;
		UIHomeEquipList.OnEquipListOpen -= OnEquipListOpen;
		UIHomeEquipStrengthen.OnUIEquipStrengthenChangeEquip -= OnUIEquipStrengthenChangeEquip;

		Common.OnGameStateChanged -= OnHomeStateChanged;
	}
	
	protected override void UpdateIndicator ()
	{
		// Leaves before base.UpdateIndicator when the current tribe is not the player's, so
		// nothing is shown at all.
		if(!Common.Instance.CheckCurrentMyTribe() ) return;
	
		base.UpdateIndicator ();
		
		if (UIManager.Instance.CurUIHeroHome != null && UIManager.Instance.CurUIHeroHome.IsOpened) {
			m_cur_step = MStep.WaitUIMain;
			OnUIHomeOpened(UIManager.Instance.CurUIHeroHome);
		}else if( HomeManager.Instance!=null && Common.Instance.CurGameState == Common.GameState.Map ) //在世界地图
		{
			// On the world map, the player is pointed back home first, and the step waits for the
			// home screen.
			m_cur_step = MStep.WaitUITribeInfo;
			GameObject go = GameObject.Find( "BtnBackToHome" ) as GameObject;
			if( go!=null )
			Common.Instance.ShowUIPointerDelay( go.GetComponent<UIButton>(), false );
		}else {
			PoinToTribeButton("BtnHero");
		}
	}
	
	void OnHomeStateChanged()
	{
		if(!Common.Instance.CheckCurrentMyTribe() ) return;
	
		if (IsCurrentMission && MyInst.CurStepValue < 3 && HomeManager.Instance!=null && (int)Common.Instance.CurGameState == (int)Common.GameState.Home) {
			TryToShowDialogAndIndicator ();
		}
	}
	
	void OnUIHomeOpened(UIHome ownerui)
	{
		if (m_cur_step == MStep.WaitUIMain) {
			// Moving to PointWarrior is what lets OnEquipListOpen act later.
			m_cur_step = MStep.PointWarrior;
			
			int tab_id = 2;
			if (ownerui.CurFuncID != tab_id) {
				for (int i=0;i<ownerui.FuncIconList.size;++i) {
					UITabFuncIcon ui = ownerui.FuncIconList [i];
					if (ui.MyFunc.ID == tab_id) {
						Common.Instance.ShowUIPointerDelay(ui.UIBtnMsgClick, true, 0.3f, new Vector3 (-50, -50, 0));
						break;
					}
				}
			}else{
				// When tab 2 is already shown, the list handler is run directly. The `as` cast
				// passes null if the current content is not an equipment list.
				this.OnEquipListOpen(ownerui.CurContent as UIHomeEquipList);
			}
		}
	}
	
	void OnEquipListOpen(UIHomeEquipList ownerui)
	{
		if (m_cur_step == MStep.PointWarrior) {
			// There are three cases. With TargetID 0 and a strengthen panel shown, point at its
			// button. If the panel already shows the target prototype, reuse the change handler.
			// Otherwise point at the first icon of the target prototype.
			if (MyData.TargetID == 0 && ownerui.CurEquipStrengthen != null && ownerui.CurEquipStrengthen.UIBtnStrengthen != null) {
				Common.Instance.ShowUIPointerDelay(ownerui.CurEquipStrengthen.UIBtnStrengthen, true, 0.3f);
			} else if (ownerui.CurEquipStrengthen != null && ownerui.CurEquipStrengthen.CurEquipInst != null && ownerui.CurEquipStrengthen.CurEquipInst.ProtoID == MyData.TargetID) {
				this.OnUIEquipStrengthenChangeEquip (ownerui.CurEquipStrengthen, ownerui.CurEquipStrengthen.CurEquipInst.MyType);
			} else {
				for (int i=0; i< ownerui.CurItemList.size; ++i) {
					UIHomeEquipIcon ui = ownerui.CurItemList [i];
					if (MyData.TargetID == ui.MyInst.ProtoID) {
						Common.Instance.ShowUIPointerDelay (ui.UIBtnIcon, true);
						break;
					}
				}
			}
		}
	}
	
	void OnUIEquipStrengthenChangeEquip(UIHomeEquipStrengthen owner_ui, CroodsLibs.LocalData.EquipType etype)
	{
		// Acts at PointButton, or during the earlier two steps while this is the current mission.
		// The FinishCount check stops pointing once the count reaches TotalCount.
		if (m_cur_step == MStep.PointButton || (IsCurrentMission && (m_cur_step == MStep.WaitUIMain || m_cur_step == MStep.PointWarrior))) {
			if( owner_ui.UIBtnStrengthen!=null && owner_ui.CurEquipInst!=null && MyInst.FinishCount < MyData.TotalCount ) {
				if(MyData.TargetID==0 || MyData.TargetID==owner_ui.CurEquipInst.ProtoID)
					Common.Instance.ShowUIPointerDelay(owner_ui.UIBtnStrengthen, true, 0f);
			}
		}
	}
	
	void OnEquipInstUpgrade(CroodsLibs.EquipInst inst)
	{
		// No tribe check is made here. Every upgrade of the target prototype, or of any equipment
		// when TargetID is 0, adds 1.
		if(MyData.TargetID==0 || MyData.TargetID==inst.ProtoID)
			DoMissionAction ( 1 );
	}
}
