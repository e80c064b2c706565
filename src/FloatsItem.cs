using UnityEngine;

/// <summary>
/// The bait in the pool's float menu. A tap casts the float at the fish root; dragging it hides the
/// menu background, and letting go casts the float where it was dropped.
/// </summary>
public class FloatsItem : MonoBehaviour
{
	[HideInInspector]
	public PoolSelectFloats OwnerMenu;

	private bool m_draged;

	public void Create(PoolSelectFloats owner, int index)
	{
		OwnerMenu = owner;
		gameObject.name = "Floats_" + index.ToString();
	}

	void OnClick()
	{
		if (!m_draged)
		{
			OwnerMenu.OwnerPool.CreateFloat(OwnerMenu.OwnerPool.FishRoot.transform.localPosition);
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (!m_draged)
		{
			m_draged = true;
			OwnerMenu.SetBGVisible(false);
		}
		transform.localPosition += ((Vector3)delta) * WorldManager.Instance.CurAspect;
	}

	void OnPress(bool pressed)
	{
		// The menu hangs under the pool, so its offset plus the item's is the drop point in the
		// pool's space.
		if (!pressed && m_draged)
		{
			OwnerMenu.OwnerPool.CreateFloat(OwnerMenu.transform.localPosition + transform.localPosition);
		}
	}
}
