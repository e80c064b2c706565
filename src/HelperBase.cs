/*
 * Runs one guided helper step as a Unity component. Start lets the subclass load the step, and
 * PreInitialHelper builds a hidden mask and god dialog from prefabs. ShowDialog then queues the
 * step's lines. Each line goes to the god dialog (Type 1) or to the subclass's avatar talk, and
 * moves on through outside calls to TryShowNextDialog or a one-second autopilot coroutine. When
 * the queue is empty, the stage moves from InDialog to EndDialog, and the indicator or a manual
 * finish follows. ClearResources removes what PreInitialHelper built, and OnDestroy calls it.
 */
using System.Collections;
using System.Collections.Generic;
using static CroodsLibs.LocalData;
using UnityEngine;

public abstract class HelperBase : MonoBehaviour
{
    public GameObject PrefabUIIndicator;
    public GameObject PrefabUIDialog;
    /// <summary>
    /// Start can switch this on from the account option but never switches it off, so an inspector
    /// setting of true always holds.
    /// </summary>
    public bool AutoPilot;

    [HideInInspector]
    public HelperData CurHelperData;
    /// <summary>
    /// Awake creates this so the queue is never null before ShowDialog replaces it.
    /// </summary>
    protected Queue<DialogData> m_dialog_queue;

    protected GameObject m_cur_mask_obj;
    protected UIGodDialog m_cur_god_dialog;
    protected UIHelpIndicator m_cur_indicator;

    /// <summary>
    /// Only PreInitialHelper sets this. ClearResources resets it, so teardown runs at most once per
    /// initialization.
    /// </summary>
    protected bool m_has_initialized;

    protected abstract void LoadCurHelper();
    protected abstract bool ShowAvatarTalk(DialogData dialog);
    protected abstract void CloseAvatarTalk();
    protected abstract void ShowIndicator();
    public abstract void PreFinishHelper(bool trigger_finish);
    protected abstract void FinishHelper(bool trigger_finish);

    protected virtual void ClearResources()
    {
        if (m_has_initialized)
        {
            CloseAvatarTalk();

            if (m_cur_god_dialog != null)
            {
                Destroy(m_cur_god_dialog.gameObject);
                m_cur_god_dialog = null;
            }

            if (m_cur_indicator != null)
            {
                Destroy(m_cur_indicator.gameObject);
                m_cur_indicator = null;
            }

            if (m_cur_mask_obj != null)
            {
                UIMask cur_mask = m_cur_mask_obj.GetComponent<UIMask>();
                if (cur_mask != null)
                {
                    cur_mask.ResetButton();
                }
                Destroy(m_cur_mask_obj);
                m_cur_mask_obj = null;
            }
            m_has_initialized = false;
        }
    }

    protected virtual void Awake()
    {
        m_dialog_queue = new Queue<DialogData>();
    }

    protected virtual void OnDestroy()
    {
        ClearResources();
    }

    protected virtual void Start()
    {
        if (AccountInfo.Option.AutoPilot)
        {
            AutoPilot = true;
        }

        LoadCurHelper();
    }

    protected virtual void PreInitialHelper()
    {
        if (!string.IsNullOrEmpty(CurHelperData.PrefabName))
        {
            // The mask is loaded only when a prefab name is set. A failed load leaves
            // m_cur_mask_obj null, and ClearResources accepts that.
            GameObject mask_obj = (GameObject)ResourceManager.Instance.Load(ResourceManager.ResourceType.Helper, CurHelperData.PrefabName);
            if (mask_obj != null)
            {
                m_cur_mask_obj = Common.CreateObject(mask_obj, Common.Instance.UILayer);

                UIMask cur_mask = m_cur_mask_obj.GetComponent<UIMask>();
                if (cur_mask != null)
                {
                    cur_mask.Create(this, CurHelperData.Icon, AutoPilot);
                }
                m_cur_mask_obj.SetActive(false);
            }
        }

        // An existing god dialog is reused, so calling this again does not create a second one.
        if (PrefabUIDialog != null && m_cur_god_dialog == null)
        {
            GameObject obj = Common.CreateObject(PrefabUIDialog, Common.Instance.UILayer);
            m_cur_god_dialog = obj.GetComponent<UIGodDialog>();
            obj.SetActive(false);
        }

        m_has_initialized = true;
    }

    /// <summary>
    /// Queues the step's lines and shows the first; clicks or the autopilot show the rest.
    /// </summary>
    protected virtual void ShowDialog()
    {
        CurHelperData.MyStage = HelperStage.InDialog;
        // Builds a new queue from the list for DialogID, which drops any lines left over from an
        // earlier step.
        m_dialog_queue = new Queue<DialogData>(CroodsLibs.LocalDataManager.Instance.DataBank.DialogDB[CurHelperData.DialogID]);
        ShowNextDialog(false);
    }

    protected virtual void ShowNextDialog(bool close_prev)
    {
        if (close_prev)
        {
            CloseAvatarTalk();
            CloseGodDialog();
        }

        if (m_dialog_queue.Count == 0)
        {
            FinishDialog();
        }
        else
        {
            DialogData dialog = m_dialog_queue.Dequeue();

            int speaker = dialog.RoleID;
            // RoleID 0 means the master avatar of the player's tribe. A negative RoleID shows
            // nothing, so the line only waits for the autopilot or the next call.
            if (speaker == 0) speaker = AccountInfo.MyTribe.MasterAvatarInst.ProtoID;
            if (speaker > 0)
            {
                string manual = dialog.Words;
                if (dialog.Type == 1)
                {
                    if (m_cur_god_dialog != null)
                    {
                        m_cur_god_dialog.gameObject.SetActive(true);
                        m_cur_god_dialog.Talk(speaker, manual);
                    }
                    // Passing false means a god-dialog line may show the indicator but never
                    // finishes the helper.
                    TryShowIndicator(false);
                }
                else
                {
                    // When the subclass declines to show a line, the next line is shown at once
                    // with the same close_prev.
                    if (!ShowAvatarTalk(dialog))
                    {
                        ShowNextDialog(close_prev);
                        return;
                    }
                }
            }

            if (AutoPilot)
            {
                // One coroutine is started per shown line; a recursive skip leaves the timer to
                // the call that shows the next line.
                StartCoroutine(WaitToAutoDialog());
            }
        }
        
    }

    protected void CloseGodDialog()
    {
        if (m_cur_god_dialog != null)
        {
            m_cur_god_dialog.gameObject.SetActive(false);
        }
    }

    protected virtual void FinishDialog()
    {
        // The stage check makes repeated calls, from the empty-queue path or TryShowNextDialog,
        // act only once.
        if (CurHelperData.MyStage == HelperStage.InDialog)
        {
            CurHelperData.MyStage = HelperStage.EndDialog;
            TryShowIndicator(true);
        }        
    }

    protected IEnumerator WaitToAutoDialog()
    {
        // This is a fixed one-second delay. TryShowNextDialog ignores the call if the stage has
        // already left InDialog.
        yield return new WaitForSeconds(1f);
        TryShowNextDialog();
    }

    protected virtual void TryShowIndicator(bool check_finish)
    {
        // With no indicator target, the step ends with its dialog. Only the finishing call, with a
        // Manual trigger, reaches PreFinishHelper(false).
        if (CurHelperData.MyIndicatorTargetType == HelperTargetType.None)
        {
            if (check_finish)
            {
                if (CurHelperData.MyFinishTriggerType == HelperTriggerType.Manual)
                {
                    PreFinishHelper(false);
                }
            }
            return;
        }

        // ShowIndicator runs only when an indicator object exists.
        if (m_cur_indicator != null)
        {
            ShowIndicator();
        }
    }

    public virtual void TryShowNextDialog()
    {
        if (CurHelperData.MyStage == HelperStage.InDialog)
        {
            // If lines remain, the current line is closed and the next shown. If the queue is
            // empty, the dialog finishes only when no indicator is present.
            if (m_dialog_queue.Count > 0)
            {
                ShowNextDialog(true);
            }
            else if (m_cur_indicator == null)
            {
                FinishDialog();
            }
        }
    }

}
