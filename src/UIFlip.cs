/*
 * Mirrors a UI object and its children across the vertical axis. Awake caches every child label,
 * sprite, position tween and scale tween, and stores the object's local position as the origin.
 * Start and SetFlip both lead to UpdateStatus. UpdateStatus places the object at the origin, with
 * x negated when FaceToLeft is set. On the first switch to the left it also mirrors the cached
 * children. m_cur_to_left is cleared only in Awake, so that child step runs at most once per
 * Awake.
 */
using UnityEngine;
using CroodsLibs;

[ExecuteInEditMode]
public class UIFlip : MonoBehaviour
{
	public bool FaceToLeft = false;

	UILabel[] m_label_list;
	UISprite[] m_sprite_list;
	TweenPosition[] m_tw_position_list;
	TweenScale[] m_tw_scale_list;

	Vector3 m_org_pos;
	bool m_cur_to_left = false;

	void Awake()
	{
		m_label_list = gameObject.GetComponentsInChildren<UILabel>();
		m_sprite_list = gameObject.GetComponentsInChildren<UISprite>();
		m_tw_position_list = gameObject.GetComponentsInChildren<TweenPosition>();
		m_tw_scale_list = gameObject.GetComponentsInChildren<TweenScale>();

		m_cur_to_left = false;
		m_org_pos = 	gameObject.transform.localPosition;
	}

	/// <summary>
	/// Takes the object's local position at call time as the new origin before applying the facing.
	/// </summary>
	public void SetFlip(bool to_left)
	{
		FaceToLeft = to_left;
		m_org_pos = 	gameObject.transform.localPosition;

		UpdateStatus();
	}

	void Start()
	{
		UpdateStatus();
	}

	void UpdateStatus()
	{
		if (FaceToLeft)
		{
			// Only x is negated. For example, an origin of (30, 10, 0) becomes (-30, 10, 0) when
			// facing left.
			transform.localPosition = new Vector3(-m_org_pos.x, m_org_pos.y, m_org_pos.z);
		}
		else
		{
			transform.localPosition = new Vector3(m_org_pos.x, m_org_pos.y, m_org_pos.z);
		}

		if (FaceToLeft && !m_cur_to_left)
		{
			m_cur_to_left = FaceToLeft;

			for (int ii = 0; ii < m_label_list.Length; ++ii)
			{
				UILabel lbl = m_label_list[ii];
				Vector3 lblpos = lbl.gameObject.transform.localPosition;
				// Mirrors the label's span rather than its anchor point. At x = 20 with width 100
				// the span is 20..120, and the new x of -120 gives the span -120..-20.
				lbl.gameObject.transform.localPosition = new Vector3(-lbl.width - lblpos.x, lblpos.y, lblpos.z);
			}

			for (int ii = 0; ii < m_sprite_list.Length; ++ii)
			{
				UISprite spr = m_sprite_list[ii];
				Vector3 sprpos = spr.gameObject.transform.localPosition;

				// Only the left and right pivot families swap sides. Center, top and bottom pivots
				// are left as they are.
				if (spr.pivot == UIWidget.Pivot.Left)
				{
					spr.pivot = UIWidget.Pivot.Right;
				}
				else if (spr.pivot == UIWidget.Pivot.Right)
				{
					spr.pivot = UIWidget.Pivot.Left;
				}

				if (spr.pivot == UIWidget.Pivot.BottomLeft)
				{
					spr.pivot = UIWidget.Pivot.BottomRight;
				}
				else if (spr.pivot == UIWidget.Pivot.BottomRight)
				{
					spr.pivot = UIWidget.Pivot.BottomLeft;
				}

				if (spr.pivot == UIWidget.Pivot.TopLeft)
				{
					spr.pivot = UIWidget.Pivot.TopRight;
				}
				else if (spr.pivot == UIWidget.Pivot.TopRight)
				{
					spr.pivot = UIWidget.Pivot.TopLeft;
				}

				// Scale is assigned rather than multiplied, so any earlier scale on the sprite is
				// replaced by exactly (-1, 1, 1).
				spr.gameObject.transform.localScale = new Vector3(-1, 1, 1);
				spr.gameObject.transform.localPosition = new Vector3(-sprpos.x, sprpos.y, sprpos.z);
			}

			for (int ii = 0; ii < m_tw_position_list.Length; ++ii)
			{
				TweenPosition tp = m_tw_position_list[ii];
				// Negating both endpoints makes position tweens play mirrored, so they stay
				// consistent with the flipped layout.
				tp.from = new Vector3(-tp.from.x, tp.from.y, tp.from.z);
				tp.to = new Vector3(-tp.to.x, tp.to.y, tp.to.z);
			}

			for (int ii = 0; ii < m_tw_scale_list.Length; ++ii)
			{
				TweenScale ts = m_tw_scale_list[ii];
				// Scale tween x is negated too, so the tween keeps the -1 x scale set on sprites
				// above instead of undoing it.
				ts.from = new Vector3(-ts.from.x, ts.from.y, ts.from.z);
				ts.to = new Vector3(-ts.to.x, ts.to.y, ts.to.z);
			}
		}
	}

}
