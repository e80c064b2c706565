/*
 * Panel for one tribe's power: a slider, a percentage label, the extra food cost, a recovery
 * countdown, and buttons to restore one point or fill up. Create binds a tribe and its powered
 * avatar and calls UpdatePower. UpdatePower runs again whenever the static power event reports a
 * change for that tribe, and a once-per-second tick projects time-based recovery between those
 * refreshes. Restoring goes through DoAddPower. When resources fall short, the panel hides itself
 * while a diamond dialog is open and reappears on that dialog's cancel or purchase callbacks.
 */
using UnityEngine;
using static CroodsLibs.LocalData;

public class UITribePowerInfo : MonoBehaviour
{
    public delegate void DgtOnUITribePowerInfoUpdate(UITribePowerInfo info_ui);
    public DgtOnUITribePowerInfoUpdate OnUITribePowerInfoUpdate;

    public UILabel UILabelFood;
    public UILabel UILabelFoodExt;
    public UILabel UILabelPower;
    public UILabel UILabelCountdown;

    public UISlider UISliderPower;
    public UIButton UIBtnAddPower;
    public UIButton UIBtnFullPower;

    public UIPriceItem UIPriceProduct;
    public UIPriceItem UIPriceDimonds;

    private CroodsLibs.TribeInst m_tribe_inst;
    private CroodsLibs.AvatarInst m_avatar_inst;
    private UIGameBehavier m_owner_ui;
    private int m_cur_ext_food = 0;
    private bool m_repeat_update;
    private int m_need_product_count = 0;
    private int m_last_power;

    private ConfirmDlg m_confirm_dialog;
    private UIDiamondInstead m_diamond_instead_dlg;

    /// <summary>
    /// Detaches the static event and the diamond dialog's callbacks, so neither calls into this
    /// destroyed panel.
    /// </summary>
    void OnDestroy()
    {
        CroodsLibs.TribeInst.OnTribeInstPowerUpdated         -= OnTribeInstPowerUpdated;
        if (m_diamond_instead_dlg != null)
        {
            m_diamond_instead_dlg.OnPurchaseConfirm    = null;
            m_diamond_instead_dlg.OnPurchaseCancel     = null;
        }
    }

    void Awake()
    {
        CroodsLibs.TribeInst.OnTribeInstPowerUpdated += OnTribeInstPowerUpdated;    
    }

    /// <summary>
    /// Binds the tribe and the avatar whose cost is shown. The event handler ignores everything
    /// until this has run.
    /// </summary>
    public void Create(UIGameBehavier owner_ui, CroodsLibs.TribeInst tribe_inst)
    {
        m_owner_ui = owner_ui;
        m_tribe_inst = tribe_inst;
        m_avatar_inst = m_tribe_inst.GetPoweredAvatarInst();

        m_cur_ext_food = 0;

        UpdatePower();
    }

    void OnTribeInstPowerUpdated(CroodsLibs.TribeInst tribe_inst, int nums)
    {
        if (m_tribe_inst != null && tribe_inst.ID == m_tribe_inst.ID)
        {
            // Any change triggers a full refresh, which also starts or stops the countdown tick.
            if (nums != 0)
            {
                UpdatePower();
            }
        }
    }

    void UpdatePower()
    {
        // m_need_product_count stays zero at full power, so OnClickFullPower then does nothing.
        m_need_product_count = 0;
        m_last_power = m_tribe_inst.Power;

        if (UILabelFood != null)
        {
            UILabelFood.text = m_avatar_inst.MyData.Cost.ToString();
        }

        // Below max power the countdown tick runs and the restore buttons and countdown show. At
        // max they hide and the tick is cancelled, with m_repeat_update preventing a second
        // repeating invoke.
        bool need_update = UISliderPower != null && m_tribe_inst.Power < CroodsLibs.CommonManager.Instance.MaxTribePower;
        if (need_update && !m_repeat_update)
        {
            m_repeat_update = true;
            InvokeRepeating("UpdateCountdown", 0, 1.0f);
        }
        else if (!need_update && m_repeat_update)
        {
            m_repeat_update = false;
            CancelInvoke("UpdateCountdown");
        }

        if (UIBtnAddPower != null)
        {
            UIBtnAddPower.gameObject.SetActive(need_update);
        }

        if (UIBtnFullPower != null)
        {
            UIBtnFullPower.gameObject.SetActive(need_update);
        }

        if (UILabelCountdown != null)
        {
            UILabelCountdown.gameObject.SetActive(need_update);
        }

        if (need_update)
        {
            // Restoring to full needs restore_res.Count of its product, and that count is what
            // enables OnClickFullPower. The diamond price is the product's money value times the
            // count, converted by the common manager.
            var restore_res = m_tribe_inst.GetPowerRecoverResources();
            if (UIPriceProduct != null && restore_res != null)
            {
                UIPriceProduct.Create(CroodsLibs.LocalData.ProductType.Product, restore_res.ProductID, restore_res.Count, -1, true);
            }
            if (restore_res != null)
            {
                m_need_product_count = restore_res.Count;
                if (UIPriceDimonds != null)
                {
                    UIPriceDimonds.Create(CroodsLibs.LocalData.ProductType.Diamond, 0, CroodsLibs.CommonManager.Instance.ConvertMoneyToDiamond(restore_res.MyData.Money * restore_res.Count));
                }
            }
        }

        if (UISliderPower != null)
        {
            float power = (float)m_tribe_inst.Power / (float)CroodsLibs.CommonManager.Instance.MaxTribePower;
            UISliderPower.value = power;
        }

        // Listeners are notified after every widget has been updated.
        UpdatePowerValus(m_tribe_inst.Power);

        if (OnUITribePowerInfoUpdate != null)
        {
            OnUITribePowerInfoUpdate(this);
        }
    }

    void UpdateCountdown()
    {
        if (UILabelCountdown != null && UILabelCountdown.gameObject.activeSelf)
        {
            float remain_seconds = 0;
            if (m_tribe_inst != null)
            {
                remain_seconds = m_tribe_inst.GetRemainPowerTime();
            }
            UILabelCountdown.text = Common.GetTimeStringBySeconds((int)remain_seconds, false);

            // Projected power adds time-based recovery. Values are redrawn only when the
            // projection changes, not on every tick, and each UpdatePower resets m_last_power to
            // the stored power.
            var max_power = m_tribe_inst.Power + m_tribe_inst.GetPlusPowerByTime();
            if (m_last_power != max_power)
            {
                m_last_power = max_power;
                UpdatePowerValus(m_last_power);
            }
        }
    }

    private void UpdatePowerValus(int power)
    {
        if (UISliderPower != null)
        {
            float volum_power = (float)(power) / (float)(CroodsLibs.CommonManager.Instance.MaxTribePower);
            UISliderPower.value = volum_power;
        }

        if (UILabelPower != null)
        {
            UILabelPower.text = (power).ToString() + "%";
            // The label color moves from red at 0 to dark green at 100. Color.Lerp clamps t, so 50
            // gives a halfway color.
            float t = power / 100f;
            var position_color = Color.Lerp(Color.red, new Color(0, 0.5f, 0, 1), t);
            UILabelPower.color = position_color;
        }

        if (UILabelFoodExt != null)
        {
            // Extra food is the avatar's cost at this power minus its floored base cost. A base of
            // 10 and an actual cost of 13 show "+3", while zero or less hides the label.
            int new_ext = m_avatar_inst.GetActualCost(power) - Mathf.FloorToInt(m_avatar_inst.MyData.Cost);
            if (m_cur_ext_food != new_ext)
            {
                m_cur_ext_food = new_ext;
            }

            if (m_cur_ext_food > 0)
            {
                UILabelFoodExt.gameObject.SetActive(true);
                UILabelFoodExt.text = "+" + m_cur_ext_food.ToString();
            }
            else
            {
                UILabelFoodExt.gameObject.SetActive(false);
            }
        }
    }

    public void OnClickFullPower()
    {
        if(m_need_product_count > 0)
        {
            var cur_power = m_tribe_inst.Power;
            // Tries to restore all needed points from resources with only_diamond set. If power is
            // unchanged the attempt failed, so the panel hides behind the not-enough-diamonds
            // dialog.
            int final_power = DoAddPower(m_need_product_count, true, true);
            if (final_power == cur_power)
            {
                //cost materials not enough

                this.gameObject.SetActive(false);

                m_confirm_dialog = UIManager.Instance.ShowDiamondNotEnoughDialog();
                m_confirm_dialog.OnDlgConfirm += this.OnDiamondNotEnoughConfirm;
            }
        }
    }

    /// <summary>
    /// Removes itself from the dialog, then shows the panel again only if the player declined; on
    /// confirm the panel stays hidden.
    /// </summary>
    void OnDiamondNotEnoughConfirm(bool confirm)
    {
        if (m_confirm_dialog != null)
        {
            m_confirm_dialog.OnDlgConfirm -= this.OnDiamondNotEnoughConfirm;
        }

        if (!confirm)
        {
            this.gameObject.SetActive(true);
        }
    }

    public void OnClickAddPower()
    {
        var cur_power = m_tribe_inst.Power;
        // Restores one point from resources. If that fails and no substitute dialog exists yet, it
        // offers diamonds for the restore resources and hides the panel until a purchase callback.
        int final_power = DoAddPower(1, true, false);
        if (final_power == cur_power && m_diamond_instead_dlg == null)
        {
            var restore_res = m_tribe_inst.GetPowerRecoverResources();
            if (restore_res != null)
            {
                CroodsLibs.LocalData.ProductData diamond_data = new CroodsLibs.LocalData.ProductData();
                diamond_data.ResourceID1 = restore_res.ProductID;
                diamond_data.ResourceNum1 = restore_res.Count;
                m_diamond_instead_dlg = UIManager.Instance.CreateDiamondInstead(null, diamond_data);
                m_diamond_instead_dlg.OnPurchaseConfirm = this.OnPurchasePowerConfirm;
                m_diamond_instead_dlg.OnPurchaseCancel = this.OnPurchasePowerCancel;
                this.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns the tribe's power after the attempt, or 0 without a tribe, so callers detect failure
    /// by comparing it with the earlier power. AddPower returns the new value. Only a rise is sent
    /// to the server (when online), shown as float-up text of the gain, and redrawn. At max power
    /// it warns instead.
    /// </summary>
    private int DoAddPower(int nums, bool use_res, bool only_diamond)
    {
        int final_power = 0;
        if (m_tribe_inst != null)
        {
            int origin_power = m_tribe_inst.Power;
            if (origin_power < CroodsLibs.CommonManager.Instance.MaxTribePower)
            {
                int final_value = m_tribe_inst.AddPower(nums, use_res, only_diamond);
                if (final_value > origin_power)
                {
                    if (AccountInfo.WorkingOnNetwork)
                    {
                        NetworkDispatcher.Instance.SubmitAddTribeInstPower(m_tribe_inst.ID, nums, use_res, only_diamond);
                    }

                    if (UILabelPower != null)
                    {
                        Common.Instance.CreateFloatUpText(0.1f, UILabelPower.gameObject, Vector3.zero,
                            Localization.Get("Power"), final_value - origin_power);
                        UpdatePowerValus(final_value);
                    } 
                }
            }
            else
            {
                CommonNetwork.Instance.BeginWarning(Localization.Get("NoNeedToAddPower"));
            }

            final_power = m_tribe_inst.Power;
        }

        return final_power;
    }

    void OnPurchasePowerCancel(GameBehaviour owner)
    {
        if (this.gameObject != null)
        {
            this.gameObject.SetActive(true);
        }
    }

    void OnPurchasePowerConfirm(GameBehaviour owner, ProductData pdata)
    {
        if (this.gameObject != null)
        {
            this.gameObject.SetActive(true);
        }
        // After the diamond purchase, the point is added without using resources.
        DoAddPower(1, false, false);
    }
}
