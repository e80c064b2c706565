/*
 * Each frame turns the nearest friend and monster distances into fill amounts for two bars, using
 * WorldManager's movement length as the full scale.
 */
using UnityEngine;
using CroodsLibs;

public class UIBattleTopBar : MonoBehaviour {

    public UISprite UISpriteFriendBar;
    public UISprite UISpriteMonsterBar;

    private void Awake()
    {
    }

	// Use this for initialization
	void Start () {
	}

    private void Update()
    {
        if (BattleManager.Instance == null || UISpriteFriendBar == null || UISpriteMonsterBar == null)
        {
            return;
        }

        float friend_fill = 1f - BattleManager.Instance.NearestFriendsDist / WorldManager.Instance.MovementLength;
        float monster_fill = 1f - BattleManager.Instance.NearestMonsterDist / WorldManager.Instance.MovementLength;
        // Caps the friend bar so the two fills never add up to more than 1; for example, a monster
        // fill of 0.7 limits the friend fill to 0.3.
        if (friend_fill > 1 - monster_fill)
        {
            friend_fill = 1 - monster_fill;
        }
        UISpriteFriendBar.fillAmount = friend_fill;
        UISpriteMonsterBar.fillAmount = monster_fill;
    }
}
