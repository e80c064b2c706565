/*
 * Drives the house panel's header and tabs. Awake registers three left-side function tabs. Each
 * Refresh rebuilds the resident's name, level tip and avatar icon, then reselects the current tab.
 * When the building has a resident, a button opens or closes a hero info pad and slides the panel
 * with a position tween. With no resident, the header shows the empty text and the pad button does
 * nothing.
 */
using UnityEngine;


public class UIHouse : UITabPanelBase
{
    public GameObject PrefabHeroIcon;
	public GameObject IconRoot;
    public UILabel UILabelName;
    public GameObject PrefabFuncContentMakeup;

    public GameObject PrefabHeroInfoPad;
    public GameObject HeroInfoRoot;

    public UILabel UILabelTipsTitle;
    public UILabel UILabelTipsValue;

    private GameObject m_cur_icon_obj;

    private GameObject HeroInfoPad = null;

    protected override void Awake()
    {
        base.Awake();

        // Clearing first keeps out any tabs added earlier, so the tab IDs stay 0, 1 and 2 in the
        // order added here.
        FuncTabList.Clear();

        FuncMenu menu;
        menu = new FuncMenu();
        menu.ID = 0;
        menu.Name = Localization.Get("Household");
        menu.OnRight = false;
        FuncTabList.Add(menu);

        menu = new FuncMenu();
        menu.ID = 1;
        menu.Name = Localization.Get("Makeup");
        menu.OnRight = false;
        FuncTabList.Add(menu);

        menu = new FuncMenu();
        menu.ID = 2;
        menu.Name = Localization.Get("Evolution");
        menu.OnRight = false;
        FuncTabList.Add(menu);
    }

    public override void Refresh()
    {
        base.Refresh();

        UpdateStatus();

        // Reselecting CurFunc after UpdateStatus lets the open tab redraw against the freshly
        // updated resident data.
        OnSelectFunc(CurFunc);
    }

    public void SetTips(string title, string value)
    {
        if (UILabelTipsTitle != null)
        {
            UILabelTipsTitle.text = title;
        }
        if (UILabelTipsValue != null)
        {
            UILabelTipsValue.text = value;
        }
    }

    /// <summary>
    /// Whether the pad already exists decides if this click opens or closes it.
    /// </summary>
    void OnBtnHeroInfoPad(GameObject obj0)
    {
        if (OwnerBuilding.BuildingOwner != null)
        {
            if (HeroInfoPad == null)
            {
                GameObject obj;
                obj = Common.CreateObject(PrefabHeroInfoPad, HeroInfoRoot) as GameObject;
                obj.GetComponent<UIHomeHeroInfo>().Create(this, OwnerBuilding.BuildingOwner.MyInst);

                HeroInfoPad = obj;

                // Mirroring the clicked button on X flips its graphic while the pad is open; the
                // close branch restores a scale of 1.
                obj0.transform.localScale = new Vector3(-1, 1, 1);

                gameObject.GetComponent<TweenPosition>().PlayForward();
            }
            else
            {                
                GameObject.Destroy(HeroInfoPad);
                HeroInfoPad = null;

                obj0.transform.localScale = new Vector3(1, 1, 1);

                gameObject.GetComponent<TweenPosition>().PlayReverse();
            }
        }
    }

	private void UpdateStatus()
    {
		// The old icon is destroyed on every refresh, so the null check before creation passes and
		// the icon is rebuilt from the current resident.
		if (m_cur_icon_obj != null)
		{
			GameObject.Destroy(m_cur_icon_obj);	
			m_cur_icon_obj = null;
		}
		
        if (OwnerBuilding.BuildingOwner != null)
        {
			if (UILabelName != null)
			{
				UILabelName.text = OwnerBuilding.BuildingOwner.MyData.Name;
			}

            SetTips(Localization.Get("Level"), 
                OwnerBuilding.BuildingOwner.MyInst.Grade.ToString());

			if (PrefabHeroIcon != null && m_cur_icon_obj == null)
			{
				m_cur_icon_obj = Common.CreateObject(PrefabHeroIcon, IconRoot) as GameObject;
				m_cur_icon_obj.GetComponent<UIAvatarItem>().Create(OwnerBuilding, this, OwnerBuilding.BuildingOwner.MyInst, Common.GameState.Battle);
			}		
		}
        else
        {			
            if (UILabelName != null)
			{
				UILabelName.text = Localization.Get("Empty");
			}

            // Empty title and value blank both tip labels instead of leaving the previous
            // resident's level on screen.
            SetTips(string.Empty, string.Empty);
		}
	}
}
