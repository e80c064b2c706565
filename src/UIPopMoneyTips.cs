using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

/// <summary>
/// Tip over the money or woods counter with the tribe's amount and storage capacity; like
/// UITribeTips it removes itself on the next click or drag.
/// </summary>
public class UIPopMoneyTips : MonoBehaviour
{
    public UILabel UILabelNums;

    void Awake()
    {
        DragController.OnDragControlClick += this.OnDragControlDrag;
        DragController.OnDragControlDrag += this.OnDragControlDrag;
    }

    void OnDestroy()
    {
        DragController.OnDragControlClick -= this.OnDragControlDrag;
        DragController.OnDragControlDrag -= this.OnDragControlDrag;
    }

    /// <summary>
    /// Any type other than Money shows woods, as UITribeInfo asks only for those two.
    /// </summary>
    public void Create(TribeInst tribe_inst, ProductType restype)
    {
        if (UILabelNums != null)
        {
            if (restype == ProductType.Money)
            {
                UILabelNums.text = tribe_inst.Money.ToString() + "/" + tribe_inst.MaxMoney.ToString();
            }
            else
            {
                UILabelNums.text = tribe_inst.Woods.ToString() + "/" + tribe_inst.MaxWoods.ToString();
            }
        }
    }

    void OnDragControlDrag(GameObject obj)
    {
        Destroy(this.gameObject);
    }
}
