/*
 * Plays a queued story dialog. Create copies the lines into a queue and stores the hero ID, the
 * before- or after-battle flag and the auto-advance flag. Each ShowNextDialog call dequeues lines
 * until one matches the flag, picks the speaking avatar by role ID, and shows the line in that
 * avatar's talk bubble. A click moves to the next line, or a two-second coroutine does in auto
 * mode. When no matching line is left, FinishDialog removes the avatar, raises OnDialogFinish and
 * destroys the panel.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIStoryDialog : MonoBehaviour {
    
    Queue<DialogData> m_dialog_queue;
	
	Avatar m_cur_avatar;

    [HideInInspector]
    public int HeroID;

	// 左右两边的头像位置
	public GameObject LeftRoot, RightRoot;
	Vector3 m_my_pos, m_enemy_pos;
	
	bool m_afterbattle; // 用来控制是否战后播放，人物向前走动刚后对话

    public delegate void DgtOnDialogFinish();
    public DgtOnDialogFinish OnDialogFinish;

    bool m_auto_pilot = false;

    private void Awake()
    {
        m_dialog_queue = new Queue<DialogData>();

		// Looks up the scene objects by name, replacing any inspector assignment.
		LeftRoot = GameObject.Find("LeftRoot");
		RightRoot = GameObject.Find("RightRoot");
    }

    public void Create(List<DialogData> dialog_list, int hero_id, bool after_battle, bool auto_pilot)
    {
        HeroID = hero_id;
		m_afterbattle = after_battle;
        m_auto_pilot = auto_pilot;

        // 一开始缓存要显示的对话内容
        for (int i = 0; i < dialog_list.Count; i++)
        {
            m_dialog_queue.Enqueue(dialog_list[i]);
        }
    }

	// Use this for initialization
	void Start () {

	}

    private void ShowNextDialog()
    {
        if (m_dialog_queue.Count > 0)
        {
			DialogData cur_dialog = m_dialog_queue.Dequeue();
			// Skips lines meant for the other phase; if the last line taken still does not match,
			// the else branch below finishes the dialog.
			while(cur_dialog.AfterBattle != m_afterbattle && m_dialog_queue.Count > 0)
			{
				cur_dialog = m_dialog_queue.Dequeue();
			}
			
			if(cur_dialog != null && cur_dialog.AfterBattle == m_afterbattle)
			{
	            string content = cur_dialog.Words;
				
				int role_id = HeroID;
				
				// RoleID 0 means the hero speaks, and Words holds variants split by '|' and picked
				// by HeroID. For example, "a|b|c" gives b for HeroID 2 and falls back to the last
				// variant, c, for HeroID 5.
				if (cur_dialog.RoleID == 0)
	            {
	                string[] list = content.Split('|');
					if (list.Length >= HeroID)
		            {
		                content = list[HeroID - 1];
		            }
		            else if (list.Length > 0)
		            {
		                content = list[list.Length - 1];
		            }
	            }
	            else
	            {
	                // 是NPC，不用解析
	                role_id = cur_dialog.RoleID;
	            }
				
				// With a role ID of zero or less no bubble is shown, but the dialog still carries
				// on.
				if (role_id > 0)
				{
					// A new speaker clears and removes the previous avatar before the new one is
					// looked up; the same speaker is reused and only its text changes.
					if (m_cur_avatar != null && m_cur_avatar.ProtoID != role_id)
					{
						ClearAvatar();
					}
					
					if (m_cur_avatar == null)
					{
						// The avatar is set to IdleState and turned by FaceToLeft only when it is
						// first taken for this speaker.
						m_cur_avatar = WorldManager.Instance.FindAvatarByProtoID(role_id);
						m_cur_avatar.CurActStateMachine.ChangeState(IdleState.Instance);
						m_cur_avatar.FaceTo(cur_dialog.FaceToLeft);
					}
					
					if(m_cur_avatar.CurAvatarTalk != null)
					{
						m_cur_avatar.CurAvatarTalk.Talk(true, content, 400, 1000f);
					}
				}
				
				if (m_auto_pilot)
				{
					// In auto mode the next line follows two seconds later; a click in between
					// still advances, and each call starts its own timer.
					StartCoroutine(WaitToAutoDialog());
				}
			}
			else
			{
				FinishDialog();
			}
        }
        else
		{
			FinishDialog();
        }
    }

    IEnumerator WaitToAutoDialog()
    {
        yield return new WaitForSeconds(2f);
        ShowNextDialog();
    }

    private void ClearAvatar()
	{
		if (m_cur_avatar != null)
		{
            if (m_cur_avatar.CurAvatarTalk != null)
            {
                m_cur_avatar.CurAvatarTalk.CloseTalk();
            }
			m_cur_avatar.RemoveAvatar();
			m_cur_avatar = null;
		}
	}

    // 点击，显示下一句话
    private void OnClick()
    {
        ShowNextDialog();
    }

    private void FinishDialog()
    {
        // The avatar is cleared before the listener is told and the panel is destroyed.
        ClearAvatar();
        
        if (OnDialogFinish != null)
        {
            OnDialogFinish();
        }

        GameObject.Destroy(this.gameObject);
    }
}
