/*
 * Shows one of the avatar's equipped items beside the item it evolves into, lists the resources
 * needed, and performs the evolution. Create stores the avatar and calls ClickEquip, which clears
 * the previous price items and state, then passes the first equipped item of the chosen type to
 * ShowCurEquip. ShowCurEquip looks up the evolution table, fills the preview, tips and Make
 * button, and sets CurEquipIsMaxLvl and evolutionData for OnClickEquipMake. If storage suffices,
 * OnClickEquipMake evolves with resources; otherwise it opens a diamond substitute dialog whose
 * confirm callback evolves instead. Both paths may submit the change over the network and then
 * redraw through ClickEquip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIHomeEquipMake : UIBuilding {
    public delegate void DgtOnUIHomeEquipMakeOpened(UIHomeEquipMake owner_ui);
    public static DgtOnUIHomeEquipMakeOpened OnUIHomeEquipMakeOpened;

    public GameObject BtnRoot;

    public UIHomeEquipIcon UIEquipIconCurrent;   // 当前装备Icon
    public UIHomeEquipIcon UIEquipIconNext; // 用来兑换的装备
    public UILabel UILabelAttribsCurrent;              // 当前装备属性
    public UILabel UILabelAttribsNext;              // 被兑换装备属性
    public UILabel UILabelTips;                          // 提示信息

    public UIButton UIBtnMake;
    public GameObject PrefabPriceItem;
    public GameObject PriceRoot;

    public EffectBase PrefabEffectUpgrade;
    public AudioClip AudioClipUpgrade;

    AvatarInst m_cur_avatar;
    GameObject father;
    private EquipInst CurEquipInst;
    private GameObject m_cur_effect_obj;

    /// <summary>
    /// True blocks OnClickEquipMake. ClickEquip resets it to true, and only ShowCurEquip clears it,
    /// when a next item exists.
    /// </summary>
    private bool CurEquipIsMaxLvl = true;
    EquipType CurType = EquipType.Body;
    /// <summary>
    /// ClickEquip sets this to null. It stays null if no item of the type is equipped or the item
    /// has no evolution entry; CurEquipIsMaxLvl stays true in both cases, so it is never read then.
    /// </summary>
    EquipEvolutionData evolutionData=new EquipEvolutionData();
    List<GameObject> m_next_equip_res = new List<GameObject>();
    /// <summary>
    /// Records the instance evolved through the diamond path, for comparison in
    /// OnEquipInstEvolution.
    /// </summary>
    int m_last_evolution_equip_instid;

    protected override void Awake()
    {
        base.Awake();
        // Subscribes to a static event; the matching removal in OnDestroy works because delegates
        // compare by target and method.
        EquipInfo.OnEquipInstEvolution += new EquipInfo.DgtOnEquipInstEvolution(OnEquipInstEvolution);
        m_last_evolution_equip_instid = 0;
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        EquipInfo.OnEquipInstEvolution -= new EquipInfo.DgtOnEquipInstEvolution(OnEquipInstEvolution);
    }
    /// <summary>
    /// Runs only the base setup with no avatar, so ClickEquip is not called and the panel shows no
    /// equipment.
    /// </summary>
    public void CreateNull( Building localBuilding){
        base.Create(localBuilding);
    }
    public void Create(AvatarInst localAvatar, Building localBuilding, EquipType type ,GameObject hisFather)
    {
        base.Create(localBuilding);

        m_cur_avatar = localAvatar;
        father = hisFather;
        // m_cur_avatar must be set before this, since ClickEquip iterates its equipment list.
        ClickEquip(type);

        if (OnUIHomeEquipMakeOpened != null)
        {
            OnUIHomeEquipMakeOpened(this);
        }
    }

    /// <summary>
    /// The empty override means the base class Start does not run for this panel.
    /// </summary>
    protected override void Start()
    {

    }


    private void ClickEquip(EquipType type)
    {
        CurType = type;
  
        for (int i = 0; i < m_next_equip_res.Count; i++)
        {
            // DestroyImmediate removes the old price items at once, not at the end of the frame.
            GameObject.DestroyImmediate(m_next_equip_res[i]);
        }
        m_next_equip_res.Clear();
        CurEquipInst = null;

        evolutionData = null;
        CurEquipIsMaxLvl = true;
        
        EquipType equipType = type;
        for (int i=0; i<m_cur_avatar.EquipInstList.Count; i++){
            EquipInst einst = m_cur_avatar.EquipInstList[i];
            // Only the first equipped item of the type is shown.
            if (einst != null && einst.MyData.MyType == equipType)
            {
                ShowCurEquip(einst);
                break;
            }
        }
    }

    void ShowCurEquip(EquipInst eInst) {
        CurEquipInst = eInst;
        // 显示当前被强化的装备
        if (UIEquipIconCurrent != null)
        {
            UIEquipIconCurrent.Create(null, null, CurEquipInst, CurEquipInst.MyData);
        }

        // 显装备属性
        if (UILabelAttribsCurrent != null)
        {

            UILabelAttribsCurrent.text = Common.Instance.GetEquipAttribsText(CurEquipInst.MyData, CurEquipInst.Grade);
        }

        // 看被否有对应的兑换信息
        if (LocalDataManager.Instance.DataBank.EquipEvolutionDB.ContainsKey(CurEquipInst.ProtoID))
        {
            evolutionData = LocalDataManager.Instance.DataBank.EquipEvolutionDB[CurEquipInst.ProtoID];
            
            if (LocalDataManager.Instance.DataBank.EquipDB.ContainsKey(evolutionData.NextEquipID))
            {
                EquipData edata = LocalDataManager.Instance.DataBank.EquipDB[evolutionData.NextEquipID];
                CurEquipIsMaxLvl = false;
                // 显示兑换后模型
                if (UIEquipIconNext != null)
                {
                    UIEquipIconNext.Create(null, null, null, edata);
                }

                // 显示兑换后数据
                if (UILabelAttribsNext != null)
                {
                    // The next item's stats are previewed at the current item's grade.
                    UILabelAttribsNext.text = Common.Instance.GetEquipAttribsText(edata, CurEquipInst.Grade);
                }

                // 需求不足
                if (evolutionData.NeedGrade>eInst.Grade)
                {
                    UILabelTips.gameObject.SetActive(true);
                    // 以上无法兑换   需要XXX才能兑换
                    UILabelTips.text = Localization.Get("NeedGrade") + evolutionData.NeedGrade.ToString();
                    

                    UIBtnMake.gameObject.SetActive(false);
                }
                else
                {
                    UILabelTips.gameObject.SetActive(false);

                    // 生成兑换需求
                    if (PriceRoot != null && PrefabPriceItem != null)
                    {
                        int resource_count = 0;
                        foreach (var r in evolutionData.NeedResources)
                        {
                            // 生成兑换需求
                            GameObject pobj = Common.CreateObject(PrefabPriceItem, PriceRoot);
                            int need_price = 0;

                            pobj.GetComponent<UIPriceItem>().Create(ProductType.Product, r.Key, r.Value, need_price, false);
                            // Each price item sits 100 units right of the previous one; the third
                            // resource lands at x = 200.
                            pobj.transform.localPosition = new Vector3(100*m_next_equip_res.Count, 0f, 0f);
                            m_next_equip_res.Add(pobj);

                            resource_count++;
                        }
                    }

                    UIBtnMake.gameObject.SetActive(true);
                }
            }
            else
            {
                // An evolution entry whose next equipment is missing from EquipDB counts as max
                // level. evolutionData is replaced with an empty object rather than left pointing
                // at the entry.
                UIBtnMake.gameObject.SetActive(false);

                CurEquipIsMaxLvl = true;
                evolutionData = new EquipEvolutionData();
                UILabelTips.gameObject.SetActive(true);
                // 已经是最高级了
                UILabelTips.text = Localization.Get("NoMoreEvolution");
            }
        }
        else{
                // No evolution entry at all also counts as max level; CurEquipIsMaxLvl stays true
                // from ClickEquip.
                UIBtnMake.gameObject.SetActive(false);

                UILabelTips.gameObject.SetActive(true);
                // 已经是最高级了
                UILabelTips.text = Localization.Get("NoMoreEvolution");
        }

    }


    void ShowLableUpEquipInfo()
    {
    }


    public void OnClickEquipMake()
    {
        if (!CurEquipIsMaxLvl && CurEquipInst!=null)
        {

            // 资源足够
            if (HomeManager.Instance != null && AccountInfo.MyTribe.ValidStorage(evolutionData.NeedResources))
            {
                // This path calls Evolution(true) and the diamond path calls Evolution(false); the
                // same flag is passed to SubmitEquipEvolution. The redraw and effect run only when
                // evolution succeeds.
                bool evolution_result = CurEquipInst.Evolution(true);
                if (evolution_result == true)
                {
                    if (AccountInfo.WorkingOnNetwork&&!CurEquipInst.IsLocal)
                    {
                        NetworkDispatcher.Instance.SubmitEquipEvolution(CurEquipInst.ID, true);
                    }
                    // ClickEquip re-reads the avatar's list, so both sides of the panel show the
                    // item as it stands after evolution.
                    ClickEquip(CurType);
                    ShowEffectFinish();
                    ShowLableUpEquipInfo();
                }
            }
            else     // 钻石替代
            {
                // The dialog gets the equipment instance ID and up to three resource id/count
                // pairs from the evolution data.
                ProductData pinfo = new ProductData();
                pinfo.ID = CurEquipInst.ID;
                pinfo.ResourceID1 = evolutionData.ResourceID1;
                pinfo.ResourceNum1 = evolutionData.ResourceNum1;
                pinfo.ResourceID2 = evolutionData.ResourceID2;
                pinfo.ResourceNum2 = evolutionData.ResourceNum2;
                pinfo.ResourceID3 = evolutionData.ResourceID3;
                pinfo.ResourceNum3 = evolutionData.ResourceNum3;

                UIDiamondInstead dinst = UIManager.Instance.CreateDiamondInstead(OwnerBuilding, pinfo);
                dinst.OnPurchaseConfirm = OnPurchaseBuildConfirm;
                dinst.OnPurchaseCancel = OnPurchaseBuildCancel;
            }
        }
    }


    private void ShowEffectFinish()
    {
        // Any previous upgrade effect is destroyed, so at most one exists at a time.
        if (m_cur_effect_obj != null)
        {
            GameObject.Destroy(m_cur_effect_obj);
            m_cur_effect_obj = null;
        }

        if (PrefabEffectUpgrade != null && UIEquipIconCurrent != null)
        {
            // The effect is parented under the current icon's sprite, so it appears over that
            // icon.
            m_cur_effect_obj = Common.CreateObject(PrefabEffectUpgrade.gameObject, UIEquipIconCurrent.UISpriteIcon.gameObject);
        }

        if (AudioClipUpgrade != null)
        {
            Common.PlaySound(AudioClipUpgrade);
        }
    }


    void OnPurchaseBuildConfirm(GameBehaviour owner, ProductData pdata)
    {
        // Confirmations are ignored unless they come for this building and for the item currently
        // shown.
        if (owner == OwnerBuilding)
        {
            if (CurEquipInst != null && pdata.ProductID == CurEquipInst.ID)
            {
                m_last_evolution_equip_instid = CurEquipInst.ID;
                bool evolution_result = CurEquipInst.Evolution(false);
                // Unlike the resource path, the redraw and effect below run whether or not
                // Evolution succeeded.
                if (evolution_result==true && AccountInfo.WorkingOnNetwork&&!CurEquipInst.IsLocal)
                {
                    NetworkDispatcher.Instance.SubmitEquipEvolution(CurEquipInst.ID, false);
                }
                ClickEquip(CurType);
                ShowEffectFinish();
                ShowLableUpEquipInfo();
            }
        }
    }

    void OnEquipInstEvolution(EquipInst inst)
    {
        if (m_last_evolution_equip_instid == inst.ID)
        {
            
        }
    }

    void OnPurchaseBuildCancel(GameBehaviour owner)
    {

    }

    public override void CloseUI()
    {
        // Hides the panel instead of destroying it, so the static event subscription lives until
        // OnDestroy.
        SetUIVisible(false);
    }
}
