/*
 * Points a diamond button's click message at funcName on the given object and shows the diamond
 * cost; with no button, nothing is set.
 */
using UnityEngine;


public class UIProductQueueAdd : MonoBehaviour 
{
    public UIButtonMessage BtnDiamond;
    public UILabel LableNeedDiamond;
	
	public void Create( GameObject father, string funcName, int DiamondNumber)
    {
        if (BtnDiamond != null)
        {
            BtnDiamond.target = father;
            BtnDiamond.functionName = funcName;
            LableNeedDiamond.text = DiamondNumber.ToString();
        }
    }
};
