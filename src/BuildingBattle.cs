/*
 * A defensive building that loads a skill named by its data, mounts an optional weapon mesh on the
 * product root point, and during a battle's Start stage picks a target in range, turns the weapon
 * toward it and casts the skill. Create reads SkillID and builds the skill only when a
 * BattleManager exists. Start sets up the weapon and the shoot point. OnUpdateInBattle does the
 * targeting on each update while the state machine is idle.
 */
using static CroodsLibs.LocalData;
using CroodsLibs;
using UnityEngine;

public class BuildingBattle : Building
{
	#region Fields
	public GameObject PrefabMeshWeapon;
	public int SkillID;
	#endregion

	#region Properties
	#endregion

	#region Fields
	private GameObject m_cur_weapon_obj = null;
	private Animation m_weapon_animation = null;
	private FightSkill m_cur_skill = null;
	private float m_cur_tick_time;
	#endregion

	#region Methods
	public override void Create(int inst_id, BuildingData bdata, bool for_disp)
	{
		base.Create(inst_id, bdata, for_disp);
		SkillID = MyData.SkillID;
		if (BattleManager.Instance != null)
		{
			UpdateSkill();
		}
	}
	protected override void Start()
    {
		base.Start();
		m_cur_tick_time = 0f;
        if (PrefabMeshWeapon != null && ProductRootPoint != null)
        {
			m_cur_weapon_obj = Common.CreateObject(PrefabMeshWeapon, ProductRootPoint);
			m_cur_weapon_obj.transform.localRotation = Quaternion.identity;
			m_weapon_animation = m_cur_weapon_obj.GetComponent<Animation>();
		}
		if (!string.IsNullOrEmpty(ShootPointName))
		{
			ShootPoint = FindPointByName(ShootPointName);
		}
	}
	private void UpdateSkill()
	{
		// The m_cur_skill == null guard makes repeat calls do nothing once a skill is loaded; the
		// prefab path is "Building/" plus the skill's PrefabName.
		if (SkillID > 0 && m_cur_skill == null && LocalDataManager.Instance.DataBank != null &&
			LocalDataManager.Instance.DataBank.SkillDB.ContainsKey(SkillID))
		{
			SkillData sdata = LocalDataManager.Instance.DataBank.SkillDB[SkillID];
			string rpath = "Building/" + sdata.PrefabName;
			GameObject skobj = (GameObject)ResourceManager.Instance.Load(ResourceManager.ResourceType.Skill, rpath);
			if (skobj != null)
			{
				GameObject sfobj = Common.CreateObject(skobj, this.gameObject);
				m_cur_skill = sfobj.GetComponent<FightSkill>();
				m_cur_skill.Create(this, SkillID);
			}
		}
	}
	public void CastSkill(GameBehaviour target)
	{
		// The weapon animation plays only when UseSkill reports that the skill fired.
		if (m_cur_skill != null && m_cur_skill.UseSkill(target))
		{
			if (m_weapon_animation != null && !string.IsNullOrEmpty(m_cur_skill.ActionAnimName))
			{
				m_weapon_animation.Play(m_cur_skill.ActionAnimName);
			}
		}
	}
	protected override void OnUpdateInBattle()
	{
		base.OnUpdateInBattle();
		if (BattleManager.Instance.CurBattleStage == BattleManager.BattleStage.Start && m_cur_skill != null &&
			CurStateMachine.CurState is BuildingIdleState)
		{
			//update target
			bool found = false;
			if (m_cur_target != null && m_cur_target.CurHP > 0)
			{
				// Keeps the current target if it is alive, at least RangeMin to the left of the
				// building and within RangeMax horizontally; for example, with the building at x
				// 1000, RangeMin 100 and RangeMax 800, a target at 950 fails and a new search
				// runs.
				if (m_cur_target.CurPos.x <= CurPos.x - MyData.RangeMin &&
					Mathf.Abs(m_cur_target.CurPos.x - CurPos.x) <= MyData.RangeMax)
				{
					found = true;
				}
			}
			if(!found)
			{
				Avatar[] candidates = BattleManager.Instance.FindAvatarListByRange(CurPos, TargetTeam, (int)TargetCategory.All,
					MyData.RangeMax, MyData.RangeMin);
				if (candidates!=null && candidates.Length > 0)
				{
					// The first candidate returned by the range query becomes the target.
					m_cur_target = candidates[0];
				}
				else
				{
					m_cur_target = null;
				}
			}
			if (m_cur_target!=null)
			{
				//轮廓点到敌方的连线
				if (ShootPoint != null && m_cur_weapon_obj!=null)
				{
					// The aim line runs from the shoot point, offset by the model root, to the
					// vertical middle of the target's body.
					Vector3 po_begin = CurPos + ModelRoot.transform.localPosition + ShootPoint.transform.localPosition;
					Vector3 po_end = m_cur_target.CurPos + new Vector3(0, m_cur_target.BodyRect.y / 2, 0);
					Vector3 tar_dir = (po_end - po_begin).normalized;
					//left + up 0~90 single direction
					Vector3 normal_dir = Vector3.left;
					// Vector3.Angle gives an unsigned 0 to 180 degrees from the left direction,
					// and the weapon is turned by the negative of it about Y.
					float ang = Vector3.Angle(tar_dir, normal_dir);
					m_cur_weapon_obj.transform.localRotation = Quaternion.Euler(new Vector3(0, -ang, 0));
				}
				CastSkill(m_cur_target);
			}
		}
	}
	public override void ShowUIOperation()
    {
		WorldManager.Instance.StopBindingCamera();
		WorldManager.Instance.MoveCameraToPos(CurPos, 1f);
        m_cur_ui_obj = UIManager.Instance.ShowUIMakeups(this, MakeupType.Weapon).gameObject;
    }
    #endregion
}
