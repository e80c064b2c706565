/*
 * Manages a house bound to an owner avatar, covering its look, its grade flag and the owner's
 * upgrade purchase. Assigning a warrior owner swaps the mesh for an owner-specific variant and
 * picks the flag makeup for the owner's grade, and the avatar upgrade event keeps that flag
 * current. Owner check-ins add a one-time effect and refresh the portrait. An upgrade pays from
 * storage when it can, and otherwise opens a diamond purchase dialog whose confirmation is matched
 * against the stored next-grade flag ID.
 */
using UnityEngine;
using CroodsLibs;

public class BuildingHouse : Building
{
    public GameObject PrefabUIOperationNoOwner;
    public EffectBase PrefabEffectOwnerCheckIn;
    public GameObject PrefabMakeupPhoto;

    private EffectBase m_effect_checkin;

    private int m_nextgrade_flag_id = 0;

    #region Overrides
    protected override void Awake()
    {
        base.Awake();

        // The subscription is paired with the removal in OnDestroy, so the static event keeps no
        // handler for a destroyed house.
        AvatarInfo.OnAvatarInstUpgrade += OnAvatarInstUpgrade;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        AvatarInfo.OnAvatarInstUpgrade -= OnAvatarInstUpgrade;
    }

    protected override void OnCheckInHome(Avatar avatar)
    {
        base.OnCheckInHome(avatar);

        // Because of the m_effect_checkin check, the effect and its sound play only on the owner's
        // first check-in; the effect is shifted half a body width to the right.
        if (avatar == BuildingOwner && PrefabEffectOwnerCheckIn != null && m_effect_checkin == null)
        {
            m_effect_checkin = EffectManager.Instance.CreateEffect(true, PrefabEffectOwnerCheckIn.gameObject, gameObject);
            m_effect_checkin.transform.localPosition += new Vector3(BodyRect.x / 2, 0, 0);
            
            Common.PlaySound(AudioOnCheckIn);
        }

        // The portrait is refreshed on every owner check-in, not only the first one.
        if (avatar == BuildingOwner)
        {
            UpdateOwnerPhoto();
        }
    }

    public void SetOwner(Avatar avatar)
    {
        // Owners that are not warriors change nothing here.
        if (avatar.MyAvatarType == LocalData.AvatarType.Warrior)
        {  
            string avatar_prefab = avatar.MyData.PrefabName;
            string strpre = "Prefab";
            // When the name contains "Prefab", its first six characters are dropped;
            // "PrefabHunter" becomes "Hunter", so the key is this building's prefab name followed
            // by "Hunter".
            if (!string.IsNullOrEmpty(avatar_prefab) && avatar_prefab.Contains(strpre))
            {
                avatar_prefab = avatar_prefab.Substring(strpre.Length);
            }

            string newkey = MyData.PrefabName + avatar_prefab;
            GameObject prefab_new = (GameObject)ResourceManager.Instance.Load(ResourceManager.ResourceType.Building, newkey);
            // If no matching variant exists, the mesh stays as it is, but the flag is still
            // updated below.
            if (prefab_new != null)
            {
                Building building_new = prefab_new.GetComponent<Building>();
                this.PrefabMesh = building_new.PrefabMesh;
                PlayEffectFinishBuild();
                PlayAnimation("Click");
            }

            ChangeFlagMakeupByOwnerGrade();
        }
    }

    public void UpdateOwnerPhoto()
    {
        if (PrefabMakeupPhoto != null)
        {
            // The portrait sprite is the owner's product icon name plus "Xiang"; it is skipped
            // when the owner's proto ID has no product entry.
            Makeup[] makeup_list = this.AttachMakupPrefab(LocalData.MakeupType.Photo, PrefabMakeupPhoto, 0);
            foreach (Makeup makeup in makeup_list)
            {
                UISprite sprite = makeup.gameObject.GetComponentInChildren<UISprite>();
                if (sprite != null && LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(BuildingOwner.ProtoID))
                {
                    LocalData.ProductData product_data = LocalDataManager.Instance.DataBank.ProductDB[BuildingOwner.ProtoID];
                    sprite.spriteName = product_data.Icon + "Xiang";
                }
            }
        }
    }

    private void ChangeFlagMakeupByOwnerGrade()
    {
        // A grade with no flag makeup entry leaves the current flag in place.
        if (BuildingOwner != null
            && LocalDataManager.Instance.DataBank.FlagMakeupsByGrade.ContainsKey(BuildingOwner.MyInst.Grade))
        {
            int new_flag_id = LocalDataManager.Instance.DataBank.FlagMakeupsByGrade[BuildingOwner.MyInst.Grade].ID;
            ChangeMakeup(new_flag_id);
        }
    }

    public bool TryUpgradeOwner()
    {
        bool ret = false;
        if (BuildingOwner != null)
        {
            // Looks one grade ahead: an owner at grade 2 checks grade 3's flag makeup, whose ID is
            // also used to look up the product that holds the price.
            int grade = BuildingOwner.MyInst.Grade + 1;
            if (LocalDataManager.Instance.DataBank.FlagMakeupsByGrade.ContainsKey(grade))
            {
                LocalData.MakeupData g_data = LocalDataManager.Instance.DataBank.FlagMakeupsByGrade[grade];
                // The ID is stored so that a later diamond confirmation can be checked against the
                // grade requested here.
                m_nextgrade_flag_id = g_data.ID;

                if (LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(g_data.ID))
                {
                    LocalData.ProductData g_pdata = LocalDataManager.Instance.DataBank.ProductDB[g_data.ID];

                    if (HomeManager.Instance != null && AccountInfo.MyTribe.ValidStorage(g_pdata.ProduceResources))
                    {
                        ret = DoUpgradeOwner(true);
                    }
                    else //Warehouse not enough , buy by diamond now
                    {
                        // When the dialog opens, this method returns false and the outcome arrives
                        // later through the two callbacks.
                        UIDiamondInstead uiinstead = UIManager.Instance.CreateDiamondInstead(this, g_pdata);
                        uiinstead.OnPurchaseConfirm = OnDiamondConfirmUpgradeOwner;
                        uiinstead.OnPurchaseCancel = OnDiamondCancelUpgradeOwner;
                    }                    
                }
            }
        }

        return ret;
    }

    protected void OnDiamondConfirmUpgradeOwner(GameBehaviour owner, LocalData.ProductData pdata)
    {
        // Confirmations for any product other than the pending next-grade flag are ignored.
        if (m_nextgrade_flag_id == pdata.ID)
        {
            DoUpgradeOwner(false);
        }
    }

    private void OnDiamondCancelUpgradeOwner(GameBehaviour owner)
    {
        
    }

    private bool DoUpgradeOwner(bool use_res)
    {
        bool ret = false;

        
        return ret;
    }

    private void OnAvatarInstUpgrade(AvatarInst inst)
    {
        // Only upgrades of this house's own owner change the flag.
        if (BuildingOwner != null && BuildingOwner.InstID == inst.ID)
        {
            ChangeFlagMakeupByOwnerGrade();
        }
        
    }
    #endregion
}
