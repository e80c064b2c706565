/*
 * Lists the player's tribe avatars of one type as drag items on a building panel. Create records
 * the type and exclusion mode, and Refresh rebuilds the list. UpdateAvatarList destroys the old
 * items, sorts the world's avatar list and spawns one item per matching avatar.
 */
using UnityEngine;
using CroodsLibs;

public class UIAvatarSelector : UIBuilding 
{
	public enum ExcludeEvent
	{
		HouseOwner,
		InWorking,
	}
	
	public delegate void DgtOnAvatarSelected(Avatar avatar);
	
	public DgtOnAvatarSelected OnAvatarSelected;
	
	public GameObject ItemRoot;
	public GameObject PrefabAvatarItem;
	
	public CroodsLibs.LocalData.AvatarType MyType;
	
	BetterList<GameObject> m_cur_avatar_obj_list;
	
	ExcludeEvent MyExclude;
	
	protected override void Awake()
	{
		base.Awake();
		
		m_cur_avatar_obj_list = new BetterList<GameObject>();
	}
	
	public void Create(Building owner, CroodsLibs.LocalData.AvatarType atype, ExcludeEvent exclude)
	{
		Create(owner);
		
		MyType = atype;
		MyExclude = exclude;
		MyFuncType = CroodsLibs.LocalData.UIFuncType.ProductList;
	}
	
	public override void Refresh()
	{
		base.Refresh();
		
		UpdateAvatarList();
	}
	
	bool TheAvaIsBusy(Avatar myAvatar)
	{
		return false;
	}
	
	/// <summary>
	/// Returns -1 to put a not-busy avatar before a busy one, 1 for the reverse, and 0 otherwise.
	/// </summary>
	int CompareFunc(Avatar left, Avatar right)
	{
		int ret = 0;
		
		if(!TheAvaIsBusy(left) && TheAvaIsBusy(right))
		{
			ret = -1;
		}
		else
		if(TheAvaIsBusy(left) && !TheAvaIsBusy(right))
		{
			ret = 1;
		}
		
		return ret;
	}
	
	void UpdateAvatarList()
	{
		for(int i = 0; i < m_cur_avatar_obj_list.size; i++)
		{
			Destroy(m_cur_avatar_obj_list[i]);
		}
		m_cur_avatar_obj_list.Clear();
		
		BetterList<Avatar> p_list = WorldManager.Instance.TotalAvatarList;
		
		// This sorts WorldManager's list itself, so anything else reading TotalAvatarList sees the
		// new order.
		p_list.Sort(CompareFunc);
		
		for(int i = 0; i < p_list.size; i++)
		{
			Avatar pav = p_list[i];
			if(pav.MyInst.TribeInstID == AccountInfo.MyTribe.ID &&
				pav.MyAvatarType == MyType)
			{
				if(MyExclude == ExcludeEvent.HouseOwner ||
					MyExclude == ExcludeEvent.InWorking)
				{
					bool is_not_busy = false;
					if(MyExclude == ExcludeEvent.InWorking)
					{
						is_not_busy = true;
					}
					
					GameObject item = Common.CreateObject(PrefabAvatarItem, ItemRoot);
					item.GetComponent<UIAvatarDragItem>().Create(OwnerBuilding, this, pav.InstID, is_not_busy);
					item.name = "DragItem_" + pav.ProtoID;
					// The offset uses the number of items added so far, so rows sit at 0, -150 and
					// -300 even when avatars are skipped.
					item.transform.localPosition += new Vector3(0.0f, -150.0f * m_cur_avatar_obj_list.size, 0.0f);
					m_cur_avatar_obj_list.Add(item);
				}
			}
		}
	}
}
