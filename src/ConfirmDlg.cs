/*
 * Builds a confirmation dialog from title, tips, button texts and item lists, reports the player's
 * choice through a callback, then destroys itself. Each longer Create overload first runs the
 * four-argument Create, which fills labels, hides the No button and lays out price items, and then
 * adds a No label, an icon or a reward row on top. The static OnDlgConfirmOpened hook fires from
 * Start, so when Create is called in the same frame as instantiation the hook sees a filled
 * dialog. OnDlgConfirm is per instance and is invoked by the click handler that closes the dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using static CroodsLibs.LocalData;

public class ConfirmDlg : MonoBehaviour {
    public delegate  void DgtOnDlgConfirm(bool confirm);
    public delegate void DgtOnDlgConfirmOpened(ConfirmDlg ownerui);
    /// <summary>
    /// Static, so one handler is shared by every ConfirmDlg, and any instance's OnDestroy clears it
    /// for all of them.
    /// </summary>
    public static ConfirmDlg.DgtOnDlgConfirmOpened OnDlgConfirmOpened;
    public ConfirmDlg.DgtOnDlgConfirm OnDlgConfirm;
    public UIButton UIBtnClose;
    public UIButton UIBtnYes;
    public UIButton UIBtnNo;
    public UILabel LableTips;
    public UILabel LableTitle;
    public UILabel LableBtn;
    public UILabel LableBtnNo;
    public UISprite UISpriteIcon;
    public GameObject PrefabPriceItem;
    public GameObject PriceRoot;
    public GameObject RewardRoot;
    public bool IsVertical = false;
    /// <summary>
    /// Collects every price and reward item object spawned by the Create overloads.
    /// </summary>
    BetterList<GameObject> m_cur_item_list = new BetterList<GameObject>();

    void OnDestroy()
    {
        // Dropping both delegates on destroy releases the objects their handlers captured.
        if (OnDlgConfirmOpened != null)
        {
            OnDlgConfirmOpened = null;
        }

        if (OnDlgConfirm != null)
        {
            OnDlgConfirm = null;
        }
    }
	/// <summary>
	/// Null or empty texts leave the prefab's existing label text in place, and one price item is
	/// spawned under PriceRoot per products entry.
	/// </summary>
	public void Create(string TitleText,string TipsText,string btn_text,Dictionary<int,int> products)
    {
        if (LableTips != null && TipsText != null)
        {
            LableTips.text = TipsText;
        }
        if (LableTitle != null && TitleText != null)
        {
            LableTitle.text = TitleText;
        }
        if (!string.IsNullOrEmpty(btn_text) && LableBtn != null)
        {
            LableBtn.text = btn_text;
        }

        // Hidden so a plain confirm shows only Yes; the longer overloads switch it back on when
        // given a No label.
        if (UIBtnNo != null)
        {
            UIBtnNo.gameObject.SetActive(false);
        }

        if (PrefabPriceItem != null && PriceRoot != null)
        {
            if (products != null)
            {
                // Items are placed by index: 60 units apart going down when vertical, otherwise
                // 100 units apart going right, so index 2 lands at y = -120 or x = 200.
                int cur_index = 0;
                foreach(var cur_pair in products)
                {
                    GameObject cur_obj = Common.CreateObject(PrefabPriceItem, PriceRoot);
                    // Each key/value pair goes to UIPriceItem.Create unchanged, with
                    // ProductType.Product and fixed -1 and false arguments.
                    cur_obj.GetComponent<UIPriceItem>().Create(ProductType.Product, cur_pair.Key, cur_pair.Value, -1, false);
                    if (IsVertical)
                    {
                        cur_obj.transform.localPosition = new Vector3(0, -60 * cur_index, 0);
                    }
                    else
                    {
                        cur_obj.transform.localPosition = new Vector3(100 * cur_index, 0, 0);
                    }
                    m_cur_item_list.Add(cur_obj);
                    cur_index++;
                }
            }
        }
    }

    /// <summary>
    /// Empty strings leave the No button hidden and the icon sprite unchanged.
    /// </summary>
    public void Create(string TitleText, string TipsText, string icon_name,string btn_text, string btnNo_text, Dictionary<int, int> products)
    {
        this.Create(TitleText,TipsText,btn_text,products);
        if (!string.IsNullOrEmpty(btnNo_text) && LableBtnNo != null)
        {
            UIBtnNo.gameObject.SetActive(true);
            LableBtnNo.text = btnNo_text;
        }

        if (!string.IsNullOrEmpty(icon_name) && UISpriteIcon != null)
        {
            UISpriteIcon.spriteName = icon_name;
            // Resizes the sprite to the new sprite's native size so icons of different sizes are
            // not stretched.
            UISpriteIcon.MakePixelPerfect();
        }
    }

    /// <summary>
    /// Adds a second row from rewards under RewardRoot with the same spacing; its index restarts at
    /// 0, so the reward row is laid out independently of the product row.
    /// </summary>
    public void Create(string TitleText, string TipsText, string btn_text, string btnNo_text, Dictionary<int, int> products, Dictionary<int, int> rewards)
    {
        this.Create(TitleText, TipsText, btn_text, products);
        if (!string.IsNullOrEmpty(btnNo_text) && LableBtnNo != null)
        {
            UIBtnNo.gameObject.SetActive(true);
            LableBtnNo.text = btnNo_text;
        }

        if (PrefabPriceItem != null && RewardRoot != null)
        {
            if (rewards != null)
            {
                int cur_index = 0;
                foreach (var cur_pair in rewards)
                {
                    GameObject cur_obj = Common.CreateObject(PrefabPriceItem, RewardRoot);
                    cur_obj.GetComponent<UIPriceItem>().Create(ProductType.Product, cur_pair.Key, cur_pair.Value, -1, false);
                    if (IsVertical)
                    {
                        cur_obj.transform.localPosition = new Vector3(0, -60 * cur_index, 0);
                    }
                    else
                    {
                        cur_obj.transform.localPosition = new Vector3(100 * cur_index, 0, 0);
                    }
                    m_cur_item_list.Add(cur_obj);
                    cur_index++;
                }
            }
        }
    }

    /// <summary>
    /// Hands the now-live dialog to the shared hook so outside code can adjust or track it.
    /// </summary>
    void Start()
    {
        if (OnDlgConfirmOpened != null)
        {
            OnDlgConfirmOpened(this);
        }
    }

    public void OnClickYes()
    {
        if (OnDlgConfirm != null)
        {
            OnDlgConfirm(true);
        }
        CloseUI();
    }

    public void OnClickNo()
    {
        if (OnDlgConfirm != null)
        {
            OnDlgConfirm(false);
        }
        CloseUI();
    }

    public void OnClickClose()
    {
        // Close only sends a false result when the dialog has no visible No button; otherwise it
        // closes without calling back.
        if ((UIBtnNo == null || !UIBtnNo.gameObject.activeSelf) && OnDlgConfirm != null)
        {
            OnDlgConfirm(false);
        }
        CloseUI();
    }

    /// <summary>
    /// Unity defers Destroy to the end of the frame, so the callbacks above run while the dialog
    /// still exists.
    /// </summary>
    void CloseUI()
    {
        Object.Destroy(gameObject);
    }
}
