/*
 * Base for popup panels. Awake subscribes to drag-control clicks and registers with UIManager. It
 * sorts child tweeners into an open set (enabled, group 0) and a close set (group 99), and wires
 * the close button. Refresh does work only while the panel is marked closed: it reopens the panel
 * through SetUIVisible(true) and replays the open tweens. CloseUI plays the open tweens in
 * reverse, then destroys the object after 0.3 s, or at once if it is inactive or has no open
 * tweens. The static opened and closed events report every visibility change to outside listeners.
 */
using UnityEngine;
using System.Collections;
using CroodsLibs;

public abstract class UIGameBehavier : MonoBehaviour
{
	public static DgtOnUIBehavierOpened OnUIBehavierOpened;
	public static DgtOnUIBehavierClosed OnUIBehavierClosed;

	public  delegate void DgtOnUIBehavierClosed(UIGameBehavier obj);
	public  delegate void DgtOnUIBehavierOpened(UIGameBehavier obj);

	public AudioClip AudioOnCreate;
	public AudioClip AudioOnDestroy;
	public UIButton UIBtnClose;

	[HideInInspector]
	public GameBehaviour Owner;
	[HideInInspector]
	public LocalData.UIFuncType MyFuncType;

	protected UITweener[] m_tw_on_start;
	protected UITweener[] m_tw_on_close;

	protected bool m_is_opened = true;
	public bool IsOpened
	{
		get
		{
			return m_is_opened;
		}
	}

	protected virtual void Awake()
	{
		DragController.OnDragControlClick += OnDragControlClick;

		if (UIManager.Instance != null)
		{
			UIManager.Instance.AddUI(this);
		}

		UITweener[] tweens = gameObject.GetComponentsInChildren<UITweener>();
		BetterList<UITweener> tw_start = new BetterList<UITweener>();
		BetterList<UITweener> tw_end = new BetterList<UITweener>();

		if (tweens != null)
		{
			for (int i = 0; i < tweens.Length; ++i)
			{
				UITweener tw = tweens[i];
				// A group-0 tween must also be enabled to count as an opening animation, while
				// group 99 is taken whether enabled or not.
				if (tw.enabled && tw.tweenGroup == 0)
				{
					tw_start.Add(tw);
				}
				else if (tw.tweenGroup == 99)
				{
					tw_end.Add(tw);
				}
			}
		}

		m_tw_on_start = tw_start.ToArray();
		m_tw_on_close = tw_end.ToArray();

		tw_start.Clear();
		tw_start = null;
		tweens = null;

		if (UIBtnClose != null)
		{
			// Existing handlers are cleared first, so OnClickBtnClose is the close button's only
			// click handler.
			UIBtnClose.onClick.Clear();
			EventDelegate.Add(UIBtnClose.onClick, OnClickBtnClose);
		}

		MyFuncType = LocalData.UIFuncType.None;
		m_is_opened = true;
	}

	protected virtual void OnDestroy()
	{
		DragController.OnDragControlClick -= OnDragControlClick;

		if (UIManager.Instance != null)
		{
			UIManager.Instance.RemoveUI(this);
		}

		Common.PlaySound(AudioOnDestroy);
	}

	public virtual void Create(GameBehaviour owner)
	{
		Owner = owner;
	}

	protected virtual void Start()
	{
		Refresh();
		if (OnUIBehavierOpened != null)
		{
			OnUIBehavierOpened(this);
		}
	}

	public virtual  void Refresh()
	{
		if (!m_is_opened)
		{
			SetUIVisible(true);

			anysdk.AnySDKAnalytics.logTimedEventBegin(gameObject.name);

			Common.PlaySound(AudioOnCreate);
			if (m_tw_on_start != null)
			{
				for (int i = 0; i < m_tw_on_start.Length; i++)
				{
					if (m_tw_on_start[i].tweenGroup == 0)
					{
						UITweener tw = m_tw_on_start[i];
						if (tw is TweenPosition)
						{
							TweenPosition tpstart = tw as TweenPosition;
							// Snaps the panel to the tween's start so it sits there during the 0.2
							// s wait instead of at its last position.
							transform.localPosition = tpstart.from;
							StartCoroutine(WaitToStartTween(tpstart));
						}
						else
						{
							tw.ResetToBeginning();
							tw.PlayForward();
						}
					}
				}
			}
		}
	}

	IEnumerator WaitToStartTween(TweenPosition tpstart)
	{
		yield return new WaitForSeconds(0.2f);
		tpstart.ResetToBeginning();
		tpstart.PlayForward();
	}

	public virtual void SetUIVisible(bool visible)
	{
		// Acts only on an actual change, so repeated calls with the same value fire no events and
		// leave the active state alone.
		if (m_is_opened != visible)
		{
			m_is_opened = visible;
			if (m_is_opened)
			{
				if (OnUIBehavierOpened != null)
				{
					OnUIBehavierOpened(this);
				}
			}
			else if (!m_is_opened && OnUIBehavierClosed != null)
			{
				OnUIBehavierClosed(this);
			}

			gameObject.SetActive(m_is_opened);
		}
	}

	public virtual void OnDragControlClick(GameObject obj)
	{
		if (gameObject != null && gameObject.activeSelf)
		{
			// A click on the owner's own object keeps the panel open; a click on anything else, or
			// any click when there is no owner, closes it.
			if (Owner == null || obj != Owner.gameObject)
			{
				CloseUI();
			}
		}
	}

	public virtual void OnClickBtnClose()
	{
		CloseUI();
	}

	protected virtual void Update()
	{
		// Every opened panel checks this in its own Update, so one Escape press closes all open
		// panels in the same frame.
		if (m_is_opened && Input.GetKeyDown(KeyCode.Escape))
		{
			CloseUI();
		}
	}

	public virtual void CloseUI()
	{
		if (gameObject == null)
		{
			return;
		}

		// The animated path needs an active object because Unity cannot start a coroutine on an
		// inactive one, so inactive panels are destroyed directly.
		if (gameObject.activeSelf && m_tw_on_start != null && m_tw_on_start.Length > 0)
		{
			for (int i = 0; i < m_tw_on_start.Length; i++)
			{
				if (m_tw_on_start[i].tweenGroup == 0)
				{
					m_tw_on_start[i].ResetToBeginning();
					m_tw_on_start[i].PlayReverse();
				}
			}

			StartCoroutine(WaitToDestroyUI());
		}
		else
		{
			DestroyUI();
		}

		// Guarded by m_is_opened, so the analytics end and the closed event fire once even if
		// CloseUI is called again during the 0.3 s delay.
		if (m_is_opened)
		{
			m_is_opened = false;

			anysdk.AnySDKAnalytics.logTimedEventEnd(gameObject.name);

			if (OnUIBehavierClosed != null)
			{
				OnUIBehavierClosed(this);
			}
		}
	}

	IEnumerator WaitToDestroyUI()
	{
		yield return new WaitForSeconds(0.3f);
		DestroyUI();
	}

	protected void DestroyUI()
	{
		GameObject.Destroy(gameObject);
	}


}
