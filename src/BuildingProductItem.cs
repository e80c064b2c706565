/*
 * Drives a gather button that shows how much of one product a building holds, or how much tribute
 * an avatar's tribe holds. Create binds the owner and runs a first refresh. After that,
 * BuildingInfo events trigger UpdateProductStorage only when the changed building belongs to the
 * right tribe and is the store type for this product. Each refresh compares the new amount with
 * the cached count and plays a gather animation when the amount drops. It marks the background
 * full when the matching tribe store is at capacity and destroys the button once nothing is left.
 */
using UnityEngine;
using CroodsLibs;

public class BuildingProductItem : MonoBehaviour
{
    public AudioClip AudioClipGatherWoods;
    public AudioClip AudioClipGatherMoney;

    public UISprite UISpriteIcon;
    public UISprite UISpriteBG;
    public UILabel LableCurNum;

    public UIButton UIBtnClick;

    private int m_product_id;
    /// <summary>
    /// This is the last displayed amount; it starts at 0, so the first refresh never plays the
    /// gather animation.
    /// </summary>
    private int m_cur_count;
    [HideInInspector]
    private GameBehaviour Owner;
    [HideInInspector]
    private Building OwnerBuilding;
    [HideInInspector]
    private Avatar OwnerAvatar;

    private LocalData.ProductData m_product_data;
    private string m_org_bg_name;

    
    /// <summary>
    /// Holds the active state that SetEnable last applied, so repeated calls with the same value do
    /// nothing.
    /// </summary>
    private bool m_is_enalbe = true;
    #region Properties
    public int ProductID
    {
        get { return m_product_id; }
    }
    #endregion

    #region Functions
    private void Awake()
    {
        BuildingInfo.OnBuildingStorageUpdate += OnBuildingStorageUpdate;
        BuildingInfo.OnBuildingUpgrade += OnBuildingStorageUpdate;
        BuildingInfo.OnBuildingInstCreated += OnBuildingInstCreated;
    }

    private void OnDestroy()
    {
        BuildingInfo.OnBuildingStorageUpdate -= OnBuildingStorageUpdate;
        BuildingInfo.OnBuildingUpgrade -= OnBuildingStorageUpdate;
        BuildingInfo.OnBuildingInstCreated -= OnBuildingInstCreated;
    }

    public void Create(GameBehaviour owner, int product_id)
    {
        Owner = owner;
        // Each cast leaves its field null when the owner is not of that type; later branches check
        // the building owner before the avatar owner.
        OwnerBuilding = Owner as Building;
        OwnerAvatar = Owner as Avatar;
        m_product_id = product_id;

        // The name combines the owner's instance ID and the product ID; owner 12 and product 5
        // give "BtnProduct_12_5".
        name = "BtnProduct_" + Owner.InstID.ToString() + "_" + m_product_id.ToString();

        m_is_enalbe = true;

        m_product_data = LocalDataManager.Instance.DataBank.ProductDB[m_product_id];

        if (UIBtnClick != null)
        {
            UIBtnClick.normalSprite = m_product_data.Icon;
            UISpriteIcon.MakePixelPerfect();
        }
        
        if (UISpriteBG != null)
        {
            // The original background name is kept so that the "Full" suffix can be added and
            // later removed.
            m_org_bg_name = UISpriteBG.spriteName;
        }
        
        UpdateProductStorage();
    }

    public void UpdateProductStorage()
    {
        int wh_storage = 0;
        if (OwnerBuilding != null)
        {
            wh_storage = OwnerBuilding.MyInst.GetStorageByProductID(m_product_id);
        }
        else if (OwnerAvatar != null)
        {
            // Avatar owners show their tribe's current tribute instead of building storage.
            wh_storage = OwnerAvatar.MyInst.MyTribeInst.GetCurrentTribute();
        }

        if (m_cur_count != wh_storage)
        {
            // A drop means the amount was gathered; a count of 30 falling to 10 floats the product
            // name with 20 in green.
            if (m_cur_count > wh_storage)
            {                                    
                Vector3 txt_pos = new Vector3(0, Owner.BodyRect.y, 0);
                if (OwnerBuilding != null)
                {
                    // For a building owner the text sits half a width across and 100 below the
                    // top; for an avatar owner it sits at x 0, at the top.
                    txt_pos = new Vector3(Owner.BodyRect.x / 2,  Owner.BodyRect.y - 100, 0);
                }

                Common.Instance.CreateFloatUpTextBig(Owner, txt_pos, Color.green, m_product_data.Name, (m_cur_count - wh_storage));
                // Products 4, 5 and 1 send a flying effect to the money, woods and diamond icons
                // respectively.
                if (HomeManager.Instance.UITribeInfoRoot != null)
                {
                    if (m_product_id == 4)
                    {
                        Common.Instance.CreateFlyingEffectMoney(0.95f, Owner.CurWorldPos, HomeManager.Instance.UITribeInfoRoot.UISpriteIconMoney.gameObject);
                    }
                    else if (m_product_id == 5)
                    {
                        Common.Instance.CreateFlyingEffectWoods(0.95f, Owner.CurWorldPos, HomeManager.Instance.UITribeInfoRoot.UISpriteIconWoods.gameObject);
                    }
                    else if (m_product_id == 1)
                    {
                        Common.Instance.CreateFlyingEffectWoods(0.95f, Owner.CurWorldPos, HomeManager.Instance.UITribeInfoRoot.UISpriteIconDiamond.gameObject);
                    }
                }
            }
            
            m_cur_count = wh_storage;
            if (LableCurNum != null)
            {
                LableCurNum.text = m_cur_count.ToString();
            }
        }

        // Unity's Destroy takes effect at the end of the frame, so the avatar cleanup below still
        // runs.
        if (m_cur_count <= 0)
        {
            Destroy(this.gameObject);

            if (OwnerAvatar != null)
            {
                OwnerAvatar.WalkAway();
                if (OwnerAvatar.CurAIWorker != null)
                {
                    OwnerAvatar.CurAIWorker.StopCarrying();
                }
                OwnerAvatar.StartCheering(1);
            }
        }
        else if (UISpriteBG != null)
        {
            // The background shows its "Full" variant when the tribe's money (product 4), woods
            // (product 5) or general storage (every other product type) has reached its maximum.
            bool can_gather = true;
            if (m_product_id == 4
                && AccountInfo.MyTribe.Money >= AccountInfo.MyTribe.MaxMoney)
            {
                can_gather = false;
            }
            else if (m_product_id == 5
                    && AccountInfo.MyTribe.Woods >= AccountInfo.MyTribe.MaxWoods)
            {
                can_gather = false;
            }
            else if (m_product_data.MyType != LocalData.ProductType.Money
                && m_product_data.MyType != LocalData.ProductType.Woods
                && AccountInfo.MyTribe.CurStorage >= AccountInfo.MyTribe.MaxStorage)
            {
                can_gather = false;
            }
            
            if (can_gather)
            {
                UISpriteBG.spriteName = m_org_bg_name;
            }
            else
            {
                UISpriteBG.spriteName = m_org_bg_name + "Full";
            }
        }
    }

    private void OnBuildingStorageUpdate(BuildingInst thisInst)
    {
        CheckBuildingInstValid(thisInst);
    }

    private void CheckBuildingInstValid(BuildingInst inst)
    {
        // Accepts events for the owner building itself, for any building in the same tribe, or for
        // a building whose tribe is the parent of the owner avatar's tribe.
        if ((OwnerBuilding != null && OwnerBuilding.MyInst.ID == inst.ID)
            || (OwnerBuilding != null && OwnerBuilding.MyInst.TribeInstID == inst.TribeInstID)
            || (OwnerAvatar != null && OwnerAvatar.MyInst.MyTribeInst.ParentID == inst.TribeInstID))
        {
            // Only the store that holds this product triggers a refresh: the money store for 4,
            // the woods store for 5, and the general store for other product types.
            if (inst.ProtoID == CroodsLibs.CommonManager.Instance.MoneyStoreProtoID
                && m_product_id == 4)
            {
                UpdateProductStorage();
            }
            else if (inst.ProtoID == CroodsLibs.CommonManager.Instance.WoodsStoreProtoID
                && m_product_id == 5)
            {
                UpdateProductStorage();
            }
            else if (inst.ProtoID == CroodsLibs.CommonManager.Instance.StoreProtoID
                && m_product_data.MyType != LocalData.ProductType.Money
                && m_product_data.MyType != LocalData.ProductType.Woods)
            {
                UpdateProductStorage();
            }
        }
    }

    private void OnBuildingInstCreated(BuildingInst inst)
    {
        CheckBuildingInstValid(inst);
    }

    private void OnBuildingStorageUpdate(int inst_id)
    {
        // This overload takes an instance ID, looks up its BuildingInst, then runs the same
        // filter.
        BuildingInst inst = BuildingInfo.Instance.GetBuildingInst(inst_id);
        CheckBuildingInstValid(inst);
    }

    public void OnClick()
    {
        if (OwnerBuilding != null && m_cur_count > 0)
        {
            // Tries to gather the whole displayed amount; a false result is reported as a full
            // warehouse.
            if (OwnerBuilding.GatherStorage(m_product_id, m_cur_count))
            {
                UpdateProductStorage();
            }
            else
            {
                CommonNetwork.Instance.BeginWarning(Localization.Get("WarehouseIsFull"));
            }
        }
        else if (OwnerAvatar != null)
        {
            // A tribute gather that yields nothing is reported as a full warehouse, and the server
            // is told only about successful gathers while the game is online.
            if (OwnerAvatar.MyInst.MyTribeInst.GatherTribute() > 0)
            {
                UpdateProductStorage();

                if (AccountInfo.WorkingOnNetwork)
                {
                    NetworkDispatcher.Instance.SubmitGatherTribeRes(OwnerAvatar.MyInst.TribeInstID);
                }
            }
            else
            {
                CommonNetwork.Instance.BeginWarning(Localization.Get("WarehouseIsFull"));
            }
        }

        // Plays the money clip for product 4 and the woods clip otherwise, whatever the gather
        // result.
        AudioClip audio = AudioClipGatherWoods;
        if (m_product_id == 4)
        {
            audio = AudioClipGatherMoney;
        }
        if (audio != null)
        {
            Common.PlaySound(audio);
        }
    }

    public void SetEnable(bool is_enable)
    {
        // The GameObject is toggled only when the requested state differs from the current one.
        if (m_is_enalbe != is_enable)
        {
            m_is_enalbe = is_enable;
            gameObject.SetActive(m_is_enalbe);
        }
    }
    #endregion


}
