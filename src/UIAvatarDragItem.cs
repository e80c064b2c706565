/*
 * Shows one avatar as a drag-list entry. Create finds the avatar by its instance ID, and
 * UpdateAvatar shows its icon, or, when no icon sprite is wired, a copy of its model under
 * ModelRoot, with only the head visible if OnlyHead is set. When the drag triggers, the static
 * OnAvatarDragTrigger handler receives the avatar and FinishAction resets the item.
 */
using UnityEngine;

public class UIAvatarDragItem : UIBuildingDragItem
{	
	public delegate void DgtOnDragTrigger(Avatar avatar);
	
	/// <summary>
	/// This is static, so one subscriber receives triggers from every drag item; while it is null,
	/// a trigger only resets the item.
	/// </summary>
	public static DgtOnDragTrigger OnAvatarDragTrigger;

	[HideInInspector]
	public Avatar MyAvatar;
	public bool MultiSelect = false;
	public bool OnlyHead = false;
	
	GameObject m_head_point;
	
    public override void Create(GameBehaviour owner, UIGameBehavier owner_ui, int id)
    {
		base.Create(owner, owner_ui, id);
		
		MyAvatar = WorldManager.Instance.FindAvatarByInstID(id);
		
		UpdateAvatar();
    }
    public void Create(GameBehaviour owner, UIGameBehavier owner_ui, int id, bool not_busy)
    {
		Create(owner, owner_ui, id);
    }
	
	void UpdateAvatar()
	{
		if(MyAvatar == null)
			return;
		
		if(UISpriteIcon != null)
		{
			UISpriteIcon.spriteName = MyAvatar.MyData.Icon;
			UISpriteIcon.MakePixelPerfect();
		}
		else
		if(ModelRoot != null)
		{
			InitMesh();
		}

		if(UILabelName != null)
		{
			UILabelName.text = MyAvatar.MyInst.Name;
		}
	}

	void InitMesh()
	{
		// Destroying the previous copy keeps only one model under ModelRoot across repeated calls.
		if(m_cur_mesh_obj != null)
		{
			GameObject.Destroy(m_cur_mesh_obj);
		}
		
		ModelRoot.transform.localRotation = MyAvatar.ModelRoot.transform.localRotation;
		m_cur_mesh_obj = Common.CreateObject(MyAvatar.PrefabMesh, ModelRoot);
		m_cur_mesh_obj.transform.localRotation = Quaternion.identity;
		m_cur_mesh_obj.transform.localScale = m_org_scale;
		
		MeshRenderer[] meshes = m_cur_mesh_obj.GetComponentsInChildren<MeshRenderer>();
		foreach(MeshRenderer mr in meshes)
		{
			// The last renderer whose name contains the neck point name becomes the head; with
			// OnlyHead false or no match, the whole model stays visible.
			if(OnlyHead && mr.name.Contains(MyAvatar.NeckPointName))
			{
				m_head_point = mr.gameObject;
			}
		}
		
		foreach(MeshRenderer mr in m_cur_mesh_obj.GetComponentsInChildren<MeshRenderer>())
		{
			if(ItemShader != null)
			{
				mr.material.shader = ItemShader;
			}
			// Renderers are hidden only when a head was found, and the head and all its
			// descendants are re-enabled right after this loop.
			if(OnlyHead && m_head_point != null)
			{
				mr.enabled = false;
			}
		}
		
		if(OnlyHead && m_head_point != null)
		{
			m_head_point.GetComponent<MeshRenderer>().enabled = true;
			SetChildVisible(m_head_point);
		}
	}
	void SetChildVisible(GameObject obj)
	{
		foreach(Transform t in obj.transform)
		{
			t.renderer.enabled = true;
			SetChildVisible(t.gameObject);
		}
	}
	
	public override void DoTriggerAction(bool immediately)
	{
		if(OnAvatarDragTrigger != null)
			OnAvatarDragTrigger(MyAvatar);
		
		FinishAction();
	}
	
	protected override void FinishAction()
	{
		Reset(true);
	}
}
