/*
 * Shows an overlay above a producing building: a progress bar over MyInst.ProduceTime, the product
 * icon, the diamond cost and a finish button. Create sets everything once. Update moves the bar
 * and hides the button once the remaining time reaches zero. The finish click only calls
 * OnFinishImmediately, so the effect depends on whoever assigns that handler.
 */
using UnityEngine;
using CroodsLibs;

public class UIBuildingInWork : MonoBehaviour {
    public delegate void DgtOnFinishImmediately();
    /* 变量 */
    public DgtOnFinishImmediately OnFinishImmediately = null;
    /* 预设值 */
    public UIProcessBar ProcessBar;
    public UISprite UISpriteIcon;
    public UIAtlas UIAtlasProduct;
    public UILabel UILabelDiamonds;
    public UIButton UIBtnFinish;
    /* 其它变量 */
    [HideInInspector]
    public Building OwnerBuilding = null;
    /* API */

    public void Create(Building owner,int product_id,string sprite_name) {
        OwnerBuilding = owner;
        float produce_time = OwnerBuilding.MyInst.ProduceTime;
        // Technology buildings keep the icon's existing atlas; every other building switches it to
        // the product atlas before the sprite name is set.
        if (!(OwnerBuilding is BuildingTechnology) && UISpriteIcon != null) {
            UISpriteIcon.atlas = UIAtlasProduct;
        }
        if (UILabelDiamonds != null) {
            // The cost is worked out once from the full production time and is not updated as time
            // passes.
            UILabelDiamonds.text = CommonManager.Instance.ConvertTimeToDiamond(produce_time).ToString();
        }
        if (UISpriteIcon != null) {
            UISpriteIcon.spriteName = sprite_name;
        }
        if (ProcessBar != null) {
            ProcessBar.SetWidth(200, true);
            ProcessBar.SetTotalTime(OwnerBuilding.MyInst.ProduceTime);
        }
        if (UIBtnFinish != null) {
            UIBtnFinish.name = "BtnFinish_" + OwnerBuilding.MyInst.ID.ToString();
        }
        // Placed at half the building's width, at fixed y 320 and z -100.
        transform.localPosition = new Vector3(OwnerBuilding.BodyRect.x / 2, 320, -100);
    }
	
	// Update is called once per frame
	void Update () {
        // 更新进度条
        if (ProcessBar != null && OwnerBuilding != null) {
            float time = OwnerBuilding.CurProduceTime;
            ProcessBar.UpdateProcessByTime(time);
            // Hides the button once the time is zero or below; the activeSelf check stops
            // SetActive from being called again each frame.
            if (time <= 0 && UIBtnFinish != null && UIBtnFinish.gameObject.activeSelf) {
                UIBtnFinish.gameObject.SetActive(false);
            }
        }
	}

    // 点击加速
    public void OnClickFinishImmediately() {
        // With no handler assigned, the click does nothing.
        if (OnFinishImmediately != null) {
            OnFinishImmediately();
        }
    }
}
