/*
 * Tracks a mission that progresses as a target avatar gains grades, and guides the player toward
 * the upgrade with UI pointers. The target is the master avatar of the child tribe whose master ID
 * matches the mission data's TargetID. Awake hooks handlers onto class-level events from avatar
 * info, the building pop menu, the warrior upgrade UIs, game state changes and building
 * production, and OnDestroy removes the same handlers. UpdateIndicator picks a starting step from
 * the current screen, and the UI handlers advance m_cur_step as each expected window opens.
 * Progress is recorded by passing DoMissionAction the gap between the avatar's grade and the
 * mission's finish count.
 */
using UnityEngine;
using System.Collections;
using CroodsLibs;

public class MissionWarriorUpgrade : MissionBase {

	/// <summary>
	/// Filled lazily by TechnologyBuilding and never cleared, so once found it keeps pointing at
	/// the same building even after that building's product changes.
	/// </summary>
	Building m_technology_building;

    public MissionWarriorUpgrade()
    {
    }

	protected override void Awake()
    {
        base.Awake();

        // Each subscription here has a matching removal in OnDestroy. A new one needs its removal
        // too, or the class-level event keeps calling a destroyed mission.
        AvatarInfo.OnAvatarInstUpgrade += OnAvatarInstUpgrade;

        UIBuildingPopMenu.OnBuildingPopOpened += OnBuildingPopOpened;
        UIWarriorUpMain.OnUIWarriorUpMainOpened += OnUIWarriorMainOpened;
		UIWarriorUpgrade.OnUIWarriorUpgradeOpened += OnUIWarriorUpgradeOpened;

        Common.OnGameStateChanged += OnHomeStateChanged;
	
        Building.OnStartProduct += OnTechnologyStartProduct;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
		
		AvatarInfo.OnAvatarInstUpgrade -= OnAvatarInstUpgrade;

        UIBuildingPopMenu.OnBuildingPopOpened -= OnBuildingPopOpened;
        UIWarriorUpMain.OnUIWarriorUpMainOpened -= OnUIWarriorMainOpened;
		UIWarriorUpgrade.OnUIWarriorUpgradeOpened -= OnUIWarriorUpgradeOpened;

        Common.OnGameStateChanged -= OnHomeStateChanged;
		
        Building.OnStartProduct -= OnTechnologyStartProduct;
    }

	public override void Create(CroodsLibs.MissionInst inst)
	{
		base.Create(inst);

		if(TargetAvatarInst != null)
		{
			// Catches up on grades gained before the mission existed. For example, grade 3 with
			// finish count 1 calls DoMissionAction(2).
			int diff_count = TargetAvatarInst.Grade - MyInst.FinishCount;
			if(diff_count > 0)
			{
				DoMissionAction(diff_count);
			}
		}
	}

	AvatarInst TargetAvatarInst
	{
		get
		{
			// A TargetID of zero or less means there is no specific target. The null result makes
			// the handlers accept any avatar or product.
			if(MyData.TargetID > 0)
			{
				TribeInst child_city = AccountInfo.MyTribe.FindChildTribeInstByMasterID(MyData.TargetID);
				if(child_city != null)
				{
					return child_city.MasterAvatarInst;
				}
				return null;
			}
			return null;
		}
	}

	Building TechnologyBuilding
	{
		get
		{
			if(m_technology_building == null)
            {
                Building[] technologyBuilding = WorldManager.Instance.FindBuildingsByID(CommonManager.Instance.TechnologyProtoID);
                if (technologyBuilding != null && technologyBuilding.Length > 0)
                {
					// There is no break, so among the matching buildings the last one in array
					// order is cached. Only buildings with ProductID above zero qualify, and with
					// no target any such building matches.
					for(int i = 0; i < technologyBuilding.Length; i++)
					{
						Building building = technologyBuilding[i];
                    	if (building.ProductID > 0)
						{
							if(TargetAvatarInst == null || TargetAvatarInst.ID == building.ProductID)
							{
                        		m_technology_building = building;
							}
						}
					}
                }
            }
			return m_technology_building;
		}
	}

    protected override void UpdateIndicator()
    {
        base.UpdateIndicator();

		bool is_doing = false;
		// The building counts as busy only if its product ID resolves to a known avatar instance.
		// In that case the indicator skips straight to pointing at the finish button.
		if(TechnologyBuilding != null && TechnologyBuilding.ProductID > 0)
		{
			AvatarInst inst = AvatarInfo.Instance.GetAvatarInst(TechnologyBuilding.ProductID);
			if(inst != null)
			{
				is_doing = true;
			}
		}

        if (is_doing)
        {
            TryToSkip();
        }
        else if (UIManager.Instance.CurUIWarriorUpMain != null && UIManager.Instance.CurUIWarriorUpMain.IsOpened)
        {
            // The step is set before the call because OnUIWarriorMainOpened only acts while the
            // step is WaitUIMain.
            m_cur_step = MStep.WaitUIMain;
            OnUIWarriorMainOpened(UIManager.Instance.CurUIWarriorUpMain);
        }
        else if (HomeManager.Instance != null && Common.Instance.CurGameState == Common.GameState.Map)
        {
            // On the map, this points at the back-to-home button. OnHomeStateChanged reruns the
            // indicator once the home state is reached.
            m_cur_step = MStep.WaitUITribeInfo;
            GameObject back_to_ct = GameObject.Find("BtnBackToHome");
            if (back_to_ct != null)
            {
                Common.Instance.ShowUIPointerDelay(back_to_ct.GetComponent<UIButton>(), false, 0.3f);
            }
        }
        else
        {
            PoinToTribeButton("BtnWarrior", true);
        }
    }

    void OnHomeStateChanged()
    {
        // Reacts only while this is the current mission and its step value is below 3.
        if (IsCurrentMission && MyInst.CurStepValue < 3)
        {
            if (HomeManager.Instance != null && Common.Instance.CurGameState == Common.GameState.Home)
            {
                TryToShowDialogAndIndicator();
            }
        }
    }

    void OnBuildingPopOpened(UIBuildingPopMenu ui)
    {
        if (m_cur_step == MStep.WaitUIBuildingPop)
        {
            // Moving off WaitUIBuildingPop stops later pop-menu openings from pointing at the
            // button again.
            m_cur_step = MStep.PointButton;

            GameObject btn_op_ui = GameObject.Find("BtnOperation");
            if (btn_op_ui != null)
            {
                Common.Instance.ShowUIPointerDelay(btn_op_ui.GetComponent<UIButton>(), true, 0.3f);
            }
        }
    }

    void OnUIWarriorMainOpened(UIWarriorUpMain ui_tech)
    {
        // The owner must be a BuildingTechnology, so the same window opened from another building
        // is ignored.
        if (m_cur_step == MStep.WaitUIMain && ui_tech != null && ui_tech.OwnerBuilding != null && ui_tech.OwnerBuilding is BuildingTechnology)
        {
            m_cur_step = MStep.PointWarrior;

			if(TargetAvatarInst != null && ui_tech.WarriorItemList != null)
			{
				// Points at the first icon whose avatar matches the target. With no target, no
				// pointer is shown.
				for(int i = 0; i < ui_tech.WarriorItemList.size; i++)
				{
					UIWarriorIcon item = ui_tech.WarriorItemList[i];
					if(item.MyAvatarInst != null && item.MyAvatarInst.ID == TargetAvatarInst.ID)
					{
						Common.Instance.ShowUIPointerDelay(item.UIBtnMsgClick, true, 0.3f);
						break;
					}
				}
			}
        }
    }

	void OnUIWarriorUpgradeOpened(UIWarriorUpgrade owner_ui)
	{
		// Points at the upgrade button only when the window shows the target avatar.
		if(TargetAvatarInst != null && owner_ui.MyAvatarInst.ID == TargetAvatarInst.ID && owner_ui.UIBtnUpgrade != null)
		{
			Common.Instance.ShowUIPointerDelay(owner_ui.UIBtnUpgrade, true, 0.3f);
		}
	}
	
	void OnTechnologyStartProduct(Building building, int product_id)
	{
		if(TargetAvatarInst == null || TargetAvatarInst.ID == product_id)
		{
			// Advances to WaitToAchieve only from a step value below 2 and only if the change
			// succeeds. The server is told only when online and the mission is not local.
			if (MyInst.CurStepValue < 2 && MyInst.ChangeMissionStep(MissionStep.WaitToAchieve))
			{
				if(AccountInfo.WorkingOnNetwork && !MyInst.IsLocal)
				{
					NetworkDispatcher.Instance.SubmitMissionChangeSteps(MyInst.ID, MissionStep.WaitToAchieve);
				}
			}

			// Runs whether or not the step changed, so a matching production always offers the
			// skip pointer.
			TryToSkip();
		}
	}
	
        void TryToSkip()
        {
            if (MyData.IndicateSkip)
            {
			    // Only shown when the mission data asks for it.
			    StartCoroutine(WaitToPointSkip(0.4f));
		    }
        }

        IEnumerator WaitToPointSkip(float delay)
        {
            if (TechnologyBuilding != null)
            {
                // Starts moving the camera to the building before the delay, then looks up the
                // finish button once the delay has passed.
                WorldManager.Instance.MoveCameraToTarget(TechnologyBuilding, 0, 1f);
            }

            yield return new WaitForSeconds(delay);

	    if (TechnologyBuilding != null)
	    {
	        // The button is found by name from the building instance ID. For example, ID 12 looks
	        // up "BtnFinish_12".
	        GameObject btnFinish = GameObject.Find("BtnFinish_" + TechnologyBuilding.MyInst.ID.ToString());
	        if (btnFinish != null)
	        {
	            Common.Instance.ShowUIPointerDelay(btnFinish.GetComponent<UIButton>(), true, 0);
	        }
	    }
        }

	void OnAvatarInstUpgrade(CroodsLibs.AvatarInst inst)
	{
		if(inst.MyTribeInst != null)
		{
			// Accepts avatars that belong to the mission's tribe or to a tribe whose parent is the
			// mission's tribe.
			if(inst.MyTribeInst.ParentID == MyInst.TribeInstID || inst.TribeInstID == MyInst.TribeInstID)
			{
				if(TargetAvatarInst == null || TargetAvatarInst.ID == inst.ID)
				{
					// Adds only the grades not yet counted, so a repeated event for the same grade
					// adds nothing.
					int diff_count = inst.Grade - MyInst.FinishCount;
					if(diff_count > 0)
					{
						DoMissionAction(diff_count);
					}
				}
			}
		}
	}
}
