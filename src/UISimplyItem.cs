/*
 * Shows a name and a number on two labels; both labels must be set.
 */
using UnityEngine;

public class UISimplyItem : MonoBehaviour {
    public UILabel UILabelName;
    public UILabel UILabelNums;
     
	public void Create(string name, int nums )
    {
        UILabelName.text = name;
        UILabelNums.text = nums.ToString();
	}


}
