/*
 * One stat row that, when its value changes, plays color tweens and counts the displayed number
 * toward the new value one unit every 0.1 seconds.
 */
using UnityEngine;  

public class UIHomeInfoItem  : MonoBehaviour
{
	public UILabel LableValue;
	public UILabel LableBG;
	public GameObject ObjValue;
	public GameObject ObjBG;
	private int CurValue;
	/// <summary>
	/// The number currently displayed while counting; 0 means idle, so Update stops counting.
	/// </summary>
	private int BeforeValue;
	private float nextChange;
	private float fireRate = 0.1f;

	public void Create(string Bg, int Value)
	{
		LableBG.text = Bg;
		LableValue.text = Value.ToString();
		CurValue = Value;
	}
	public void Updata(int value)
	{
		if (value!= CurValue)
		{	
			BeforeValue = CurValue;
			CurValue = value;
			// Starting from 0 the text jumps straight to the new value because 0 also means idle.
			// From 5 to 8 the label instead shows 6, 7, 8 over about 0.3 s.
			if(BeforeValue == 0)
				LableValue.text = CurValue.ToString();
			ObjValue.GetComponent<TweenColor>().ResetToBeginning();
			ObjValue.GetComponent<TweenColor>().PlayForward();
			ObjBG.GetComponent<TweenColor>().ResetToBeginning();
			ObjBG.GetComponent<TweenColor>().PlayForward();
		}
	}

	void Start()
	{
	}

	void Update() 
	{
		if(BeforeValue!=0 && Time.time > nextChange)
		{
			nextChange = Time.time + fireRate;
			if(BeforeValue>CurValue)
			{
				BeforeValue-=1;
				LableValue.text = BeforeValue.ToString();
			}
			else if(BeforeValue<CurValue)
			{
				BeforeValue+=1;
				LableValue.text = BeforeValue.ToString();
			}
			else if(BeforeValue==CurValue)
			{
				BeforeValue = 0;
			}
		}
	}
}
