/*
 * Shows one order in a panel: Create looks the order up by id, shows its info text and lays out
 * one price item for each reward. Cancel rejects the order through OrderManager and destroys the
 * panel; confirm does nothing here and is left to subclasses.
 */
using UnityEngine;
using CroodsLibs;

public class UIBaseOrderInfo : MonoBehaviour
{
    public UILabel UILabelInfo;
    public UILabel UILabelName;
    public UISprite UISpriteIcon;
    public GameObject PrefabPriceItem;
    public GameObject RewardRoot;
    public UIButton UIBtnConfirm;
    public UIButton UIBtnCancel;

    protected OrderInst m_cur_order_inst = null;
    public OrderInst MyInst
    {
        get
        {
            return m_cur_order_inst;
        }
    }
    protected BetterList<GameObject> m_cur_price_list = new BetterList<GameObject>();

    protected virtual void Awake()
    {
        m_cur_price_list = new BetterList<GameObject>();
    }

    public virtual void Create(int order_inst_id)
    {
        m_cur_order_inst = OrderInfo.Instance.GetOrderInst(order_inst_id);
        if (UILabelInfo != null)
        {
            UILabelInfo.text = m_cur_order_inst.Info;
        }
        UpdatePriceList();
    }

    private void UpdatePriceList()
    {
        // Needs an order, a prefab and a root; otherwise the existing items are left as they are.
        if (m_cur_order_inst != null && PrefabPriceItem != null && RewardRoot != null)
        {
            for (int i = 0; i < m_cur_price_list.size; i++)
            {
                Destroy(m_cur_price_list[i]);
            }
            m_cur_price_list.Clear();
            for (int i = 0; i < m_cur_order_inst.Rewards.Count; i++)
            {
                StorageInst storage_inst = m_cur_order_inst.Rewards[i];
                GameObject obj = Common.CreateObject(PrefabPriceItem, RewardRoot);
                obj.GetComponent<UIPriceItem>().Create(LocalData.ProductType.Product, storage_inst.ProductID, storage_inst.Count);
                // Uses the count before the add, so three rewards sit at x = 0, 150 and 300.
                obj.transform.localPosition = new Vector3(150 * m_cur_price_list.size, 0, 0);
                m_cur_price_list.Add(obj);
            }
        }
    }

    // 取消这个订单
    public virtual void OnClickCancelOrder()
    {
        // The order stays listed as Rejected in OrderManager until its delete timer runs out;
        // CloseUI then destroys this panel.
        OrderManager.Instance.RejectOrder(m_cur_order_inst);
        CloseUI();
    }

    public virtual void OnClickConfirmOrder()
    {

    }

    protected virtual void CloseUI()
    {
        Destroy(gameObject);
    }
}
