/*
 * Shows a reward popup. Create stores product-ID-to-count rewards and whether the player must tap
 * a box; Start then either opens the reward automatically (after 1 second when a box icon exists,
 * otherwise at once) or shows a tap prompt. DoGetReward reveals the background, spawns the start
 * effect, plays the sound, raises OnGetRewardOpened and schedules the items. ShowRewardItems lays
 * the items out in a centred row with staggered tweens, then enables the finish button. Without a
 * finish button, the popup destroys itself 3 seconds after opening. Create has to run before
 * Start, which reads m_need_click.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CroodsLibs;

public class UIGetReward : MonoBehaviour {

	public delegate void DgtOnGetRewardOpened();
	/// <summary>
	/// Static, so every popup raises the same event; OnGetRewardFinish below belongs to each
	/// instance.
	/// </summary>
	public static DgtOnGetRewardOpened OnGetRewardOpened;

	public delegate void DgtOnGetRewardFinish();
	public DgtOnGetRewardFinish OnGetRewardFinish;

	public EffectBase PrefabEffectStart;

	public GameObject EffectRoot;
	public GameObject PriceRoot;
    public GameObject PriceItem;
    public UIButton UIBtnFinish;
    public UILabel UILabelTitle;
	public UISprite UISpriteItemBG;
	public UIButton UIBtnBoxIcon;

	public AudioClip AudioClipOpen;

	EffectBase m_effect_start;

	Dictionary<int, int> m_rewards;
	bool m_need_click;

	public float ShowItemDelay = 1f;

    void Awake()
    {
        if(UIBtnFinish != null)
        { 
            UIBtnFinish.gameObject.SetActive(false);
        }
		if(UISpriteItemBG != null)
		{
			TweenScale tween_scale = UISpriteItemBG.gameObject.GetComponent<TweenScale>();
			if(tween_scale != null)
			{
				// Snaps the background to the tween's start scale so it does not show at full size
				// before the tween plays.
				UISpriteItemBG.gameObject.transform.localScale = tween_scale.from;
			}
		}
    }

    void OnDestroy()
    {
        if (OnGetRewardFinish != null)
        {
            // Fires however the popup goes away: close button, auto-close timer, or destruction of
            // a parent.
            OnGetRewardFinish();
        }
    }

	public void Create(StorageInst[] products, bool need_click)
	{
		m_rewards = new Dictionary<int, int>();
		for(int i = 0; i < products.Length; i++)
		{
			int p_id = products[i].ProductID;
			int p_count = products[i].Count;
			// Dictionary.Add throws ArgumentException if two entries share a product ID; they are
			// not summed.
			m_rewards.Add(p_id, p_count);
		}
		m_need_click = need_click;
	}

	public void Create(Dictionary<int, int> products, bool need_click)
	{
		// Keeps the caller's dictionary itself, so changes made to it before the items are shown
		// will appear.
		m_rewards = products;
		m_need_click = need_click;
	}

	public void SetTitle(string title)
	{
		if(UILabelTitle != null)
		{
			UILabelTitle.text = title;
		}
	}

    void ShowRewardItems()
    {
        if (m_rewards != null)
        {
			float item_dur = 0;
			float item_space = 100f;
            // Centres the row on zero. With 3 items and a spacing of 100, this gives -150 + 50 =
            // -100, placing the items at -100, 0 and 100; with 2 items they sit at -50 and 50.
            float center_pos = - item_space * m_rewards.Count/2 + item_space/2;

			int index = 0;
            foreach (KeyValuePair<int, int> kv in m_rewards)
            {
                int pID = kv.Key;
                int pCount = kv.Value;
                GameObject item_obj = Common.CreateObject(PriceItem, PriceRoot);
                item_obj.GetComponent<UIPriceItem>().Create(LocalData.ProductType.Product, pID, pCount, -1, false);

				Vector3 local_pos = new Vector3(center_pos + item_space*index, 0, 0);
				item_obj.transform.localScale = Vector3.zero;

				TweenScale tween_scale = item_obj.GetComponent<TweenScale>();
				if(tween_scale != null)
				{
					// Each item starts one tween duration after the previous one. Without a scale
					// tween, the rotation delay uses the last known duration, which is 0 for the
					// first item.
					item_dur = tween_scale.duration;
					tween_scale.delay = item_dur * index;
					tween_scale.PlayForward();
				}

				TweenRotation tween_rotate = item_obj.GetComponent<TweenRotation>();
				if(tween_rotate != null)
				{
					tween_rotate.delay = item_dur * index;
					tween_rotate.PlayForward();
				}
				
				TweenPosition tween_pos = item_obj.GetComponent<TweenPosition>();
				if(tween_pos != null)
				{
					// Items fly out from 100 units above the effect root to their slot in the row.
					Vector3 start_pos = EffectRoot.transform.localPosition + new Vector3(0, 100, 0);
					item_obj.transform.localPosition = start_pos;

					// Falls back to the position tween's duration when no scale tween supplied
					// one.
					if(item_dur == 0)
					{
						item_dur = tween_pos.duration;
					}
					tween_pos.delay = item_dur * index;
					tween_pos.from = start_pos;
					tween_pos.to = local_pos;
					tween_pos.PlayForward();
				}
				else
				{
					item_obj.transform.localPosition = local_pos;
				}

				index++;
            }

            // Fires at count × duration, which is when the last staggered item finishes. This is
            // counted after ShowItemDelay has already passed.
            StartCoroutine(WaitToShowButton(index * item_dur));
        }
    }

    IEnumerator WaitToShowButton(float delay)
    {
        yield return new WaitForSeconds(delay);
        if(UIBtnFinish != null)
        { 
            UIBtnFinish.gameObject.SetActive(true);
        }
    }

    void Start()
    {
		if(UISpriteItemBG != null)
		{
			 // When a tap is required, the background stays hidden until the box is opened.
			 UISpriteItemBG.gameObject.SetActive(!m_need_click);
		}

		if(!m_need_click)
		{
			if(UIBtnBoxIcon != null)
			{
				StartCoroutine(WaitToGetReward());
			}else{
				DoGetReward();
			}
		}else{
			if(UILabelTitle != null)
			{
				UILabelTitle.text = Localization.Get("ClickToOpenReward");
			}
		}
    }

	IEnumerator WaitToGetReward()
	{
		yield return new WaitForSeconds(1f);
		DoGetReward();
	}

	public void OnClickBox()
	{
		if(m_need_click)
		{
			UIButton btn = UIButton.current;
			// Hides the tapped button so the box cannot be opened twice, because m_need_click
			// stays true.
			btn.gameObject.SetActive(false);

			DoGetReward();
		}
	}

	void DoGetReward()
	{
		if(UIBtnBoxIcon != null)
		{
			UIBtnBoxIcon.gameObject.SetActive(false);
		}

		if(UISpriteItemBG != null)
		{
			UISpriteItemBG.gameObject.SetActive(true);
		}

		// The null check keeps a second call from spawning another start effect.
		if (PrefabEffectStart != null && m_effect_start == null)
		{
			m_effect_start = EffectManager.Instance.CreateEffect(true, PrefabEffectStart.gameObject, EffectRoot);
		}

		StartCoroutine(WaitToShowRewardItems());

		if(UIBtnFinish == null)
		{
			// With no finish button to press, the popup closes itself.
			StartCoroutine(WaitToClose());
		}

		if(AudioClipOpen != null)
		{
			NGUITools.PlaySound(AudioClipOpen);
		}

		if(OnGetRewardOpened != null)
		{
			OnGetRewardOpened();
		}
	}

	IEnumerator WaitToShowRewardItems()
	{
		yield return new WaitForSeconds(ShowItemDelay);
		ShowRewardItems();
	}

	IEnumerator WaitToClose()
	{
		yield return new WaitForSeconds(3f);
		OnClickClose();
	}

    public void OnClickClose()
    {
        Destroy(gameObject);
    }
}
