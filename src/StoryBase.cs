/*
 * Runs a short scripted cutscene from a StoryInst whose CurStep tells Start where to begin: None
 * runs the trigger, Task runs the task check, Triggered plays the story. Playing shows the screen
 * mask and then takes queued dialogs one at a time, advancing on each drag-controller click. A
 * dialog with a target building first walks its avatar there and waits for the building check-in
 * event before the avatar talks. Helper avatars are cached by proto id and released at the end.
 * The static OnStoryStart and OnStoryFinish delegates report progress to listeners. Create must
 * run before Start, because Start reads MyInst.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

/// <summary>
/// Progress record shared with listeners; the same reference is passed to both story events, so a
/// listener can match it with ==.
/// </summary>
public class StoryInst {
    public int StoryIndex;
    public StoryStep CurStep;
}

//short cutscene
public class StoryBase : MonoBehaviour {
    public delegate void DgtOnStoryStart(StoryInst inst);
    public delegate void DgtOnStoryFinish(StoryInst inst);
    /// <summary>
    /// Static, so one subscription hears every story; listeners must remove themselves when
    /// destroyed.
    /// </summary>
    public static DgtOnStoryStart OnStoryStart;
    public static DgtOnStoryFinish OnStoryFinish;

    [HideInInspector]
    public StoryInst MyInst;
    
    /// <summary>
    /// Consumed first in, first out by ShowNextDialog; once it is empty, the next advance goes to
    /// TryFinishStory.
    /// </summary>
    protected Queue<DialogData> m_dialog_queue;
    /// <summary>
    /// Keyed by avatar proto id; InitialAvatar adds to this and to m_helper_avatar_list together,
    /// and the list is what FinishStory walks to release every helper.
    /// </summary>
    protected Dictionary<int, Avatar> m_helper_avatars;
	protected BetterList<Avatar> m_helper_avatar_list;
    protected Avatar m_cur_avatar;

    /// <summary>
    /// Set only for a dialog that walks to a building, and read by OnBuildingCheckIn to recognise
    /// the arrival it is waiting for.
    /// </summary>
    private Building m_move_target_building;
    private DialogData m_cur_dialog;
    protected virtual void Awake() {
        // The event is static, so OnDestroy must remove this handler or a destroyed story would
        // keep receiving clicks.
        DragController.OnDragControlClick += this.OnDragControlClick;
        m_dialog_queue = new Queue<DialogData>();
        m_helper_avatars = new Dictionary<int, Avatar>();
		m_helper_avatar_list = new BetterList<Avatar>();
    }
    protected virtual void OnDestroy() {
        DragController.OnDragControlClick -= this.OnDragControlClick;
    }

    public virtual void Create(StoryInst inst) {
        MyInst = inst;
        InitialStory();
    }
    
    protected virtual void Start() {
        // Any other step, such as Finished, does nothing here.
        if(MyInst.CurStep == StoryStep.None){
            StartTrigger();
        }else if(MyInst.CurStep == StoryStep.Task){
            CheckTask();
        }else if(MyInst.CurStep == StoryStep.Triggered){
            StartStory();
        }
    }

    private void CheckTask() {
        
    }

    private void OnBattleResult(int task_id) {
		
	}

    protected void InitialStory() {
	}

    /// <summary>
    /// Looks in the cache first, then for an avatar already in the world, and only then builds a
    /// new avatar that starts hidden; a non-null result is cached, so a second call with the same
    /// id returns the same avatar.
    /// </summary>
    private Avatar InitialAvatar(int avatar_id){
        Avatar avatar = null;
        if(m_helper_avatars.ContainsKey(avatar_id)){
            avatar = m_helper_avatars[avatar_id];
        }else{
            avatar = WorldManager.Instance.FindAvatarByProtoID(avatar_id);
            if(avatar == null){
                var avatar_info = AvatarInfo.Instance.GenerateAvatarInst(avatar_id, 0, 0, false);
                avatar = AvatarManager.Instance.CreateAvatar(true, avatar_info.ID, Common.GameState.Home, 0, false, WorldManager.Instance.StartLine);
                avatar.gameObject.SetActive(false);
            }
            if(avatar != null){
                m_helper_avatars.Add(avatar_id, avatar);
                m_helper_avatar_list.Add(avatar);
            }
        }
        return avatar;
    }
	

	/// <summary>
	/// Standby freezes an avatar for a talk: idle animation, out of control and Waiting state.
	/// Release reverses this. Both state checks keep the machine from entering Waiting when it is
	/// already there, or reverting when it is not.
	/// </summary>
	private void UpdateAvatarStatus(Avatar avatar, bool standby){
		if(standby){
            avatar.PlayAnimation("Idle", false);
            avatar.AppendOutOfControl();
            if(!(avatar.CurActStateMachine.CurState is WaitingState)){
                avatar.CurActStateMachine.ChangeState(WaitingState.Instance);
            }
		}else{
            avatar.ReleaseOutOfControl();
            if(avatar.CurActStateMachine.CurState is WaitingState){
                avatar.CurActStateMachine.RevertToPrevState();
            }
        }
    }

    protected virtual void StartTrigger() {
        
    }
    protected virtual void FinishTrigger() {
		// The guard makes this idempotent, which matters because StoryTriggerImmediately may call it
		// from Update.
		if(MyInst.CurStep != StoryStep.Triggered){
        	MyInst.CurStep = StoryStep.Triggered;
        	StartStory();
		}
    }
    /// <summary>
    /// The mask goes up before the first dialog, and OnStoryStart fires only after it; with an
    /// empty queue, TryFinishStory runs before the start event.
    /// </summary>
    protected virtual void StartStory() {
		Common.Instance.ShowMask(true);
        ShowNextDialog();
        if (OnStoryStart != null) {
            OnStoryStart(MyInst);
        }
	}

    protected virtual void ShowNextDialog() {
        // The previous speaker's bubble is closed before the next entry is read, including when
        // the queue is empty.
        CloseAvatarTalk();

        if(m_dialog_queue.Count == 0){
            TryFinishStory();
        }else{
            var para = m_dialog_queue.Dequeue();
            int avatar_id = para.RoleID;
            // An entry whose RoleID is not positive is consumed without showing anything, and the
            // story waits for the next click.
            if(avatar_id > 0){
                if(para.TargetBuildingID > 0 && m_helper_avatars.ContainsKey(para.RoleID)){
                    m_cur_dialog = para;
                    m_cur_avatar = m_helper_avatars[para.RoleID];
                    var buildings = WorldManager.Instance.FindBuildingsByID(para.TargetBuildingID);
                    // If no building matches, the entry is consumed without any walk or talk, and
                    // no check-in handler is added.
                    if(buildings.Length > 0){
                        m_move_target_building = buildings[0];
                        // Control is released so the avatar can walk, and the camera follows it
                        // until it arrives.
                        UpdateAvatarStatus(m_cur_avatar, false);
                        m_cur_avatar.MoveToTargetPos(m_move_target_building);
                        WorldManager.Instance.SetBindingCamera(m_cur_avatar, 1f);
                        Building.OnBuildingCheckIn += this.OnBuildingCheckIn;
                    }
                }else if(ShowAvatarTalk(para) == false){
                    ShowNextDialog();
                }
            }
        }
    }

    void OnBuildingCheckIn(Building building, Avatar avatar){
        // The building event is static and fires for every arrival, so both the building and the
        // avatar must match. Only then is the avatar frozen, the stored dialog spoken and the
        // handler removed.
        if(building == m_move_target_building && avatar == m_cur_avatar){
            UpdateAvatarStatus(avatar, true);
            ShowAvatarTalk(m_cur_dialog);
            
            Building.OnBuildingCheckIn -= this.OnBuildingCheckIn;
        }
    }

    protected virtual void TryFinishStory() {
        
    }
    /// <summary>
    /// The step guard makes repeat calls do nothing. Destroy only takes effect after the current
    /// frame, so OnStoryFinish still runs with this object alive.
    /// </summary>
    protected virtual void FinishStory() {
		if(MyInst.CurStep != StoryStep.Finished){
        	MyInst.CurStep = StoryStep.Finished;
			for(int i = 0; i < m_helper_avatar_list.size; ++i){
				var ava = m_helper_avatar_list[i];
                UpdateAvatarStatus(ava, false);
			}
        	Common.Instance.CloseMask();
        	if (this.gameObject != null) {
        	    GameObject.Destroy(this.gameObject);
        	}
        	if (OnStoryFinish != null) {
        	    OnStoryFinish(MyInst);
        	}
		}
    }

    protected virtual void OnDragControlClick(GameObject obj) {
        ShowNextDialog();
    }

    protected virtual bool ShowAvatarTalk(DialogData dialog) {
		bool suc = false;
		// m_cur_avatar is set even when the avatar has no talk component, so CloseAvatarTalk later
		// targets it; true is returned only when the words were actually shown.
		if (m_helper_avatars.ContainsKey(dialog.RoleID)) {
			m_cur_avatar = m_helper_avatars[dialog.RoleID];
            if(m_cur_avatar.CurAvatarTalk != null){
                if(dialog.BindCamera){
                    WorldManager.Instance.SetBindingCamera(m_cur_avatar, 0.5f);
                }
                m_cur_avatar.FaceTo(dialog.FaceToLeft);
                m_cur_avatar.CurAvatarTalk.Talk(true, dialog.Words, 250, 600);
			    suc = true;
            }
		}
		return suc;
	}

	protected virtual void CloseAvatarTalk() {
		// Null on the first dialog, before any avatar has spoken.
		if (m_cur_avatar != null && m_cur_avatar.CurAvatarTalk != null) {
			m_cur_avatar.CurAvatarTalk.CloseTalk();
		}
	}
}

public class StoryTriggerImmediately : StoryBase {
    protected override void StartTrigger() {
        base.StartTrigger();
        // Starts the story in the same Start call instead of waiting for a frame.
        FinishTrigger();
    }

    /// <summary>
    /// Forces the trigger every frame while the story has not started yet.
    /// </summary>
    void Update(){
        if(MyInst.CurStep == StoryStep.None){
            FinishTrigger();
        }
    }
    
}

public class StoryTriggerTask : StoryBase {
    private void OnBattleResult(int task_id) {
		
	}
}
