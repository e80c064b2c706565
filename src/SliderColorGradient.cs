/*
 * Tints a slider's foreground from StartColor to EndColor by the slider's value. Below 0.3,
 * OnSliderValueChange raises a warning flag that makes Update blink the sprite white.
 */
using UnityEngine;

public class SliderColorGradient : MonoBehaviour {

	public Color StartColor;
	public Color EndColor;
	
	public UISprite SpriteForeground;

	private float    MyTimer = 0.5f;
	private float    MyTimerDelta = 0.7f;
	private Color    lastColor;
	private bool     swapColor;
	private bool     HpLowWarning;
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(HpLowWarning)
		{
			
		  MyTimer += Time.deltaTime;
		  // Once the timer passes 0.7 seconds the sprite shows white for one frame and the timer
		  // resets; the timer starts at 0.5, so the first blink comes about 0.2 seconds in.
		  if ( MyTimerDelta < MyTimer )
		  {
			
				SpriteForeground.color = new Color(1f, 1f, 1f,1f);
				swapColor = true;
				MyTimer = 0;
			}
			else
			{
			
				swapColor = false;
				SpriteForeground.color = lastColor;
			}
		}
	
	}

	public void OnSliderValueChange()
	{
		float value = GetComponent<UISlider>().value;
		Color c = StartColor + ((EndColor - StartColor)*value);
		c.a = 1.0f;
		if(!swapColor)
		{
			
			SpriteForeground.color = c;
		
		}
		lastColor = c;
	
		if(0.3f > value)
		{
		   HpLowWarning = true;
		
		}
		else
		{
			HpLowWarning = false;
			swapColor = false;
			SpriteForeground.color = c;
		}
		
	}
}
