/*
 * Places the tip under the given parent at its local origin and shows the text.
 */
using UnityEngine;

[AddComponentMenu("NGUI/UI/UITips")]
public class UITips : UIGameBehavier
{
	public UILabel UILabelText;

	public void Create(GameObject parent, string tips)
	{
		transform.parent = parent.transform;
		transform.localPosition = Vector3.zero;
		if (UILabelText != null)
		{
			UILabelText.text = tips;
		}
	}
}
