/*
 * Fills a panel from the MakeupDB entry for a proto ID: its name, info, icon, and one row for each
 * positive attribute value. Rows stack downward AtrItemH apart. Earlier rows are destroyed first,
 * so calling Create again does not pile them up.
 */
using static CroodsLibs.LocalData;
using System;
using UnityEngine;

[AddComponentMenu("NGUI/UI/UITotemInfo")]
public class UITotemInfo : UIGameBehavier
{
	public GameObject AttribRoot;

	public GameObject PrefabAttribItem;

	public UILabel UILabelName;

	public UILabel UILabelInfo;

	public UISprite UISpriteIcon;

	private BetterList<GameObject> AtrList = new BetterList<GameObject>();

	private float AtrItemH = 43f;

	public void Create(GameBehaviour owner, int protoId)
	{
		Create(owner);
		CroodsLibs.LocalData.MakeupData makeupData = CroodsLibs.LocalDataManager.Instance.DataBank.MakeupDB[protoId];
		if (UILabelName != null)
		{
			UILabelName.text = makeupData.Name;
		}
		if (UILabelInfo != null)
		{
			UILabelInfo.text = makeupData.Info;
		}
		if (UISpriteIcon != null)
		{
			UISpriteIcon.spriteName = makeupData.Icon;
		}
		if (AttribRoot != null && PrefabAttribItem != null)
		{
			for (int i = 0; i < AtrList.size; i++)
			{
				// DestroyImmediate removes the old rows at once, before the new ones are added.
				UnityEngine.Object.DestroyImmediate(AtrList[i]);
			}
			AtrList.Clear();
			// Only attribute types 0 to 3 are shown, cast from the loop index.
			for (int j = 0; j < 4; j++)
			{
				CroodsLibs.LocalData.AttribType atrType = (CroodsLibs.LocalData.AttribType)j;
				float attribValueByType = makeupData.GetAttribValueByType(atrType);
				if (attribValueByType > 0f)
				{
					GameObject gameObject = Common.CreateObject(PrefabAttribItem, AttribRoot);
					gameObject.GetComponent<UIAvatarAttribItem>().Create(atrType, attribValueByType, Color.blue, true, true);
					// AtrList.size counts rows already placed, so the third shown row sits at y =
					// -86.
					gameObject.transform.localPosition = new Vector3(0f, 0f - AtrItemH * (float)AtrList.size, 0f);
					AtrList.Add(gameObject);
				}
			}
		}
	}
}
