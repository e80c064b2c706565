/*
 * Drives one store entry. Create binds the owning store panel and the goods data, looks up the
 * matching product record, shows a 3D model for buildings, makeup and bosses or a flat icon for
 * other goods, and then calls UpdateStatus. UpdateStatus recomputes affordability, price text and
 * button sprite, the built-count limit, Enable, the lock overlay, the remaining-count indicator
 * and the model's gray shading. The gray shading changes only when Enable differs from the value
 * saved after the previous UpdateStatus. OnClickBuy passes the goods to the owner only while the
 * item is enabled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;
using LocalData = CroodsLibs.LocalData;

public class UIStoreItem:MonoBehaviour
{
	public UILabel ItemNameBig;
	public UILabel ItemInfo;
	public UISprite ItemIcon;
	public UISprite HeadIcon;
	public UITexture UITextureBG;
	public GameObject BuildTime;
	public GameObject BgClock;
	public GameObject LimitFrequency;
	public UILabel LableBuildTime;
	public UILabel LableLimitFrequency;
	public UISprite IconPrice;
	public UILabel LablePrice;
	public List<UISprite> ListIconPrice0;
	public List<UILabel> ListLablePrice0;
	public UIButton UIBtnBuy;
	public UINums UINumsIndicator;

	public GameObject ModelRoot;

	public GameObject PrefabLockItem;
	public GameObject LockRoot;

    private GameObject m_cur_mesh_obj;
    private MeshRenderer[] m_cur_mesh_renders;
    private Animation m_cur_animation;
    protected MeshColor m_cur_mesh_color;
    
    public LocalData.GoodsData MyData;
    /// <summary>
    /// UpdateStatus rewrites this only when a product record exists; otherwise it keeps its
    /// previous value, which starts as true.
    /// </summary>
    public bool Enable = true;	//Button是否可用

	private UIStoreContentBase m_owner_ui;
	protected UIAtlas m_org_atlas;
	protected UIAtlas m_gray_atlas;

	private LocalData.ProductData m_product_data;
	/// <summary>
	/// For buildings both counts come from HomeManager and the world list. Other non-makeup
	/// products get a limit of 1, with the current count left at 0.
	/// </summary>
	private int m_max_count;
    private int m_cur_count;
    private int m_next_home_grade;

    /// <summary>
    /// Starts true like Enable, so gray shading is changed only on a real transition.
    /// </summary>
    private bool m_last_enable_state = true;

	private GameObject m_cur_lock_obj;

    public LocalData.ProductData MyProductData{
        get {
            return m_product_data;
        }
    }

	/// <summary>
	/// Disabled or Treasure items report 0; otherwise it is limit minus built, e.g. limit 3 with 1
	/// built gives 2.
	/// </summary>
	public int RemainCount {
		get {
			if (!Enable || this.MyData.MyType == LocalData.StoreType.Treasure) {
				return 0;
			} else {
				return m_max_count - m_cur_count;
			}
		}

	}

    protected virtual void OnDestroy() {

    }

    protected virtual void Start() {

    }

	/// <summary>
	/// Must run before UpdateStatus or OnClickBuy, because both read m_owner_ui and MyData.
	/// </summary>
	public virtual void Create(UIStoreContentBase owner_ui, LocalData.GoodsData gdata){
		m_owner_ui = owner_ui;
		this.MyData = gdata;
		if (ItemInfo != null) {
			ItemInfo.text = this.MyData.Info;
		}
		if (ItemNameBig != null) {
			ItemNameBig.text = this.MyData.Name;
		}
		if (ItemIcon != null && this.MyData.Icon != string.Empty && this.MyData.Icon != null) {
			ItemIcon.spriteName = this.MyData.Icon;
		}

        // Items without a product record skip the model or icon choice here, and all of the Enable
        // logic in UpdateStatus.
        if(LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(this.MyData.TheID)){
            m_product_data = LocalDataManager.Instance.DataBank.ProductDB[this.MyData.TheID];
            m_next_home_grade = m_product_data.BuildingGrade;

            if(this.HeadIcon != null){
                // Both icons are hidden first; the model branches leave them hidden.
                this.HeadIcon.gameObject.SetActive(false);
            }
            if (this.ItemIcon != null) {
				this.ItemIcon.gameObject.SetActive(false);
			}
            //建造物、装饰物 用3D模型渲染
            if(this.MyData.MyType == LocalData.StoreType.Building){
                
                ShowMesh(this.MyData.TheID);
            }else if(this.MyData.MyType == LocalData.StoreType.Makeup){

                ShowMesh(this.MyData.TheID);
            }else if(this.MyData.MyType == LocalData.StoreType.Boss){
                ShowMesh(this.MyData.TheID);
            }else{
                if(this.ItemIcon != null){
                    this.ItemIcon.gameObject.SetActive(true);
                    this.ItemIcon.spriteName = this.MyData.Icon;
                    ItemIcon.MakePixelPerfect();
                    ItemIcon.transform.localScale = Vector3.one * 2.5f;
                    this.ItemIcon.gameObject.SetActive(true);

                }
            }
        }
        
        this.UpdateStatus();
    }
    
    public int NextHomeGrade{
        get {
            return m_next_home_grade;
        }
    }

    public void UpdateStatus(){
        string btn_color = "ButtonRed";
        bool enough_resource = true;
        // The price type picks both the affordability test and the button sprite; any other price
        // type counts as affordable and keeps the red sprite.
        if (this.MyData.MyPriceType == LocalData.ProductType.Money) {
			enough_resource = m_owner_ui.MyTribeInst.ValidMoney(this.MyData.Price);
            btn_color = "ButtonYellow";
		} else if (this.MyData.MyPriceType == LocalData.ProductType.Woods) {
			enough_resource = m_owner_ui.MyTribeInst.ValidWoods(this.MyData.Price);
            btn_color = "ButtonGreen";
        } else if(this.MyData.MyPriceType == LocalData.ProductType.Diamond){
            enough_resource = m_owner_ui.MyTribeInst.Diamond >= this.MyData.Price;
            btn_color = "ButtonRed";
        }

        string price_text = this.MyData.Price.ToString();
		if (!enough_resource) {
			// NGUI color markup shows an unaffordable price in red.
			price_text = "[ff0000]" + price_text + "[-]";
		}

		if (this.LablePrice != null) {
			this.LablePrice.text = price_text;
		}
        
        if(this.UIBtnBuy != null){
            UIBtnBuy.normalSprite = btn_color;
        }
        
        if (this.IconPrice != null) {
            // The price icon's sprite is named after the price type's enum name.
            this.IconPrice.spriteName = this.MyData.MyPriceType.ToString();
		}

        int home_grade_max_count = 0;
        if(m_product_data != null){
            //建造物的大图标上显示 建造时间 和 建造数量上限(达到上限时会有提示)
            if(this.MyData.MyType == LocalData.StoreType.Building){
                // Produce time is rounded up to whole seconds before formatting.
                LableBuildTime.text = Common.GetTimeStringBySeconds(Mathf.CeilToInt(m_product_data.ProduceTime), false);
                
                this.LimitFrequency.SetActive(true);
                int proto_id = this.MyData.TheID;
                int home_grade = m_owner_ui.MyTribeInst.GetHomeGrade();
                
                m_max_count = HomeManager.Instance.GetMaxBuildingCount(proto_id);
                if(WorldManager.Instance.BuildListByProtoID.ContainsKey(proto_id)){
                    // The built count is the number of placed buildings of this proto; with no
                    // entry it is 0.
                    m_cur_count = WorldManager.Instance.BuildListByProtoID[proto_id].size;
                }else{
                    m_cur_count = 0;
                }

                m_next_home_grade = HomeManager.Instance.GetNextUpHomeGrade(proto_id);
                

                string list_count_label = m_cur_count.ToString();
                if(m_cur_count < m_max_count){
                    // The count turns green while below the limit: 2 of 3 shows "[00ff00]2[-]/3",
                    // while 3 of 3 shows plain "3/3".
                    list_count_label = "[00ff00]" + list_count_label + "[-]";
                }

                LableLimitFrequency.text = list_count_label + "/" + m_max_count.ToString();
            }else{
                if(m_product_data.MyType == LocalData.ProductType.Makeup){
                    m_next_home_grade = 10;
                }else{
                    m_max_count = 1;
                }
                
                BuildTime.SetActive(false);
                this.LimitFrequency.SetActive(false);
                BgClock.SetActive(false);
            }
            
            //Home未达到对应等级时或者达到上限时，价格+建筑图标置黑
            if(WorldManager.Instance.MyHome != null && m_product_data != null && (WorldManager.Instance.MyHome.MyInst.Grade >= m_product_data.BuildingGrade) && (m_cur_count < m_max_count) && m_product_data.MyType != LocalData.ProductType.Makeup) {
				this.Enable = true;
			} else {
				this.Enable = false;
            }

            if (this.UIBtnBuy != null) {
                UIBtnBuy.enabled = this.Enable;
                if(this.Enable) {
                    this.UIBtnBuy.SetState (UIButtonColor.State.Normal, true);
                } else {
                    this.UIBtnBuy.SetState (UIButtonColor.State.Disabled, true); 
				}
			}

            if (this.UITextureBG != null) {
				// Disabled items get a black background tint.
				Color bgColor = this.Enable ? Color.white : Color.black;
				this.UITextureBG.color = bgColor;
			}
        }

        //Lock item
		if(m_cur_lock_obj != null){
			// The old overlay is removed on every call so overlays never pile up; a new one is
			// made only while disabled.
			GameObject.Destroy(m_cur_lock_obj);
		}
		if(!Enable && PrefabLockItem != null && this.LockRoot != null && WorldManager.Instance.MyHome != null){
            // A positive limit that has been reached gives the max-count message; every other
            // disabled case, including makeup with a limit of 0, names the home and
            // m_next_home_grade.
            if(m_max_count > 0 && (m_cur_count >= m_max_count)){
				m_cur_lock_obj = Common.CreateObject(PrefabLockItem, this.LockRoot);
				string msg = string.Format(Localization.Get("MaxCount"));
                if(home_grade_max_count > m_max_count){
                    msg = string.Format(Localization.Get("UpgradeToExtCount"), WorldManager.Instance.MyHome.MyData.Name, m_next_home_grade);
                }
                m_cur_lock_obj.GetComponent<UILockItem>().Create(msg);
            }else{
				m_cur_lock_obj = Common.CreateObject(PrefabLockItem, this.LockRoot);
				string msg = string.Format(Localization.Get("NeedBuildinGradeStore"), WorldManager.Instance.MyHome.MyData.Name, m_next_home_grade);
				m_cur_lock_obj.GetComponent<UILockItem>().Create(msg);
			}
		}

		if (this.UINumsIndicator != null) {
			// Receives RemainCount, which is 0 while disabled.
			this.UINumsIndicator.UpdateNums(this.RemainCount);
		}

        // Must run before m_last_enable_state is updated, since it compares against that value.
        UpdateMeshStatus();

        m_last_enable_state = Enable;
    }

	public void OnClickBuy() {
		if (Enable) {
			m_owner_ui.OnTryPurchase(MyData);
		}
	}

    private void ShowMesh(int proto_id){
        // Builds the model once per item and only under a ModelRoot; the source mesh depends on
        // the store type, and a null source leaves the item without a model.
        if(ModelRoot != null && m_cur_mesh_obj == null){
            GameObject src_mesh = null;
		    if(this.MyData.MyType  == LocalData.StoreType.Makeup){
			    src_mesh = WorldManager.Instance.GetMakeupMesh(proto_id);
            }else if(this.MyData.MyType == LocalData.StoreType.Building){
			    src_mesh = WorldManager.Instance.GetBuildingMeshFromCache(proto_id);
            }else if(this.MyData.MyType == LocalData.StoreType.Boss){
                src_mesh = WorldManager.Instance.GetAvatarMesh(proto_id);
            }
            if(src_mesh != null){
			    m_cur_mesh_obj = Common.CreateMeshObject(src_mesh, ModelRoot);
			    m_cur_mesh_obj.transform.localPosition = new Vector3(0, 0, -40);
                m_cur_mesh_obj.transform.localRotation = Quaternion.identity;

			    m_cur_animation = m_cur_mesh_obj.GetComponent<Animation>();
                m_cur_mesh_renders = m_cur_mesh_obj.GetComponentsInChildren<MeshRenderer>();
                GameObject dimian_obj = null;
                for(int i = 0; i < m_cur_mesh_renders.Length; ++i){
                    var renderer = m_cur_mesh_renders[i];
                    // Every renderer's material is moved 2000 queue steps later in drawing order
                    // and switched to the multi-color shader that UpdateMeshStatus grays.
                    Common.GetMaterial(renderer.renderer).renderQueue += 2000;
                    Common.GetMaterial(renderer.renderer).shader = Common.Instance.MultiColorShader;
                    
                    // If any renderer's name contains "DiMian", the last one found becomes the
                    // only visible part: all renderers are hidden, then it and its whole subtree
                    // are shown again.
                    if(renderer.name.Contains("DiMian")){
                        dimian_obj = renderer.gameObject;
                    }
                }
                if(dimian_obj != null){
                    for(int i = 0; i < m_cur_mesh_renders.Length; ++i){
                        var renderer = m_cur_mesh_renders[i];
                        renderer.enabled = false;
                    }
                    dimian_obj.GetComponent<MeshRenderer>().renderer.enabled = true;
                    SetChildTrue(dimian_obj);
                }
                
                // MeshColor is added only once per item and is given this model's renderers.
                if(m_cur_mesh_color == null && m_cur_mesh_renders.Length > 0){
                    if(m_cur_mesh_color == null){
                        m_cur_mesh_color = this.gameObject.AddComponent<MeshColor>();
                    }
                    m_cur_mesh_color.UpdateMeshes(m_cur_mesh_renders);
                }
                PlayAnimation("Idle");
            }
        }
    }

    private void OnEnable(){
        // Animation playback follows this component's enabled state, so a hidden item does not
        // animate.
        if(m_cur_animation != null){
            m_cur_animation.enabled = true;
        }
    }
    private void OnDisable(){
        if(m_cur_animation != null){
            m_cur_animation.enabled = false;
        }
    }

    private void UpdateMeshStatus(){
        // Only a change in Enable repaints: _IsGray is 1 when disabled and 0 when enabled, and the
        // shader is reassigned when going from enabled to disabled.
        if(m_cur_mesh_obj != null && Common.Instance.MultiColorShader != null && (Enable != m_last_enable_state)){
            int is_gray = Enable ? 0 : 1;
            for(int i = 0; i < m_cur_mesh_renders.Length; ++i){
                var renderer = m_cur_mesh_renders[i];

                if(m_last_enable_state == true){
                    Common.GetMaterial(renderer.renderer).shader = Common.Instance.MultiColorShader;
                }
				Common.GetMaterial(renderer.renderer).SetInt("_IsGray", is_gray);
            }
        }
    }

    /// <summary>
    /// Walks the whole subtree below obj, not obj itself.
    /// </summary>
    private void SetChildTrue(GameObject obj){
        foreach(Transform child in obj.transform){
            // Children without a renderer are skipped, but their descendants are still visited.
            if(child.renderer != null){
                child.renderer.enabled = true;
            }
            SetChildTrue(child.gameObject);
        }
    }


    /// <summary>
    /// Returns the clip length, or 0 when there is no Animation or no clip with that name, in which
    /// case nothing plays.
    /// </summary>
    private float PlayAnimation(string anim_name){
		float anim_length = 0;
        if(m_cur_animation != null){
			AnimationClip ac = m_cur_animation.GetClip(anim_name);
			if(ac != null){
				anim_length = ac.length;
                m_cur_animation.Play(anim_name);
            }
        }
		return anim_length;
	}
}

public class UIStoreItemOnPress:MonoBehaviour {
    public GameObject father;
    void OnPress(bool isDown){
        
    }
}
