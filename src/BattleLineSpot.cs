using UnityEngine;

/// <summary>
/// Marker of an avatar or building on the BattleLine; it follows the unit's x between the world's
/// start and end lines, mapped onto the line's width from its left end.
/// </summary>
public class BattleLineSpot : MonoBehaviour {
	[HideInInspector]
	public Avatar MyAvatar;
	[HideInInspector]
	public Building MyBuilding;

	BattleLine m_line;

	public void Create(BattleLine line, Avatar avatar) {
		m_line = line;
		MyAvatar = avatar;
		UpdatePos();
	}

	public void Create(BattleLine line, Building building) {
		m_line = line;
		MyBuilding = building;
		UpdatePos();
	}

	void Update() {
		UpdatePos();
	}

	void UpdatePos() {
		GameBehaviour target = MyAvatar != null ? (GameBehaviour)MyAvatar : MyBuilding;
		// The world length is known only once the battle is initialised.
		if (target == null || m_line.WorldLenght <= 0) {
			return;
		}
		float rate = Mathf.Clamp01((target.CurPos.x - m_line.StartX) / m_line.WorldLenght);
		transform.localPosition = new Vector3(rate * m_line.LineWidth, transform.localPosition.y, transform.localPosition.z);
	}
}
