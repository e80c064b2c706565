/*
 * Sets a tip's text, sizes its background to the label width plus 20, and shifts the tip
 * horizontally so it stays on screen.
 */
using UnityEngine;

public class UIPopTips : MonoBehaviour {

	public UISprite UISpriteBg;
	public UILabel	UILableTips;

	public UIPopTips()
	{
	}

	public void Create (string words)
	{

		UILableTips.text = words;

		int width = UILableTips.width + 20;
		UISpriteBg.width = width;

        float movescale = 1.0f;
        if (HomeManager.Instance != null)
        {
            movescale = HomeManager.Instance.transform.localScale.x;
        }
        else if(BattleManager.Instance != null)
        {
            movescale = BattleManager.Instance.transform.localScale.x;
        }

		Vector3 world_pos = transform.position/movescale;
		Vector2 screen_pos = Common.Instance.ConvertWorldToScreen(world_pos);
		if(screen_pos.x>0)
		{
			// Example: screen x 300, width 200 and a half screen width of 350 give 300 + 100 - 350
			// = 50, so the tip moves 50 to the left; width/2 is integer division.
			float deltaX = screen_pos.x + width/2 - Screen.width*WorldManager.Instance.CurAspect/2;
			if(deltaX>0)
			{
                transform.localPosition -= new Vector3(deltaX, 0, 0);
			}
			
		}
		else if(screen_pos.x<0)
		{
			float deltaX = screen_pos.x - width/2 + Screen.width*WorldManager.Instance.CurAspect/2;
			if(deltaX<0)
			{
                transform.localPosition -= new Vector3(deltaX, 0, 0);
			}
			
		}
	}
}
