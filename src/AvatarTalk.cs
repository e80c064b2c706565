/*
 * Shows a speech bubble for an avatar. Talk sizes the label and background from the text's byte
 * length, places the bubble above the owner's body, and can switch the owner into a talk state
 * that CloseTalk later reverts. Owner must be set, as Create does, before talking. A shared count
 * in Common staggers the draw depth of live bubbles.
 */
using UnityEngine;
using System.Text;
using System.Collections;

public class AvatarTalk : MonoBehaviour {
	public int BGWidthMax = 150;
	public int BGWidthMin = 100;
	public int MarginTotal = 50;
	
	public UILabel UILabelTalk;
	public UISprite UISpriteBG;
	
	public Avatar Owner;
	
	public float RandomTalkDipTime;
	
	Vector3 m_org_pos;
	Vector3 m_org_bg_pos;
	
	UIFlip m_flip;
	
	public TweenScale TweenScaleBG;
	public TweenAlpha TweenAlphaWords;
	
	int m_cur_bg_width;
	
	bool m_stop_walk;
	
	void Awake() {
		if (Common.Instance != null) {
			Common.Instance.TalkCount++;	
		}
		
		m_org_pos = this.transform.localPosition;
		m_org_bg_pos = this.UISpriteBG.gameObject.transform.localPosition;
		
		// Each new bubble adds ten depth steps per live bubble, so the third live bubble draws at
		// +30, above earlier ones; OnDestroy lowers the count again.
		int dp = Common.Instance.TalkCount * 10;
		if (this.UILabelTalk != null) {
			this.UILabelTalk.depth += dp;
		}
		if (this.UISpriteBG != null) {
			this.UISpriteBG.depth += dp;
		}
		
		m_flip = this.GetComponent<UIFlip>();
	}
	
	void OnDestroy()
	{
		if (Common.Instance != null) {
			Common.Instance.TalkCount--;	
		}
	}
	
	public void Create(Avatar owner) {
		Owner = owner;
		
		RandomTalkDipTime = 3.0f;
	}
		
	public void RandomTalk(bool stop_walk) {
		if (HomeManager.Instance != null) {
			
			int group = 0;
			
			var word_list = CroodsLibs.LocalDataManager.Instance.DataBank.GetWordsList(Owner.ProtoID, group);
			
			if (word_list.Count > 0) {
				// NGUITools.RandomRange includes both bounds, so any index from 0 to Count-1 can
				// be picked.
				int idx = NGUITools.RandomRange(0, word_list.Count-1);
				this.Talk(stop_walk, word_list[idx], 300, RandomTalkDipTime);
			}
			else {
				// Yields 1, 2 or 3, choosing one of the localized keys Talk1 to Talk3.
				int r = NGUITools.RandomRange(1, 3);
				this.Talk(stop_walk, Localization.Get("Talk" + r.ToString()), 300, RandomTalkDipTime);
			}
		}
	}
	
	public void Talk(bool stop_walk, string words, int width, float disp_time) {
		// The tweens replay only when the bubble was hidden, so talking again while it is visible
		// just swaps the text.
		if (this.gameObject.activeSelf == false) {
			this.gameObject.SetActive(true);
			if (this.TweenAlphaWords != null) {
				this.TweenAlphaWords.ResetToBeginning();
				this.TweenAlphaWords.PlayForward();
			}
			if (this.TweenScaleBG != null) {
				this.TweenScaleBG.ResetToBeginning();
				this.TweenScaleBG.PlayForward();
			}
		}
		
		// Remembered so that CloseTalk reverts the owner's state only when the last talk changed
		// it.
		m_stop_walk = stop_walk;
		
		BGWidthMax = width;

		byte[] bytes = System.Text.Encoding.Default.GetBytes(words);
		int words_count = bytes.Length;
		int word_size = 24;
		if (this.UILabelTalk != null) {
			word_size = this.UILabelTalk.fontSize;	
		}
		
		// The width is estimated as half a font size per encoded byte and then clamped. For
		// example, 10 bytes at size 24 give 120, plus the 50 margin is 170, which lies within 100
		// to 300, so the label gets 170-50+24 = 144 and the background 204.
		int words_width = (words_count * word_size) / 2;
		
		m_cur_bg_width = words_width + MarginTotal;
		
		if (m_cur_bg_width > BGWidthMax) {
			m_cur_bg_width = BGWidthMax;	
		}
		else if (m_cur_bg_width < BGWidthMin) {
			m_cur_bg_width = BGWidthMin;	
		}
		
		int org_width = this.UISpriteBG.width;
		Vector3 org_bg_pos = this.UISpriteBG.gameObject.transform.localPosition;
		
		if (this.UILabelTalk != null) {
			this.UILabelTalk.width = m_cur_bg_width - MarginTotal + word_size;
			this.UILabelTalk.text = words;
		}
		
		this.UISpriteBG.height = this.UILabelTalk.height + 50;
		this.UISpriteBG.width = this.UILabelTalk.width + 60;
		// Moves the background by half its width change, so growing from 200 to 204 shifts x by
		// +2.
		this.UISpriteBG.gameObject.transform.localPosition = new Vector3(org_bg_pos.x - (org_width - this.UISpriteBG.width) / 2, org_bg_pos.y, org_bg_pos.z);
		
		this.transform.localPosition = m_org_pos + new Vector3(Owner.BodyRect.x, Owner.BodyRect.y, 0) + new Vector3(0, this.UISpriteBG.height - MarginTotal, 0);
		
		if (m_stop_walk) {
			Owner.CurActStateMachine.ChangeState(TalkState.Instance);
		}
		
		// Times of 300 or more schedule no close, leaving the bubble up until CloseTalk is called.
		if (disp_time < 300) {
			StartCoroutine(this.WaitToCloseTalk(disp_time));	
		}
		
		FlipTalk();
	}
	
	public void FlipTalk() {
		if (m_flip != null) {
			m_flip.SetFlip(Owner.CurFaceToLeft);
		}
	}
	
	IEnumerator WaitToCloseTalk(float time) {
		yield return new WaitForSeconds(time);
		CloseTalk();
	}
	
	public void CloseTalk() {
		if (m_stop_walk && Owner.CurActStateMachine != null) {
			Owner.CurActStateMachine.RevertToPrevState();
		}
		// Deactivating also stops any pending WaitToCloseTalk coroutine on this object.
		this.gameObject.SetActive(false);
	}
}
