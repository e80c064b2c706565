/*
 * Forwards presses on this control to the hero's PressMove for MoveDir, doing nothing when no hero
 * exists.
 */
using UnityEngine;

[AddComponentMenu("Game/Control/Character Movement Control")]
public class HeroMovementControl : MonoBehaviour {

	public MoveDirection MoveDir;

  void Start() {
  }

  void Update() {

  }

  void OnPress(bool isPressed) {
    if (BattleManager.Instance.MyHero != null) {
      BattleManager.Instance.MyHero.PressMove(isPressed, MoveDir);
    }
  }
  
} // class HeroMovementControl
