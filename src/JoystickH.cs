/*
 * Turns a horizontal scroll bar into a left/right joystick with 0.5 as neutral. Each value change
 * maps to hero PressMove calls, and ending a drag recentres the bar.
 */
using UnityEngine;

public class JoystickH : MonoBehaviour {
  public UIScrollBar LocalScrollBar;

	// Use this for initialization
	void Start () {
		EventDelegate.Add(LocalScrollBar.onChange, SetValue);		
		LocalScrollBar.onDragFinished += DragFinished;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
  
  private void DragFinished(){
    // The value is compared exactly, so any offset from 0.5, such as 0.51, counts as pressed.
    if(LocalScrollBar.value != 0.5f){
      LocalScrollBar.value = 0.5f;
    }
  }
  
  public void SetValue(){
    if(BattleManager.Instance.MyHero != null)
    {
      if(LocalScrollBar.value == 0.5f)
      {
        // At centre both directions are released.
        BattleManager.Instance.MyHero.PressMove(false,MoveDirection.Left);
        BattleManager.Instance.MyHero.PressMove(false,MoveDirection.Right);
      }
      else if(LocalScrollBar.value > 0.5f)
      {
        // The opposite direction is released before pressing, so left and right are never held
        // together.
        BattleManager.Instance.MyHero.PressMove(false,MoveDirection.Left);
        BattleManager.Instance.MyHero.PressMove(true,MoveDirection.Right);
      }
      else if(LocalScrollBar.value < 0.5f)
      {
        BattleManager.Instance.MyHero.PressMove(true,MoveDirection.Left);
        BattleManager.Instance.MyHero.PressMove(false,MoveDirection.Right);
      }
    }
  }
}
