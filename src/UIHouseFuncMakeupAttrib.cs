/*
 * Fills one attribute bonus row. The label shows the value with a leading plus, so 5 becomes "+5",
 * and the icon sprite name is chosen by attribute type; it stays empty for any type outside the
 * four cases.
 */
using UnityEngine;
using static CroodsLibs.LocalData;

public class UIHouseFuncMakeupAttrib : MonoBehaviour 
{
	public UISprite SpriteIcon;
	public UILabel LableAddValue;

	public void Create(AttribType attribType,int atrValue)
	{
		LableAddValue.text = "+"+atrValue.ToString();
		string strIcon = string.Empty;
		switch (attribType)
		{
		case CroodsLibs.LocalData.AttribType.Agile: strIcon = "PropertyLingqiao"; break;
		case CroodsLibs.LocalData.AttribType.Intel: strIcon = "PropertyZhihui"; break;
		case CroodsLibs.LocalData.AttribType.Stength: strIcon = "PropertyLIliang"; break;
		case CroodsLibs.LocalData.AttribType.Physx: strIcon = "PropertyTizhi"; break;
		}
		SpriteIcon.spriteName = strIcon;
	}
}
