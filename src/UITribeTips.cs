/*
 * Shows a tribe instance's grade and star values in two optional labels once Create is called, and
 * destroys its own object on the first drag-controller click or drag.
 */
using UnityEngine;
using CroodsLibs;

public class UITribeTips : MonoBehaviour
{
    public UILabel UILabelGrade;
    public UILabel UILabelRank;

    TribeInst m_tribe_inst;

	void Awake () 
    {
        // Both events go to the same handler; OnDestroy removes both again so the static events
        // don't keep calling a destroyed tip.
        DragController.OnDragControlClick += this.OnDragControlDrag;
        DragController.OnDragControlDrag += this.OnDragControlDrag;
	}

    void OnDestroy()
    {
        DragController.OnDragControlClick -= this.OnDragControlDrag;
        DragController.OnDragControlDrag -= this.OnDragControlDrag;
    }

    public void Create(TribeInst tribe_inst)
    {
        m_tribe_inst = tribe_inst;

        if (UILabelGrade != null)
        {
            UILabelGrade.text = m_tribe_inst.Grade.ToString();
        }

        if (UILabelRank != null)
        {
            UILabelRank.text = m_tribe_inst.Star.ToString();
        }
    }

    void OnDragControlDrag(GameObject obj)
    {
        Destroy(this.gameObject);
    }
}
