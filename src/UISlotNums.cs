/*
 * Shows a number on a label, skipping it when no label is set.
 */
using UnityEngine;

public class UISlotNums : MonoBehaviour
{
    public UILabel UILabelNums;

	public void Create(int nums)
    {
        if(UILabelNums!=null)
        {
            UILabelNums.text = nums.ToString();
        }
	}

	
}
