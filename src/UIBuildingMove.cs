/*
 * Shows the left, right and confirm controls while a building is being repositioned. Each tap
 * steps the owning building one slot, and holding a direction button keeps stepping. Awake wires
 * the button clicks, the hold events and a world-level building-moved event, and every move calls
 * UpdateState to work out which directions are still open. A direction is offered only when the
 * neighbouring slot holds an instantiated building that is not a Mine, Home or Gate. Hiding a
 * direction also stops any repeating step in that direction, and confirming ends move state on the
 * owner before the UI destroys itself.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIBuildingMove : UIBuilding
{
    public UIButton UIBtnMoveLeft;
    public UIButton UIBtnMoveRight;
    public UIButton UIBtnMoveOK;

    protected override void Awake()
    {
        base.Awake();

        // WorldManager.OnBuildingMove is static, so OnDestroy must remove this handler to keep the
        // event from calling UpdateState on a destroyed instance.
        WorldManager.OnBuildingMove += this.OnBuildingMove;

        if (UIBtnMoveLeft != null)
        {
            EventDelegate.Add(UIBtnMoveLeft.onClick, this.OnClickMoveLeft);
            // The button must carry a UIHeroTouchCtl, because the GetComponent result is used
            // without a null check.
            UIBtnMoveLeft.GetComponent<UIHeroTouchCtl>().OnHeroLRPress += this.OnPressMoveLeft;
        }

        if (UIBtnMoveRight != null)
        {
            EventDelegate.Add(UIBtnMoveRight.onClick, this.OnClickMoveRight);
            UIBtnMoveRight.GetComponent<UIHeroTouchCtl>().OnHeroLRPress += this.OnPressMoveRight;
        }

        if (UIBtnMoveOK != null)
        {
            EventDelegate.Add(UIBtnMoveOK.onClick, this.OnClickMoveOK);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (UIBtnMoveLeft != null)
        {
            // The hold handlers and the world event are unsubscribed here so their senders stop
            // referring to this instance once it is gone.
            UIBtnMoveLeft.GetComponent<UIHeroTouchCtl>().OnHeroLRPress -= this.OnPressMoveLeft;
        }

        if (UIBtnMoveRight != null)
        {
            UIBtnMoveRight.GetComponent<UIHeroTouchCtl>().OnHeroLRPress -= this.OnPressMoveRight;
        }

        WorldManager.OnBuildingMove -= this.OnBuildingMove;
    }

    protected override void Start()
    {
        base.Start();
        // Button visibility is computed once here and then refreshed by each building-moved event.
        this.UpdateState();
    }

    private void UpdateState()
    {
        if (OwnerBuilding.MyInst != null)
        {
            if (UIBtnMoveLeft != null)
            {
                bool enable = false;
                // For example, an owner at position 3 checks slot 2, while an owner at position 0
                // gets -1, which fails the lower bound and leaves left hidden.
                int next_position = OwnerBuilding.MyInst.Position - 1;
                // The upper bound excludes the last index of BuildingList: with 10 entries, only
                // positions 0 through 8 can be stepped into.
                if (next_position >= 0 && next_position < WorldManager.Instance.BuildingList.size - 1)
                {
                    Building next_building = WorldManager.Instance.GetBuildingByPosition(next_position);
                    // A swap is offered only with a present, instantiated neighbour whose type is
                    // not Mine, Home or Gate.
                    if (next_building != null && next_building.MyInst != null && next_building.MyType != BuildingType.Mine && next_building.MyType != BuildingType.Home && next_building.MyType != BuildingType.Gate)
                    {
                        enable = true;
                    }
                }

                UIBtnMoveLeft.gameObject.SetActive(enable);
                if (!enable)
                {
                    // This stops a held button from firing further steps once the direction
                    // becomes blocked, for example when the building reaches the end of the valid
                    // range.
                    this.CancelInvoke("OnClickMoveLeft");
                }
            }

            if (UIBtnMoveRight != null)
            {
                bool enable = false;
                int next_position = OwnerBuilding.MyInst.Position + 1;
                if (next_position >= 0 && next_position < WorldManager.Instance.BuildingList.size - 1)
                {
                    Building next_building = WorldManager.Instance.GetBuildingByPosition(next_position);
                    if (next_building != null && next_building.MyInst != null && next_building.MyType != BuildingType.Mine && next_building.MyType != BuildingType.Home && next_building.MyType != BuildingType.Gate)
                    {
                        enable = true;
                    }
                }

                UIBtnMoveRight.gameObject.SetActive(enable);
                if (!enable)
                {
                    this.CancelInvoke("OnClickMoveRight");
                }
            }
        }
    }

    private void OnBuildingMove(Building building, Building next_building)
    {
        // Both arguments are ignored; any building move causes a full re-check of both directions.
        UpdateState();
    }

    public override void CloseUI()
    {
        OwnerBuilding.EndMoveState();
        DestroyUI();
    }

    private void OnPressMoveLeft(bool press)
    {
        if (press)
        {
            // Stepping starts after 0.3 s and repeats every 0.3 s, so a one-second hold fires
            // steps at 0.3, 0.6 and 0.9 s. The method is found by its name string, so renaming
            // OnClickMoveLeft needs this string changed too.
            this.InvokeRepeating("OnClickMoveLeft", 0.3f, 0.3f);
        }
        else
        {
            this.CancelInvoke("OnClickMoveLeft");
        }
    }

    private void OnPressMoveRight(bool press)
    {
        if (press)
        {
            this.InvokeRepeating("OnClickMoveRight", 0.3f, 0.3f);
        }
        else
        {
            this.CancelInvoke("OnClickMoveRight");
        }
    }

    public void OnClickMoveLeft()
    {
        // The argument true requests a step to the left; OnClickMoveRight passes false.
        OwnerBuilding.StartMoveStep(true);
    }
	
    public void OnClickMoveRight()
    {
        OwnerBuilding.StartMoveStep(false);
    }

    public void OnClickMoveOK()
    {
        CloseUI();
    }
}
