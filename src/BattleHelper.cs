/*
 * Specializes the shared helper flow for battle. A coroutine waits 0.1 seconds, moves the current
 * helper data from the default stage to Start, shows the mask object, and opens the dialog if the
 * dialog bank holds its ID. Avatar talk is overridden to return false and the indicator override
 * returns at once.
 */
using UnityEngine;
using System.Collections;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class BattleHelper : HelperBase {

    private int m_cur_battle_helper_id = 0;

    protected override void Awake()
    {
        base.Awake();

        m_cur_battle_helper_id = 0;
    }

    protected override void LoadCurHelper()
    {

    }

    private void StartHelper()
    {
        StartCoroutine(WaitToStartHelper());
    }

    private IEnumerator WaitToStartHelper()
    {
        yield return new WaitForSeconds(0.1f);

        // Only data still at the default stage is started, so running the coroutine again does not
        // restart a helper that has already begun.
        if (CurHelperData != null && CurHelperData.MyStage == default(HelperStage))
        {
            CurHelperData.MyStage = HelperStage.Start;
            if(m_cur_mask_obj != null)
            {
                m_cur_mask_obj.SetActive(true);
            }

            if (CurHelperData != null && CurHelperData.DialogID > 0 && LocalDataManager.Instance.DataBank.DialogDB.ContainsKey(CurHelperData.DialogID))
            {
                ShowDialog();
            }
        }
    }

    protected override bool ShowAvatarTalk(DialogData dialog)
    {
        return false;
    }

    protected override void CloseAvatarTalk()
    {

    }

    protected override void ShowIndicator()
    {
        return;
    }

    public override void PreFinishHelper(bool trigger_finish)
    {
        // Data at the default stage, or already at PreFinish or Finished, is left alone, so
        // repeated calls do not reach FinishHelper again.
        if (CurHelperData.MyStage != default(HelperStage) && CurHelperData.MyStage != HelperStage.PreFinish && CurHelperData.MyStage != HelperStage.Finished)
        {
            CurHelperData.MyStage = HelperStage.PreFinish;
            FinishHelper(trigger_finish);

        }
    }

    protected override void FinishHelper(bool trigger_finish)
    {

    }


}
