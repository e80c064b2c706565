using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

/// <summary>
/// Icon and amount of one product, used for prices, costs and rewards. Clicking the item pops up
/// the product's name.
/// </summary>
public class UIPriceItem : MonoBehaviour
{
    public UISprite UISpriteIcon;
    public UISprite UISpriteBG;
    public UILabel UILabelNums;
    public UILabel UILabelName;
    public UIButton UIBtnClick;
    public UIButton UIBtnGet;

    [HideInInspector]
    public int ProductID;

    void Awake()
    {
        if (UIBtnClick != null)
        {
            EventDelegate.Add(UIBtnClick.onClick, OnClickItem);
        }
    }

    /// <summary>
    /// A type other than Product names a basic resource, whose product ID is its type value (Money
    /// is 4). With show_own the label reads "own/count", red while the tribe owns too few.
    /// </summary>
    public void Create(ProductType ptype, int product_id, int count, int own_count = -1, bool show_own = false)
    {
        ProductID = ptype == ProductType.Product ? product_id : (int)ptype;

        if (LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(ProductID))
        {
            ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[ProductID];
            if (UISpriteIcon != null)
            {
                UISpriteIcon.spriteName = pdata.Icon;
            }
            if (UILabelName != null)
            {
                UILabelName.text = pdata.Name;
            }
        }

        if (UILabelNums != null)
        {
            if (show_own)
            {
                UILabelNums.text = own_count.ToString() + "/" + count.ToString();
                if (own_count < count)
                {
                    UILabelNums.color = Color.red;
                }
            }
            else
            {
                UILabelNums.text = count.ToString();
            }
        }
    }

    /// <summary>
    /// hide_nums leaves only the icon; show_name shows the product's name with it.
    /// </summary>
    public void Create(StorageInst inst, int own_count, bool show_own, bool hide_nums, bool show_name = false)
    {
        Create(ProductType.Product, inst.ProductID, inst.Count, own_count, show_own);

        if (UILabelNums != null)
        {
            UILabelNums.gameObject.SetActive(!hide_nums);
        }
        if (UILabelName != null)
        {
            UILabelName.gameObject.SetActive(show_name);
        }
    }

    void OnClickItem()
    {
        if (LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(ProductID))
        {
            CommonNetwork.Instance.ShowPopTips(LocalDataManager.Instance.DataBank.ProductDB[ProductID].Name, gameObject, new Vector3(0, 60, 0));
        }
    }
}
