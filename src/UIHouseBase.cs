/*
 * Base panel for a house building. It shows the building's name and titles the drop area, and it
 * listens to a global avatar drag event. It destroys itself if that event fires while the house
 * has no resident.
 */
using UnityEngine;
using CroodsLibs;

public class UIHouseBase : UIBuilding
{
	public UILabel UILabelName;
	public UILabel UILabelTitle;
	
	UIAvatarSelector m_cur_ui_avatar_list;
		
	public override void Create (Building owner)
	{
		base.Create (owner);

		if (UILabelName != null)
		{
			UILabelName.text = OwnerBuilding.MyData.Name;
		}
	}

    protected override void Awake()
    {
        base.Awake();

        // The event is static, so the matching removal in OnDestroy is needed or the handler would
        // keep running for a destroyed panel.
        UIAvatarDragItem.OnAvatarDragTrigger += OnAvatarDragTrigger;
    }

    public override void Refresh()
    {
        base.Refresh();

        ShowSelector();
    }
	
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		
		ClosePopObj ();

        UIAvatarDragItem.OnAvatarDragTrigger -= OnAvatarDragTrigger;
	}
		
	void ShowSelector()
	{
		// Any open avatar list popup is closed before the title is reset, so a refresh leaves no
		// old selector on screen.
		ClosePopObj();

        if (UILabelTitle != null)
        {
            UILabelTitle.text = Localization.Get("DropAvatarHere");
        }
	}
			
	void ClosePopObj()
	{
		if (m_cur_ui_avatar_list != null)
		{
            m_cur_ui_avatar_list.CloseUI();
			m_cur_ui_avatar_list = null;
		}
	}
		
	void OnAvatarDragTrigger(Avatar avatar)
	{
		if (OwnerBuilding.BuildingOwner == null)
		{
			Destroy(gameObject);
		}
	}
	
	void OnBuildingOwerChange(Building building)
	{
	}
}
