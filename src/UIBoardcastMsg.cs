/*
 * Fills a broadcast message entry and returns the content label's bottom edge as a rounded-up y
 * value.
 */
using UnityEngine;

public class UIBoardcastMsg : MonoBehaviour 
{
	public UILabel TitleLabel;
	public UILabel TimeLabel;
	public UILabel ContentLabel;
	
	public int Create(string title, string time, string content)
	{
		int height = 0;
		
		if(TitleLabel != null)
		{
			TitleLabel.text = title;
		}
		if(TimeLabel != null)
		{
			System.DateTime datetime = System.DateTime.Now;
			System.DateTime.TryParse(time, out datetime);
			TimeLabel.text = datetime.ToString("yyyy年MM月dd日");
		}
		if(ContentLabel != null)
		{
			ContentLabel.text = content;
			// Bottom edge is position minus height: y -40.5 and height 120 give -160.5, rounded up
			// to -160; the result is 0 without a content label.
			height = Mathf.CeilToInt(ContentLabel.gameObject.transform.localPosition.y - ContentLabel.height);
		}
		
		return height;
	}
}
