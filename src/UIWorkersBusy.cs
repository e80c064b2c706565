/*
 * Offers finishing a building's construction or upgrade at once for diamonds. Create reads the
 * building's current state: a build state costs BuildTime, an upgrade state MyInst.UpgradeTime,
 * and any other state 0, converted through ConvertTimeToDiamond into the price label. Confirm
 * checks the state again at click time and calls the matching finish method. Success destroys the
 * panel and fires OnPurchaseConfirm; failure goes through the close path, which fires
 * OnPurchaseCancel, and then shows the not-enough-diamonds dialog.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

/// <summary>
/// 建造/升级加速功能
/// </summary>
public class UIWorkersBusy : MonoBehaviour
{
    public delegate void DgtOnPurchaseConfirm();
    public delegate void DgtOnPurchaseCancel();
    public DgtOnPurchaseConfirm OnPurchaseConfirm;
    public DgtOnPurchaseCancel OnPurchaseCancel;
    public UIButton UIBtnConfirm;
    public UIButton UIBtnClose;
    public UILabel UILabelMoney;

    private Building m_busy_building;

    public void Create(Building building)
    {
        m_busy_building = building;

        float total_time = 0f;

        if(m_busy_building.CurStateMachine.CurState is BuildingBuildState)
        {
            total_time = m_busy_building.BuildTime;
        }
        else if(m_busy_building.CurStateMachine.CurState is BuildingUpgradeState)
        {
            total_time = m_busy_building.MyInst.UpgradeTime;
        }

        int money_needed = CommonManager.Instance.ConvertTimeToDiamond(total_time);

        if (UILabelMoney != null)
        {
            UILabelMoney.text = money_needed.ToString();
        }
    }

    public void OnClickConfirm()
    {
        bool finished = false;

        if (m_busy_building.CurStateMachine.CurState is BuildingBuildState)
        {
            finished = m_busy_building.FinishBuildImmediately();
        }
        else if (m_busy_building.CurStateMachine.CurState is BuildingUpgradeState)
        {
            finished = m_busy_building.FinishUpgradeImmediately();
        }

        // finished stays false when the building is in neither state, which also leads to the
        // not-enough-diamonds dialog.
        if (finished)
        {
            this.CloseUI();
            if (OnPurchaseConfirm != null)
            {
                OnPurchaseConfirm();
            }
        }
        else
        {
            OnClickButtonClose();
            UIManager.Instance.ShowDiamondNotEnoughDialog();
        }
    }

    public void OnClickButtonClose()
    {
        this.CloseUI();
        if (OnPurchaseCancel != null)
        {
            OnPurchaseCancel();
        }
    }

    private void CloseUI()
    {
        GameObject.Destroy(this.gameObject);
    }


}
