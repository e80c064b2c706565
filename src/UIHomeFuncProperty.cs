/*
 * Drives the attribute-point tab of the home screen for the tribe's master avatar. Each Refresh
 * rebuilds four property bars from a prefab and reads the avatar's unspent points. Plus and minus
 * buttons carry a digit in their object name, and that digit picks one of four slots. The avatar
 * then spends or refunds a point for that slot, and UpdateUI redraws the labels, bars, sign icons
 * and attribute items. CollectCurAvaData keeps a snapshot of derived stats per avatar and, on a
 * later call, spawns a tweening label listing each stat that changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CroodsLibs;

public class UIHomeFuncProperty : UITabContentBase
{
	/// <summary>
	/// Upper bound given to every progress bar in UpdateUI, rounded up with CeilToInt, so 21f
	/// becomes 21.
	/// </summary>
	float MaxPoint = 21f;
	public GameObject PrefabPropertyBar;
	public GameObject PropertyBarRoot;
	public GameObject PrefabAttribItem;
	public GameObject AttribRoot;
	public UISlider ProgressExp;
	
	/// <summary>
	/// UpdateUI reads indexes 0 to 3 of these inspector lists, so each must hold at least four
	/// entries in the same slot order as NewFourData.
	/// </summary>
	public List<ProgressBarAddPoint> ProgressList;
	public List<GameObject> SignMinusList;
	public List<GameObject> SignPlusList;
	public List<UILabel> NeedPointList;
	/// <summary>
	/// Per-slot growth values rebuilt by UpdateUI in the order strength, physx, agile, intel, and
	/// stepped by one in AddPoint and ReducePoint.
	/// </summary>
	List<int> NewFourData = new List<int>();
	/// <summary>
	/// Running net count of plus and minus clicks per slot.
	/// </summary>
	List<int> AddFourData = new List<int>();
	
	public UILabel LableExp;
	public UILabel LablePoint;
	public UILabel LableLvl;
	public UILabel LablePhysx;
	public UILabel LableStength;
	public UILabel LableIntel;
	public UILabel LableAgile;
	public AudioClip	AudioClipPlus;
	public AudioClip	AudioClipMinus;
	
	public GameObject PrefabAttItem;
	public GameObject AttribsRoot;	
	/// <summary>
	/// Maps a slot index to the attribute type passed to PlusAttrib, MinusAttrib and
	/// GetNeedPointByAttrib.
	/// </summary>
	List<LocalData.AttribType> AttribList = new List<LocalData.AttribType>();
	/// <summary>
	/// Attribute items made by SetAttribTitle; each call destroys them and creates a new set.
	/// </summary>
	BetterList<GameObject> lastAttribList = new BetterList<GameObject>();
	/// <summary>
	/// Vertical spacing of attribute items: item i sits at -height*(i+1), so the first is at -93
	/// and the fourth at -372.
	/// </summary>
	float height = 93f;
	
	int CurPoint;
	/// <summary>
	/// Seeded from the avatar's Point on Refresh, then replaced by the count that PlusAttrib or
	/// MinusAttrib returns; CurPoint keeps the refresh-time value.
	/// </summary>
	int AvailablePoint;
	
	/// <summary>
	/// Slot of the last plus or minus click, used as the host bar for the floating label; -1 makes
	/// CollectCurAvaData return at once.
	/// </summary>
	int FloatItemIndex = -1;	
	public GameObject PrefabLableFloatUp;
	
	
	/// <summary>
	/// BgText, ValueText and lastValueText share one index order (HP, HP recover, MP, MP recover,
	/// move speed, attack speed, attack, defence), and entries at the same index are compared and
	/// printed together.
	/// </summary>
	List<string> BgText = new List<string>();
	List<int> ValueText = new List<int>();
	List<int> lastValueText = new List<int>();
	string textToFloatUp = string.Empty;

	public UILabel LableLeftPoint = null;
	
	[HideInInspector]
	public UIHome OwnerUIHome;
	
	/// <summary>
	/// Property bars created by Refresh; they are destroyed and rebuilt on every refresh.
	/// </summary>
	BetterList<GameObject> m_property_obj_list = null;
	BetterList<GameObject> m_cur_attribbar_obj_list = null;

	protected override void Awake()
	{
		base.Awake();
		// The event is reached through the type name, so OnDestroy must unsubscribe, or the event
		// would keep calling this destroyed component.
		AvatarInst.OnAvatarInstUpdate += OnAvatarInstUpdate;
		m_property_obj_list = new BetterList<GameObject>();
		m_cur_attribbar_obj_list = new BetterList<GameObject>();
	}

	protected override void OnDestroy()
	{
		AvatarInst.OnAvatarInstUpdate -= OnAvatarInstUpdate;
		base.OnDestroy();
	}
	
	public override void Create(Building owner, UITabPanelBase owner_tabs, UITabPanelBase.FuncMenu func)
	{
		base.Create(owner, owner_tabs, func);
		// The as cast leaves OwnerUIHome null when the owning tab panel is not a UIHome.
		OwnerUIHome = owner_tabs as UIHome;
		MyFuncType = LocalData.UIFuncType.HomeProperty;
	}
	
	protected override void Start()
	{
		base.Start();
	}
	
	public override void Refresh()
	{
		base.Refresh();
		
		// On the first refresh or after the master avatar changes, this records a fresh baseline
		// snapshot; no floating label is shown because nothing is compared yet.
		if(null == lastAvatar || lastAvatar != AccountInfo.MyTribe.MasterAvatarInst)
		{
			CollectCurAvaData(0);
		}
		
		AvailablePoint = AccountInfo.MyTribe.MasterAvatarInst.Point;
		CurPoint = AvailablePoint;
		
		// Both the prefab and the root are needed; otherwise the old bars are left as they were.
		if (PrefabPropertyBar != null && PropertyBarRoot != null)
		{
			for(int i=0; i<m_property_obj_list.size; ++i)
			{
				UnityEngine.Object.Destroy(m_property_obj_list[i]);
			}
			m_property_obj_list.Clear();
			
			// One bar per attribute type 0 to 3, stacked 120 units apart at y 0, -120, -240 and
			// -360.
			for (int i=0; i<4; ++i)
			{
				LocalData.AttribType t = (LocalData.AttribType)i;
				GameObject obj = Common.CreateObject (PrefabPropertyBar, PropertyBarRoot);
				obj.GetComponent<UIPropertyPointBar>().Create(AccountInfo.MyTribe.MasterAvatarInst, t);
				obj.transform.localPosition = new Vector3(0f, -120f * i, 0f);
				
				m_property_obj_list.Add(obj);
			}
		}
		
		UpdateHomeTips();
	}

	/// <summary>
	/// Only updates for the master avatar refresh the point label.
	/// </summary>
	void OnAvatarInstUpdate(AvatarInst inst) {
		if (AccountInfo.MyTribe.MasterAvatarInst.ID == inst.ID) {
			UpdateHomeTips();
		}
	}
	
	/// <summary>
	/// Looks up the experience row for the next grade (Grade + 1) and shows Exp/NeedExp; for
	/// example, Exp 30 with NeedExp 120 sets the bar to 0.25.
	/// </summary>
	private void UpdateOtherUI()
	{		
		LocalData.RoleGradeExpData gradeData = LocalDataManager.Instance.DataBank.GetRoleGradeExp(AccountInfo.MyTribe.MasterAvatarInst.MyData.GradeExpID, AccountInfo.MyTribe.MasterAvatarInst.Grade + 1);
		int NeedExpPoint = gradeData.NeedExp;
		
		LableExp.text = AccountInfo.MyTribe.MasterAvatarInst.Exp.ToString () + "/" + gradeData.NeedExp.ToString ();
		
		//显示前要重新计算该值
        float value = AccountInfo.MyTribe.MasterAvatarInst.Exp / (float)NeedExpPoint;

		ProgressExp.value = value;
		LableLvl.text = AccountInfo.MyTribe.MasterAvatarInst.Grade.ToString();
	}
	
	/// <summary>
	/// Rebuilds the growth values rounded up, writes the labels and bars, then sets the sign icons
	/// per slot. A slot at zero hides its minus sign. A slot whose cost exceeds the available
	/// points hides its plus sign and shows the shortfall instead: a cost of 5 with 3 points
	/// available shows 2.
	/// </summary>
	void UpdateUI()
	{
		NewFourData.Clear ();
		NewFourData.Add (Mathf.CeilToInt (AccountInfo.MyTribe.MasterAvatarInst.GetPointGrowthValue (LocalData.AttribType.Stength)));
		NewFourData.Add (Mathf.CeilToInt (AccountInfo.MyTribe.MasterAvatarInst.GetPointGrowthValue (LocalData.AttribType.Physx)));
		NewFourData.Add (Mathf.CeilToInt (AccountInfo.MyTribe.MasterAvatarInst.GetPointGrowthValue (LocalData.AttribType.Agile)));
		NewFourData.Add (Mathf.CeilToInt (AccountInfo.MyTribe.MasterAvatarInst.GetPointGrowthValue (LocalData.AttribType.Intel)));
		
		LableStength.text = NewFourData[0].ToString();
		LablePhysx.text = NewFourData[1].ToString();
		LableAgile.text = NewFourData[2].ToString();
		LableIntel.text = NewFourData[3].ToString();
		
		SetAttribTitle();
		
		// Every bar gets the same max, taken from MaxPoint.
		for(int i=0; i<4; ++i)
		{
			ProgressList[i].MyValue = NewFourData [i];
			ProgressList[i].max = Mathf.CeilToInt(MaxPoint); 
		}

		for(int index =0;index<4;index++)//刷新界面提示消息
		{
			if(NewFourData[index] == 0)
			{
				SignMinusList[index].SetActive(false);
			}
			else
			{
				SignMinusList[index].SetActive(true);
			}
		}
		
		LablePoint.text = AvailablePoint.ToString();
		
		// Uses AvailablePoint, not the avatar's Point, so the plus signs follow the count returned
		// by the last PlusAttrib or MinusAttrib.
		for(int i=0; i<4; ++i)
		{
			int NeedPoint = AccountInfo.MyTribe.MasterAvatarInst.GetNeedPointByAttrib(AttribList[i]);
			if(NeedPoint>AvailablePoint)
			{
				SignPlusList[i].SetActive(false);
				NeedPointList[i].gameObject.SetActive(true);
				NeedPointList[i].text = (NeedPoint - AvailablePoint).ToString();
			}
			else
			{
				SignPlusList[i].SetActive(true);
				NeedPointList[i].gameObject.SetActive(false);	
			}
		}
	}

	void UpdateHomeTips() {
		if (LableLeftPoint != null) {
			LableLeftPoint.text = AccountInfo.MyTribe.MasterAvatarInst.Point.ToString();
		}
	}

	/// <summary>
	/// The button's slot comes from the digits in its name: "BtnPlus3" gives 3 and then index 2.
	/// Names without digits are ignored, and so are values outside 1 to 4, such as "Btn12".
	/// </summary>
	void OnBtnClickPlus(GameObject obj) {
		string s = split (obj.name);
		if (s != string.Empty) {
			int buttonType = int.Parse (s);
			buttonType--;
			if(buttonType >= 0 && buttonType < 4)
			{
				AddPoint(buttonType);
				if(AudioClipPlus != null) {
					Common.PlaySound(AudioClipPlus);
				}
			}
		}
	}

	/// <summary>
	/// Uses the same name-to-slot mapping as OnBtnClickPlus, then refunds a point instead of
	/// spending one.
	/// </summary>
	void OnBtnClickMinus(GameObject obj) {
		string s = split (obj.name);
		if (s != string.Empty) {
			int buttonType = int.Parse (s);
			buttonType--;
			if(buttonType >= 0 && buttonType < 4)
			{
				ReducePoint(buttonType);
				if(AudioClipMinus != null) {
					Common.PlaySound(AudioClipMinus);
				}
			}
		}
	}

	/// <summary>
	/// Acts only while points remain; the avatar's PlusAttrib returns the new available count,
	/// which UpdateUI then shows.
	/// </summary>
	void AddPoint(int index)
	{
		if(AvailablePoint > 0)
		{
			AddFourData[index]++;
			NewFourData[index]++;
			FloatItemIndex = index;
	
			AvailablePoint = AccountInfo.MyTribe.MasterAvatarInst.PlusAttrib(AttribList[index]);

			UpdateUI();
		}
	}

	/// <summary>
	/// Acts only when the slot's value is above zero, so a slot cannot be taken below zero from
	/// this view.
	/// </summary>
	void ReducePoint(int index)
	{
		if(NewFourData[index] > 0)
		{
			AddFourData[index]--;
			NewFourData[index]--;
			FloatItemIndex = index;
			
			AvailablePoint = AccountInfo.MyTribe.MasterAvatarInst.MinusAttrib(AttribList[index]);

			UpdateUI();
		}
	}
	
	/// <summary>
	/// Keeps only the ASCII digit characters, in order: "a1b2" becomes "12", and a name with no
	/// digits gives an empty string.
	/// </summary>
	string split(string str)
	{
		string re = string.Empty;
		for (int i = 0; i<str.Length; i++) { 
			if (str[i]<='9' & str[i]>='0') { 
				re+=str[i]; 
			} 
		} 
		return re;
	}
	
	private void SetAttribTitle()
	{
		
		foreach(GameObject att in lastAttribList)
		{
			// DestroyImmediate removes the old items at once rather than at the end of the frame,
			// before the replacements are placed.
			GameObject.DestroyImmediate(att);			
		}
		
		lastAttribList.Clear();//清空当前属性列表,下次开始添加
		
		for(int i=0; i<4; ++i)
		{
			GameObject obj = Common.CreateObject (PrefabAttItem, AttribsRoot);
			obj.GetComponent<UIAvatarAttribItem>().Create((LocalData.AttribType)i, AccountInfo.MyTribe.MasterAvatarInst.GetAttribValueByType((LocalData.AttribType)i), Color.red, false, true);
			obj.transform.localPosition = new Vector3(0f, -height * (i+1), 0f);
			
			lastAttribList.Add(obj);
		}
	}

	/// <summary>
	/// The order here must match the order of ValueText in CollectCurAvaData, since both are read
	/// by the same index.
	/// </summary>
	void InstBgText()
	{
		BgText.Clear();
		BgText.Add (Localization.Get ("HP" ));
		BgText.Add (Localization.Get ("HPRecover"));
		BgText.Add (Localization.Get ("MP"));
		BgText.Add (Localization.Get ("MPRecover"));
		BgText.Add (Localization.Get ("MoveSpeed"));
		BgText.Add (Localization.Get ("AttSpeed"));
		BgText.Add (Localization.Get ("Atk"));
		BgText.Add (Localization.Get ("Def"));
	}
	
	private AvatarInst lastAvatar = null;
	/// <summary>
	/// Snapshots the eight derived stats rounded up, compares them with the previous snapshot and
	/// spawns a label under ProgressList[rootIndex] listing the differences, then stores the
	/// snapshot for the next call.
	/// </summary>
	void CollectCurAvaData(int rootIndex)
	{		
		// A negative index (FloatItemIndex after a reset) returns without touching the snapshot.
		if (0 > rootIndex)
        {
			return;
		}
		
		ValueText.Clear();		
		ValueText.Add (Mathf.CeilToInt (AccountInfo.MyTribe.MasterAvatarInst.CurHP));
		ValueText.Add (Mathf.CeilToInt (AccountInfo.MyTribe.MasterAvatarInst.CurHPRecover));
		ValueText.Add (Mathf.CeilToInt (AccountInfo.MyTribe.MasterAvatarInst.CurMP));
		ValueText.Add (Mathf.CeilToInt (AccountInfo.MyTribe.MasterAvatarInst.CurMPRecover));
		ValueText.Add (Mathf.CeilToInt (AccountInfo.MyTribe.MasterAvatarInst.CurMoveSpeed));
		ValueText.Add (Mathf.CeilToInt (AccountInfo.MyTribe.MasterAvatarInst.CurAttSpeed));
		ValueText.Add (Mathf.CeilToInt (AccountInfo.MyTribe.MasterAvatarInst.CurAtt));
		ValueText.Add (Mathf.CeilToInt (AccountInfo.MyTribe.MasterAvatarInst.CurDef));
		
		
		bool isloop = false;
		// A new avatar only sets the baseline, so a switch never shows the difference between two
		// avatars.
		if(null == lastAvatar || lastAvatar != AccountInfo.MyTribe.MasterAvatarInst)
		{
			lastAvatar = AccountInfo.MyTribe.MasterAvatarInst;
			lastValueText.Clear();
			
			for(int i =0;i<ValueText.Count;++i)
			{
				lastValueText.Add (ValueText[i]);
			}
			isloop = true;
		}
		
		bool litter = false;
        textToFloatUp = string.Empty;
		if(!isloop)
		{
			for(int i=0; i< ValueText.Count;++i)
			{
				Common.DebugLog(LogLevel.Log, ValueText[i] + "  " + lastValueText[i]);
				if(ValueText [i] != lastValueText [i])
				{
					// A rise prints as "HP + 5"; a fall relies on the negative number's own sign,
					// so HP going from 100 to 95 prints "HP-5".
					if(ValueText [i] > lastValueText [i])
					{
						textToFloatUp += (BgText[i] + " + " + (ValueText [i] - lastValueText [i]) + "\n");
					}
					else
					{
						// One fall anywhere marks the whole label as a decrease.
						litter = true;
						textToFloatUp += (BgText[i] + (ValueText [i] - lastValueText [i]) + "\n");
					}
				}
			}
		}
		
		if(textToFloatUp != string.Empty)
		{
			GameObject lableFloatUp = Common.CreateObject(PrefabLableFloatUp, ProgressList[rootIndex].gameObject);
			lableFloatUp.GetComponent<UILabel>().text = textToFloatUp;
			lableFloatUp.transform.localPosition = Vector3.zero;
			// Gains float the label up 60 units; any loss turns it red and moves it down from +60
			// to its start.
			if(!litter)
			{
				lableFloatUp.GetComponent<TweenPosition>().from = lableFloatUp.transform.localPosition;
				lableFloatUp.GetComponent<TweenPosition>().to = lableFloatUp.transform.localPosition + new Vector3(0f,60f,0f);
			}
			else
			{
				lableFloatUp.GetComponent<TweenPosition>().from = lableFloatUp.transform.localPosition + new Vector3(0f,60f,0f);
				lableFloatUp.GetComponent<TweenPosition>().to = lableFloatUp.transform.localPosition;
				lableFloatUp.GetComponent<UILabel>().color = Color.red;
			}
			// Resetting before playing restarts the tween from its new from value.
			lableFloatUp.GetComponent<TweenPosition>().ResetToBeginning();
			lableFloatUp.GetComponent<TweenPosition>().PlayForward();
		}
		
		// The current values become the baseline for the next comparison.
		lastValueText.Clear();
		for(int i =0;i<ValueText.Count;++i)
		{
			lastValueText.Add (ValueText[i]);
		}
		
		// Clearing the slot index makes a later call return early until another click sets it.
		FloatItemIndex=-1;
	}
	
	void UpdateFloat(Avatar avatar)
	{
		// Uses the last clicked slot's bar as the label host.
		CollectCurAvaData (FloatItemIndex);
	}
	
	public override void CloseUI()
	{
		// Hides the tab rather than destroying it.
		SetUIVisible(false);
	}
}
