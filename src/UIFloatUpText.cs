/*
 * Shows a floating name and count label that removes itself when its tween ends. Create shifts the
 * start tween's path by delta and sets the panel depth two above the parent widget's panel. It
 * also colours and fills the labels. A tween-finish callback then leads to CloseUI, which notifies
 * OnFloatUpTextFinish and destroys the object.
 */
using UnityEngine;
using System;

public class UIFloatUpText : MonoBehaviour
{
	public delegate void DgtOnFloatUpTextFinish(UIFloatUpText floatup);
	public DgtOnFloatUpTextFinish OnFloatUpTextFinish;

	public TweenPosition TweenPositionStart;
	public UIPanel UIPanelThis;
	public UILabel UILabelName;
	public UILabel UILabelCount;

	[HideInInspector]
	public GameBehaviour MyParent;
	
	public void Create(GameObject parent, Vector3 delta, Color color, String name, int count)
	{
		String c = "+";
		// Only positive counts get an explicit '+'. For example, 5 shows "+5", -3 shows "-3" with
		// the minus from ToString, and 0 hides the count label.
		if (count < 0)
		{
			c = String.Empty;
		}

		if (TweenPositionStart != null)
		{
			TweenPositionStart.from = TweenPositionStart.from + delta;
			TweenPositionStart.to = TweenPositionStart.to + delta;
		}

		if (UIPanelThis != null && parent != null)
		{
			UIWidget widget = parent.GetComponent<UIWidget>();
			if (widget != null)
			{
				if (widget.panel != null)
				{
					UIPanelThis.depth = widget.panel.depth + 2;
				}
				else
				{
					// Without a panel on the parent widget, NGUI's next free depth for that object
					// is used as the base instead.
					UIPanelThis.depth = NGUITools.CalculateNextDepth(widget.gameObject) + 2;
				}
			}
		}

		if (UILabelName != null)
		{
			UILabelName.color = color;
			UILabelName.text = name;
		}

		if (UILabelCount != null)
		{
			if (count == 0)
			{
				UILabelCount.gameObject.SetActive(false);
			}
			else
			{
				UILabelCount.color = color;
				UILabelCount.text = c + count.ToString();
			}
		}
	}


	public void SetParent(GameBehaviour parent)
	{
		MyParent = parent;
	}

	public void OnTweenFinish()
	{
		CloseUI();
	}

	void OnTweenAlphaFinish()
	{
		CloseUI();
	}

	void CloseUI()
	{
		// The listener is told before destruction is requested.
		if (OnFloatUpTextFinish != null)
		{
			OnFloatUpTextFinish(this);
		}

		GameObject.Destroy(gameObject);
	}
}
