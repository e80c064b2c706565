/*
 * Provides the draggable icons inside the farm menus. The first drag moves the icon from the popup
 * into the farm root and destroys the popup; later drags move it with the pointer, and releasing
 * it destroys it. When its trigger enters a plot whose name contains the owner's name,
 * DoTriggerAction acts on that plot, so one drag can reach several plots. The base item calls
 * Gathering, and the product item seeds plots in Waiting.
 */
using UnityEngine;
using System.Collections;
using CroodsLibs;

public class UIFarmItem : MonoBehaviour
{
	public delegate void DgtOnDragOut(GameBehaviour owner);
	public static DgtOnDragOut OnDragOut;
	public GameObject PrefabEffectDragging;
	public UISprite UISpriteIcon;
	[HideInInspector]
	public FarmBlock Owner;
	protected GameObject m_cur_dragging_obj;
	protected GameObject m_owner_ui;
	protected bool m_draged;
	protected BoxCollider m_box_collider;
	
	protected virtual void Awake()
	{
		// The collider stays off until WaitToInitial enables it 0.3 seconds after Start, so no
		// trigger fires during that time.
		m_box_collider = GetComponent<BoxCollider>();
		if (m_box_collider != null)
		{
			m_box_collider.enabled = false;
		}
	}
	
	public void Create(FarmBlock owner, GameObject owner_ui)
	{
		Owner = owner;
		m_owner_ui = owner_ui;
	}
	
	protected virtual void Start()
	{
		StartCoroutine(WaitToInitial());
	}
	
	IEnumerator WaitToInitial()
	{
		yield return new WaitForSeconds(0.3f);
		if (m_box_collider != null)
		{
			m_box_collider.enabled = true;
		}
	}
	
	protected virtual void OnDrag(Vector2 delta)
	{
		if (!m_draged)
		{
			m_draged = true;
			gameObject.SetActive(false);
			gameObject.layer = 0;
			gameObject.SetActive(true);
			// The offset is taken from the popup-relative position before reparenting, then added
			// to the owner plot's position inside the farm root.
			Vector3 ypos = transform.localPosition + new Vector3(166, 144, 0);
			transform.parent = WorldManager.Instance.FarmRoot.transform;
			transform.localPosition = new Vector3(Owner.cachedTransform.localPosition.x, Owner.cachedTransform.localPosition.y, 0);
			transform.localPosition += ypos;
			if (m_cur_dragging_obj == null && PrefabEffectDragging != null)
			{
				m_cur_dragging_obj = Common.CreateObject(PrefabEffectDragging, gameObject);
				if (UISpriteIcon != null)
				{
					UISpriteIcon.enabled = false;
				}
			}
			if (m_owner_ui != null)
			{
				GameObject.Destroy(m_owner_ui);
			}
			if (OnDragOut != null)
			{
				OnDragOut(Owner);
			}
			return;
		}
		// Later drag deltas are scaled by the world's current aspect so the icon follows the
		// pointer.
		transform.localPosition += ((Vector3)delta)*WorldManager.Instance.CurAspect;
	}
	
	protected virtual void OnPress(bool pressed)
	{
		if (!pressed)
		{
			if (m_draged)
			{
				m_draged = false;
				GameObject.Destroy(gameObject);
			}
		}
	}
	
	protected virtual void OnTriggerEnter(Collider collider)
	{
		GameObject obj = collider.gameObject;
		if (obj.name.Contains(Owner.name))
		{
			FarmBlock farm = obj.GetComponent<FarmBlock>();
			DoTriggerAction(farm);
		}
	}

	public virtual void DoTriggerAction(FarmBlock farm)
	{
		if (farm.CurStateMachine.CurState is FarmGrowUpState
		    ||farm.CurStateMachine.CurState is FarmPreState) {
			farm.Gathering();
		}
	}
}

public class UIFarmProductItem : UIFarmItem
{
	public GameObject PrefabTriggerTarget;
	public int ProductID;
	
	public void Create(FarmBlock owner, GameObject parent, int id)
	{
		Create(owner, parent);
		Owner = owner;
		ProductID = id;
		LocalData.ProductData product_data = LocalDataManager.Instance.DataBank.ProductDB[ProductID];
		if (UISpriteIcon != null && product_data.Icon != string.Empty)
		{
			UISpriteIcon.spriteName = product_data.Icon;
			UISpriteIcon.MakePixelPerfect();
		}
	}

	public override void DoTriggerAction(FarmBlock farm)
	{
		// Only a plot that exists, has a state machine and is in Waiting is seeded with this
		// item's product.
		if (farm != null && farm.CurStateMachine != null && farm.CurStateMachine.CurState is FarmWaitingState) {
			farm.Seeding(ProductID);
		}
	}
}
