/*
 * Tracks a mission to raise the grade of a skill on the tribe's master avatar, and guides the
 * player to that skill's upgrade button. Awake subscribes five handlers to home UI, game state and
 * skill-upgrade events, and OnDestroy removes the same five. Create syncs progress with the
 * skill's current grade. UpdateIndicator starts a pointer chain that the UI handlers advance
 * through m_cur_step: WaitUIMain points at the skill tab, then PointButton points at the upgrade
 * button. An upgrade of a matching skill on the master avatar reports the grade gap to
 * DoMissionAction.
 */
using UnityEngine;
using CroodsLibs ;

public class MissionSkillUpgrade : MissionBase
{
    protected override void Awake()
    {
        base.Awake();
		UIHome.OnUIHomeOpened			+= OnUIHomeOpened ;
		UIHomeFuncSkillList.OnHomeSkillOpened += OnHomeSkillOpened ;
		UIHomeSkillBlock.OnHomeSkillBlockOpened += OnHomeSkillBlockOpened ;
		Common.OnGameStateChanged			+= OnHomeStateChanged ;
		AvatarInfo.OnAvatarInstUpgradeSkill	+= OnAvatarInstUpgradeSkill ;
	}
	
	protected override void OnDestroy()
	{
		base .OnDestroy ();
		UIHome.OnUIHomeOpened			-= OnUIHomeOpened ;
		UIHomeFuncSkillList.OnHomeSkillOpened -= OnHomeSkillOpened ;
		UIHomeSkillBlock.OnHomeSkillBlockOpened -= OnHomeSkillBlockOpened ;
		Common.OnGameStateChanged			-= OnHomeStateChanged ;
		AvatarInfo.OnAvatarInstUpgradeSkill	-= OnAvatarInstUpgradeSkill ;
	}
	
	public override void Create( MissionInst inst )
	{
        base.Create(inst);
        // Syncing is skipped when the mission is already at the Achieve step or when no target
        // skill is set. Otherwise only the first skill ID equal to TargetID is synced.
        if (MyInst.MyStep != MissionStep.Achieve && (MyData.TargetID > 0))
        {
            AvatarInst host = AccountInfo.MyTribe.MasterAvatarInst;
            for (int i = 0; i < host.MySkillIDs.Length; i++)
            {
                int skill_id = host.MySkillIDs[i];
                if (MyData.TargetID == 0 || skill_id == MyData.TargetID)
                {
                    int skill_level = host.GetSkillGrade(skill_id);
                    // Passes the gap between the current grade and FinishCount. For example, grade
                    // 4 with FinishCount 1 passes 3.
                    DoMissionAction(skill_level - MyInst.FinishCount);
                    break;
                }
            }
        }
	}
	
	protected override void UpdateIndicator ()
	{
		// The pointer chain runs only while MyInst.CurStepValue is below 3. Three cases pick where
		// it starts: the hero home UI is already open, the game is on the map, or neither.
		if( MyInst.CurStepValue < 3 )
		{
			base .UpdateIndicator ();
			if( UIManager.Instance.CurUIHeroHome != null && UIManager.Instance.CurUIHeroHome.IsOpened )
			{
				// The step is set to WaitUIMain before the handler is called directly, because its
				// open event has already fired and OnUIHomeOpened acts only in that step.
				m_cur_step = MStep.WaitUIMain ;
				OnUIHomeOpened(UIManager.Instance.CurUIHeroHome);
			}
			else if( HomeManager.Instance != null && Common.Instance.CurGameState == Common.GameState.Map )
			{
				// On the map, the pointer goes to the back-to-home button, which is looked up by
				// name. OnHomeStateChanged calls TryToShowDialogAndIndicator once the state
				// changes to Home.
				m_cur_step = MStep.WaitUITribeInfo ;
				GameObject btn_home = GameObject.Find ( "BtnBackToHome" );
				if( btn_home != null )
				{
					Common.Instance.ShowUIPointerDelay(btn_home.GetComponent<UIButton>(),false,0.3f);
				}
			}
			else
			{
				PoinToTribeButton( "BtnHero" ,true) ;
			}
		}
	}
	
	private void OnHomeStateChanged()
	{
		if( IsCurrentMission && MyInst.CurStepValue < 3 )
		{
			if( HomeManager.Instance != null && Common.Instance.CurGameState == Common.GameState.Home )
			{
				TryToShowDialogAndIndicator();
			}
		}
	}
	
	private void OnUIHomeOpened( UIHome ownerui )
	{
		if( m_cur_step == MStep.WaitUIMain )
		{
			// The pointer targets the function icon with ID 1. Nothing is pointed at when that
			// function is already the current one.
			int idx_func = 1 ;
			if( ownerui.CurFuncID != idx_func )
			{
				for( int i = 0 ; i < ownerui.FuncIconList.size ; ++i )
				{
					UITabFuncIcon icon = ownerui.FuncIconList[i];
					if( icon.MyFunc.ID == idx_func )
					{
						Common.Instance.ShowUIPointerDelay(icon.UIBtnMsgClick,true,0.3f,new Vector3(-50f,-50f,0f),0) ;
						break ;
					}
				}
			}
		}
	}
	
	private void OnHomeSkillOpened( UIHomeFuncSkillList uiowner )
	{
		if( m_cur_step == MStep.WaitUIMain )
		{
			for( int i = 0 ; i< uiowner.SkillObjList.Count ; ++i )
			{
				UIHomeSkillBlock sb = uiowner.SkillObjList[i];
				
				// Only studied skills count. The first studied block that matches TargetID (or any
				// studied block when TargetID is 0) ends the loop.
				if( sb.HasStudied )
				{
					if( MyData.TargetID == 0 || sb.SkillID == MyData.TargetID )
					{
						// An already selected block skips the click step and points straight at
						// the upgrade button through the detail block. Otherwise the block itself
						// is pointed at, and PointButton waits for OnHomeSkillBlockOpened.
						if( sb.IsCurrentSelected )
						{
							m_cur_step = MStep.PointButton ;
							OnHomeSkillBlockOpened(uiowner.UISkillDetail) ;
							break ;
						}
						else
						{
							Common.Instance.ShowUIPointerDelay(sb.UIBtnClick,true,0.3f)  ;
							m_cur_step = MStep.PointButton ;
							break ;
						}
					}
				}
			}
		}
	}

    private void OnHomeSkillBlockOpened(UIHomeSkillBlock uiblock)
    {
		if( MyInst.CurStepValue < 3 && m_cur_step == MStep.PointButton  && uiblock.HasStudied )
		{
			if( uiblock.UIBtnUpgrade != null )
			{
				Common.Instance.ShowUIPointerDelay(uiblock.UIBtnUpgrade,true,0.3f) ;
			}
		}
    }
	
	private void OnAvatarInstUpgradeSkill( AvatarInst avatar_inst , int skill_id )
	{
		// Only upgrades on the tribe's master avatar count.
		if( avatar_inst.ID == MyInst.MyTribeInst.MasterInstID )
		{
			if( MyData.TargetID == 0 || MyData.TargetID == skill_id )
			{
                int skill_level = avatar_inst.GetSkillGrade(skill_id);
                DoMissionAction(skill_level - MyInst.FinishCount );
			}
		}
	}
}
