/*
 * Shows an overlay above a building under construction, with a build-time progress bar, the
 * diamond cost to finish at once, and a finish button. It subscribes to the static
 * Building.OnBuildingFinishBuild event in Awake, removes itself from it in OnDestroy, and destroys
 * itself when its own building finishes. Create must run to set OwnerBuilding before Update shows
 * any progress.
 */
using UnityEngine;
using CroodsLibs;

public class UIBuildingInBuild : MonoBehaviour {
    /* 预设值 */
    public UIProcessBar ProcessBar;
    public UISprite UISpriteIcon;
    public UILabel UILabelDiamonds;
    public UIButton UIBtnFinish;
    /* 其它变量 */
    [HideInInspector]
    public Building OwnerBuilding = null;
    /* API */

    void Awake() {
        // The event is static, so the matching removal in OnDestroy keeps the handler from being
        // called on a destroyed overlay.
        Building.OnBuildingFinishBuild += new Building.DgtOnFinishBuid(OnBuildingFinishBuild);
    }

    void OnDestroy() {
        Building.OnBuildingFinishBuild -= new Building.DgtOnFinishBuid(OnBuildingFinishBuild);
    }

    public void Create(Building owner) {
        OwnerBuilding = owner;
        if (UILabelDiamonds != null) {
            // The cost is computed once from the full BuildTime, not the time remaining.
            UILabelDiamonds.text = CommonManager.Instance.ConvertTimeToDiamond(OwnerBuilding.BuildTime).ToString();
        }
        if (ProcessBar != null) {
            ProcessBar.SetWidth(200, true);
            ProcessBar.SetTotalTime(OwnerBuilding.BuildTime);
        }
        if (UIBtnFinish != null) {
            // Naming the button with the instance ID tells the finish buttons of different
            // buildings apart.
            UIBtnFinish.name = "BtnFinish_" + OwnerBuilding.MyInst.ID.ToString();
        }
        transform.localPosition = new Vector3(OwnerBuilding.BodyRect.x / 2, 320, -100);
    }
	
	// Update is called once per frame
	void Update () {
        // 更新进度条
        if (ProcessBar != null && OwnerBuilding != null) {
            ProcessBar.UpdateProcessByTime((float)OwnerBuilding.CurBuildTime);
        }
	}

    // 点击加速
    public void OnClickFinish() {
        // Skipped unless ProtoID is positive; the overlay is only destroyed when
        // FinishBuildImmediately returns true.
        if (OwnerBuilding.ProtoID > 0) {
            if (OwnerBuilding.FinishBuildImmediately()) {
                Destroy(this.gameObject);
            }
        }
    }

    void OnBuildingFinishBuild(Building building) {
        if (building == OwnerBuilding) {
            Destroy(gameObject);
        }
    }
}
