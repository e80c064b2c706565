using UnityEngine;

/// <summary>
/// Count badge on a button; a count of zero or less hides it.
/// </summary>
public class UINums : MonoBehaviour
{
    public UILabel UILabelNums;

    [HideInInspector]
    public int CurNums;

    public void UpdateNums(int nums)
    {
        CurNums = nums;

        if (UILabelNums != null)
        {
            UILabelNums.text = nums.ToString();
        }
        gameObject.SetActive(nums > 0);
    }
}
