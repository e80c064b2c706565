/*
 * A draggable icon for one building type in the structure list. Create loads the building's data
 * and product data by ID and takes its grade. It then builds a small model from the world mesh
 * cache, tints its materials, and, when a part named "DiMian" exists, shows only that part and its
 * children. UpdateStatus counts the existing buildings against the allowed maximum. It then fills
 * the price area with cost items when the building can be built, or with a lock or max-count item
 * when it cannot. Press, trigger and finish events play the Pluck_up and Put_down animations, and
 * a triggered build waits for the current animation to stop.
 */
using UnityEngine;
using System.Collections.Generic;

using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIStructureIcon : UIBuildingDragItem
{
	public GameObject PrefabMaxNumItem;

	//工厂数据
	[HideInInspector] public int BuildingID;
	[HideInInspector] public int HomeGrade;

	private int m_max_count;
	private int m_cur_count;

	// 临时变量
	private Animation m_cur_animation;
	private	string m_cur_anim_name;
	private bool m_waiting_to_build;

	private ProductData m_product_data;
	private BuildingData m_building_data;


	public int MaxCount{get{return m_max_count;}}
	public int CurCount{get{return m_cur_count;}}


	protected override void Awake()
	{
		base.Awake();
		// Until Create sets the real grade, 100 matches the starting lock grade in the content
		// list.
		HomeGrade = 100;
		// The event is reached through the type, so this subscription is removed again in
		// OnDestroy.
		WorldManager.OnCreateBuilding += OnBuildingCreated; 
	}
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		WorldManager.OnCreateBuilding -= OnBuildingCreated; 
	}

	public override void Create(GameBehaviour owner, UIGameBehavier owner_ui, int id)
	{
		base.Create(owner, owner_ui, id);
		BuildingID = id;
		// Both indexers throw if the ID is missing from either table.
		m_building_data = LocalDataManager.Instance.DataBank.BuildingDB[BuildingID];
		m_product_data = LocalDataManager.Instance.DataBank.ProductDB[BuildingID];
		HomeGrade = m_product_data.BuildingGrade;
        m_waiting_to_build = false;

		if(UILabelName != null)
		{
			UILabelName.text = m_building_data.Name;
		}

		// 移除模型
		foreach (Transform t in ModelRoot.transform) {
			Destroy(t.gameObject);
		}
		m_cur_mesh_obj = null;

		// 统一创建图标小模型，以便归类和保持外观一致
		if(m_cur_mesh_obj == null)
		{
			GameObject buildingmeshInCache=WorldManager.Instance.GetBuildingMeshFromCache(BuildingID);
			// Without a cached mesh there is no model or animation, so the sprite icon stays
			// visible and DoTriggerAction builds at once.
			if(buildingmeshInCache!=null){
				m_cur_mesh_obj = Common.CreateMeshObject(buildingmeshInCache, ModelRoot);
				m_cur_mesh_obj.transform.localPosition = new Vector3(0, 0, -40);
				m_cur_mesh_obj.transform.localRotation = Quaternion.identity;
				m_cur_mesh_obj.transform.localScale = m_org_scale;

				m_cur_animation = m_cur_mesh_obj.GetComponent<Animation>() as Animation;
				
				// 更新大小
				m_building_body_size = Vector3.one * ModelScaleRate;
				
				GameObject di_mian_part = null;
				// 显示染色
				m_cur_mesh_renders = m_cur_mesh_obj.GetComponentsInChildren<MeshRenderer>();
				for(int i=0; i<m_cur_mesh_renders.Length; i++)
				{
					MeshRenderer one_render = m_cur_mesh_renders[i];
					
					if(ItemShader != null){
						Common.GetMaterial(one_render.renderer).shader = ItemShader;
					}
					// Each material's render queue is raised by 30, so it draws later than
					// materials left at their shader's queue.
					Common.GetMaterial(one_render.renderer).renderQueue += 30;
					if(one_render.name.Contains("DiMian")){//如果有"DiMian"则显示替代模型
						di_mian_part = one_render.gameObject;
					}
				}
				// Every renderer is turned off first, then the "DiMian" part and all its
				// descendants are turned back on.
				if(di_mian_part!=null){
					for(int k=0; k<m_cur_mesh_renders.Length; k++)
					{
						MeshRenderer one_render1 = m_cur_mesh_renders[k];
						one_render1.enabled=false;
					}
					
					MeshRenderer di_mian_part_child1=di_mian_part.GetComponent<MeshRenderer>();
					di_mian_part_child1.enabled=true;//MeshRenderer开关
					SetChildTrue(di_mian_part);
				}
				
				// 初始化染色器
				if(m_cur_mesh_color == null && m_cur_mesh_renders.Length > 0)
				{
					if(m_cur_mesh_color == null){
						// The colorizer component is added only once per GameObject and reused on
						// later Create calls.
						m_cur_mesh_color = gameObject.AddComponent<MeshColor>();
					}
					m_cur_mesh_color.UpdateMeshes(m_cur_mesh_renders);
				}
				
				PlayAnimation("Idle");
				
				if(m_cur_mesh_obj != null)
				{
					if(UISpriteIcon != null)
					{
						UISpriteIcon.gameObject.SetActive(false);
					}
				}			
			}
		}
	}

	// 更新状态
	public void UpdateStatus(Building owner)
	{
		OwnerBuilding = owner;
		m_delta_drag = Vector2.zero;

		int home_grade = WorldManager.Instance.MyHome.MyInst.Grade;
		m_max_count = HomeManager.Instance.GetMaxBuildingCount(BuildingID);

		// 获取建筑物当前存在数量
		if(WorldManager.Instance.BuildListByProtoID.ContainsKey(BuildingID))
		{
			m_cur_count = WorldManager.Instance.BuildListByProtoID[BuildingID].size;
		}
		else
		{
			m_cur_count = 0;
		}

		if(UILabelNums != null)
		{
			string num_str = m_cur_count.ToString();
			// NGUI color markup makes the count green while it is below the maximum, for example a
			// green 2 in "2/5".
			if(m_cur_count < m_max_count){
				num_str = "[00ff00]" + num_str + "[-]";
			}
			UILabelNums.text = num_str + "/" + m_max_count.ToString();
		}

		// 设置价格
		// 更新状态
		for(int i=0; i<m_price_obj_list.size; i++){
			Destroy(m_price_obj_list[i]);
		}
		m_price_obj_list.Clear();
		
		// 判断是否满足条件
		if(true == m_max_count > m_cur_count && m_product_data.BuildingGrade <= home_grade)
		{
			Enable = true;

			// 添加材料项
			foreach(KeyValuePair<int, int> p in m_product_data.ProduceResources)
			{
				// 创建这一项
				GameObject resource_obj = Common.CreateObject(PrefabPriceItem, PriceRoot);
				
				// 更新数据
				int storage_left = AccountInfo.MyTribe.GetRemainProductStorage(p.Key);
				resource_obj.GetComponent<UIPriceItem>().Create(ProductType.Product, p.Key, p.Value, storage_left, false);
				m_price_obj_list.Add(resource_obj);
			}
			
			float item_height = 25f;
			float item_width = 50f;
			float available_width = m_box_collider.size.x;
			// This gives the number of 50-unit columns that fit the collider width, capped below
			// at the item count. Example: a width of 180 gives 3 columns. With 5 items, x is -50,
			// 0, 50 and the second row sits 25 higher.
			int min_num = Mathf.FloorToInt(available_width / item_width);
			
			// 如果列数小于最小数量，则用最小数量
			if(m_price_obj_list.size < min_num)
			{
				min_num = m_price_obj_list.size;
			}
			
			// 安排位置，默认应为居中显示
			float start_pos = (-item_width) * min_num/2.0f + item_width/2.0f;
			for(int i=0; i<m_price_obj_list.size; i++)
			{
				float x_pos = start_pos + (i % min_num) * item_width;
				float y_pos = (i / min_num) * item_height;
				m_price_obj_list[i].transform.localPosition = new Vector3(x_pos, y_pos, 0);
			}
		}
		else
		{
			Enable = false;

			// A maximum of zero or less means the building is locked. The lock item gets the owner
			// building's name and this icon's grade.
			if(m_max_count <= 0)
			{
				// 添加锁定描述
				GameObject lock_obj = Common.CreateObject(PrefabLockItem, PriceRoot);
				lock_obj.GetComponent<UILockItem>().Create(OwnerBuilding.MyData.Name, HomeGrade);				
				m_price_obj_list.Add(lock_obj);
			}
			else
			{
				// 添加锁定描述
				GameObject max_num_obj = Common.CreateObject(PrefabMaxNumItem, PriceRoot);
				m_price_obj_list.Add(max_num_obj);
			}
		}
	}
	/// <summary>
	/// Recursive; children under the "DiMian" part without a renderer are skipped, but their
	/// descendants are still visited.
	/// </summary>
	void SetChildTrue(GameObject obj){
		foreach (Transform child_t in obj.transform) {
			if(child_t.renderer != null)
				child_t.renderer.enabled=true;
			SetChildTrue(child_t.gameObject);
		}
	}

	/// <summary>
	/// Pluck_up plays only on the first press. Put_down plays on release unless the drag triggered
	/// or left the area. The base handler runs afterwards, so m_is_press still holds its earlier
	/// value here.
	/// </summary>
	protected override void OnPress(bool press)
	{
		if(Enable)
		{
			if(press)
			{
				if(m_is_press == false)
				{
					PlayAnimation("Pluck_up");
				}
			}
			else
			{
				if(m_is_triggered == false && m_draged_out == false){
					PlayAnimation("Put_down");
				}
			}
		}
		base.OnPress(press);
	}

	/// <summary>
	/// With an animation present and no request for an immediate build, the build waits until
	/// Update sees the animation stop.
	/// </summary>
	public override void DoTriggerAction(bool immediately)
	{
		if(immediately || m_cur_animation == null){
			TryBuild();
		}else{
			m_waiting_to_build = true;
		}
	}

	/// <summary>
	/// Returns the clip length, or 0 when there is no Animation or no clip with that name.
	/// </summary>
	private float PlayAnimation(string anim_name)
	{
		float anim_time = 0f;
		if(m_cur_animation != null)
		{
			m_cur_anim_name = anim_name;
			AnimationClip anim_cilp = m_cur_animation.GetClip(m_cur_anim_name);
			if(anim_cilp != null){
				anim_time = anim_cilp.length;
				m_cur_animation.Play(m_cur_anim_name);
			}
		}
		return anim_time;
	}

	protected override void OnTriggerEnter(Collider collider)
	{
		base.OnTriggerEnter(collider);
		// The flag is read after the base handler on enter, and before it on exit.
		if(m_is_triggered == true){
			PlayAnimation("Put_down");
		}
	}
	protected override void OnTriggerExit(Collider collider)
	{
		if(m_is_triggered == true){
			PlayAnimation("Pluck_up");
		}
		base.OnTriggerExit(collider);
	}

	protected override void Update()
	{
		base.Update();
		if(m_waiting_to_build && m_cur_animation != null && m_cur_animation.isPlaying == false){
			TryBuild();
		}
	}

	private void TryBuild()
	{
		// Clearing the flag stops Update from calling TryBuild again.
		m_waiting_to_build = false;
	}

	private void OnBuildingCreated(Building building)
	{
	}



	// 设置对应的建筑面板是否需要显示
	public override void SetOwnerUIVisible(bool visible)
	{
		// Hides the owner's UI whatever value is passed in.
		OwnerBuilding.ShowUI(false);
	}

	protected override void FinishAction()
	{
		// The icon is reset before the drop animation plays.
		Reset(true);
		PlayAnimation("Put_down");
	}
}
