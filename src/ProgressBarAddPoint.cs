/*
 * Segmented progress bar built from instantiated sprite segments. In the default mode, setting
 * MyValue redraws that many segments, with colors stepped from colorStart toward colorEnd.
 * CreateMode2 instead draws consecutive runs of segments, each run in its own color. Both paths
 * destroy the previous segments, place the new ones through DrawPoint, and resize the background
 * to match max.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;

public class ProgressBarAddPoint : MonoBehaviour
{
	public GameObject SpriteFgLeft;
	public GameObject SpriteFgRight;
	public GameObject progressRoot;
	public UISprite BackGround;
	public int max = 1;
	public GameObject PrefabFg;
	public Color colorStart;
	public Color colorEnd;

	private int m_value;

	/// <summary>
	/// Each assignment rebuilds all segments through OnProgressChange.
	/// </summary>
	public int MyValue {
		get {return m_value;}
		set {m_value = value; OnProgressChange();}
	}
	int Work_mode;
	BetterList<Color> Mode2ColorList;
	BetterList<int> Mode2ValueList;
	List<GameObject> m_list_gao = new List<GameObject>();
	int totalValueCount;

	void Start ()
	{
		if(Work_mode==0) {OnProgressChange();}
	}

	/// <summary>
	/// The lists are stored only when their sizes match and are non-empty; otherwise Mode2 draws
	/// from whatever lists were stored before, or draws nothing. Example: counts {2,3} with colors
	/// {red, blue} make segments 0-1 red and segments 2-4 blue.
	/// </summary>
	public void CreateMode2(BetterList<Color> colorList, BetterList<int> ValueList, int MaxStep)
	{
		Work_mode =1;
		max = MaxStep;
		if(colorList.size==ValueList.size && colorList.size >0)
		{
			Mode2ColorList = colorList;
			Mode2ValueList = ValueList;
		}
		Mode2 ();
		AdjustBG ();
	}
	void Mode2()
	{

		foreach (GameObject go in m_list_gao) 
		{
			DestroyImmediate(go);
		}
		m_list_gao.Clear ();
		int CurPoint =0;

		if(Mode2ValueList!=null && Mode2ValueList!=null)
		{
			for(int i =0; i < Mode2ValueList.size; i++)
			{
				for(int j=0; j< Mode2ValueList[i]; j++)
					{
						GameObject tempgo =DrawPoint(CurPoint, Mode2ColorList[i]);
						m_list_gao.Add(tempgo);
						CurPoint++;
					}
			}
		}


	}

	void Update ()
	{
	}

	public void OnProgressChange()
	{

		foreach (GameObject go in m_list_gao) 
		{
			DestroyImmediate(go);
		}
		m_list_gao.Clear ();
		Color tempColor;	
		// Per-segment color step. With max 4, going from black to white, each step adds 0.25 per
		// channel, so segment 3 is 0.75 grey. A value above max draws no segments.
		tempColor = (colorEnd - colorStart) / (float)max;


		if(MyValue <= max)
		{
			for(int i = 0; i < MyValue; i++)
			{
				Color CurColor =colorStart + tempColor *(float)i;
				CurColor.a = 1f;
				GameObject tempgo =DrawPoint(i,CurColor);
				m_list_gao.Add(tempgo);
			}
		}
		AdjustBG ();

	}
	GameObject DrawPoint(int CurPoint, Color CurColor)
	{
		GameObject go;
		// Segment 0 uses the left cap, segments below max-1 use the middle prefab, and the rest
		// use the right cap. With max 5, index 4 is the right cap.
		if (CurPoint == 0) 
		{
			go = Common.CreateObject (SpriteFgLeft, this.gameObject);
		}
		else if(CurPoint < max - 1) 
		{
			go = Common.CreateObject (PrefabFg, this.gameObject);
		}
		else 
		{
			go = Common.CreateObject (SpriteFgRight, this.gameObject);
		}
		go.gameObject.transform.localScale = Vector3.one;
		float width = go.GetComponent<UISprite> ().width;
		// Segments sit side by side, each spaced by its own sprite's width and offset by
		// progressRoot's x.
		go.gameObject.transform.localPosition = new Vector3 (width * CurPoint + progressRoot.transform.localPosition.x, 0  ,0);
		go.GetComponent<UISprite> ().color = CurColor;

		totalValueCount++;
		return go;
	}

	void AdjustBG()
	{
		if (BackGround != null && max > 0) {
			// The background width is max-2 middle-segment widths plus a fixed 50. With max 5 and
			// a segment width of 20, that is 110.
			int width = (max - 2) * PrefabFg.GetComponent<UISprite> ().width+ 50;
			BackGround.width = width;
		}
	}


}
