/*
 * Keeps a row of UI markers, one per tracked avatar or the home building, under this object. It
 * listens to static spawn, death, building-position and battle-start events. Whenever the battle
 * starts or buildings move, it caches the world's start and end x and the distance between them.
 * Each marker receives this line on creation, and a death removes the matching marker.
 */
using UnityEngine;

public class BattleLine : MonoBehaviour {
	public GameObject PrefabUIHeroSpot;
	public GameObject PrefabUIEnermySpot;
	public GameObject PrefabUIWarriorSpot;
	public GameObject PrefabUIBossSpot;
	public GameObject PrefabUITowerSpot;
	
	float m_world_lenght;
	float m_start_x;
	float m_end_x;
	 
	BetterList<BattleLineSpot> m_battle_spot_list = new BetterList<BattleLineSpot>();
	
	float m_line_width = 500;	// 宽度500
	
	#region properties
	public float WorldLenght { get { return m_world_lenght; } }
	
	public float LineWidth { get { return m_line_width; } }
	
	public float StartX { get { return m_start_x; } }
	public float EndX { get { return m_end_x; } }
	#endregion
	
	void Awake() {
		// These handlers sit on static events, so OnDestroy must remove them or the events would
		// keep calling into a destroyed object.
		Avatar.OnAvatarSpawn += OnAvatarSpawn;
		Avatar.OnAvatarDeath += OnAvatarDeath;
		
		WorldManager.OnUpdateBuildingPos += OnUpdateBuildingPos;
		
		BattleManager.OnBattleInitialized += OnBattleInitialized;
	}
	
	void OnDestroy() {
		Avatar.OnAvatarSpawn -= OnAvatarSpawn;
		Avatar.OnAvatarDeath -= OnAvatarDeath;
		
		WorldManager.OnUpdateBuildingPos -= OnUpdateBuildingPos;
		
		BattleManager.OnBattleInitialized -= OnBattleInitialized;
	}
	
	void OnBattleInitialized() {
		UpdateWorld();
	}
	
	void UpdateWorld() {
		// A start line at x -20 and an end line at x 30 give a length of 50.
		m_world_lenght = WorldManager.Instance.EndLine.x - WorldManager.Instance.StartLine.x;
		m_start_x = WorldManager.Instance.StartLine.x;
		m_end_x = WorldManager.Instance.EndLine.x;
	}
	
	void OnUpdateBuildingPos() {
		UpdateWorld();
		
		if (WorldManager.Instance.MyHome != null) {
			// The home building gets its marker from the boss prefab.
			this.CreateSpot(this.PrefabUIBossSpot, WorldManager.Instance.MyHome);
		}
	}
	
	void OnAvatarDeath(Avatar avatar) {
		for (int i = 0; i < m_battle_spot_list.size; i++) {
			BattleLineSpot spot = m_battle_spot_list[i];
			// Only the first marker for the avatar is removed, and breaking right after RemoveAt
			// avoids walking the shifted list.
			if (spot.MyAvatar == avatar) {
				Destroy(spot.gameObject);
				m_battle_spot_list.RemoveAt(i);
				break;
			}
		}
	}
	
	void OnAvatarSpawn(Avatar avatar) {
		// Display-only avatars get no marker. Warriors are split by team, with team 0 using the
		// warrior prefab and team 1 the enemy prefab; any other type or team gets none.
		if (avatar.OnlyForDisp == false) {
			if (avatar.MyAvatarType == CroodsLibs.LocalData.AvatarType.Hero) {
				this.CreateSpot(this.PrefabUIHeroSpot, avatar);	
			}
			
			if (avatar.MyAvatarType == CroodsLibs.LocalData.AvatarType.Boss) {
				this.CreateSpot(this.PrefabUIBossSpot, avatar);
			}
			
			if (avatar.MyAvatarType == CroodsLibs.LocalData.AvatarType.Warrior && avatar.Team == 0) {
				this.CreateSpot(this.PrefabUIWarriorSpot, avatar);	
			}
			
			if (avatar.MyAvatarType == CroodsLibs.LocalData.AvatarType.Warrior && avatar.Team == 1) {
				this.CreateSpot(this.PrefabUIEnermySpot, avatar);	
			}
		}
	}
	
	void CreateSpot(GameObject prefab, Avatar avatar) {
		GameObject go = Common.CreateObject(prefab, this.gameObject);
		BattleLineSpot script = go.GetComponent<BattleLineSpot>();
		script.Create(this, avatar);
		
		m_battle_spot_list.Add(script);
	}
	
	void CreateSpot(GameObject prefab, Building building) {
		GameObject go = Common.CreateObject(prefab, this.gameObject);
		BattleLineSpot script = go.GetComponent<BattleLineSpot>();
		script.Create(this, building);
		
		m_battle_spot_list.Add(script);
	}
}
