/*
 * Shows one equipped item of a chosen type for an avatar: its current grade, attributes and
 * strengthen cost, plus the equip it can evolve into and the resources that needs. Create stores
 * the avatar and owning list, then UpdateInfos rebuilds the panel by destroying earlier price
 * items and calling ShowCurrentEquip and then ShowNextEquip for the first matching equip. The
 * strengthen and make clicks act directly when resources allow, and otherwise open a
 * diamond-substitute dialog whose confirm callback repeats the action with its flag false. Each
 * success may be submitted to the network, then UpdateFinishResult refreshes the list and this
 * panel and plays the effect before attribute gains float up. Static delegates tell listeners when
 * the panel opens and when its shown type changes.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIHomeEquipStrengthen : UIBuilding {
    public delegate void DgtOnUIEquipStrengthenChangeEquip(UIHomeEquipStrengthen owner_ui, EquipType etype);
    public delegate void DgtOnUIEquipStrengthenOpened(UIHomeEquipStrengthen owner_ui);

    /// <summary>
    /// Static, so one subscriber list serves every instance; raised once at the end of Create,
    /// after the panel has been filled.
    /// </summary>
    public static DgtOnUIEquipStrengthenOpened OnUIEquipStrengthenOpened;
    /// <summary>
    /// Raised at the end of every UpdateInfos, including refreshes after an upgrade or evolution,
    /// and also when no equip of the type was found.
    /// </summary>
    public static DgtOnUIEquipStrengthenChangeEquip OnUIEquipStrengthenChangeEquip;

    public UILabel UILabelTitle;

    public UISprite UISpriteIcon;
    public UISprite UISpriteIconNext;
    public UILabel UILabelName;
    public UILabel UILabelNameNext;
    public UILabel UILabelInfoNext;
    public UILabel UILabelGrade;

    public UILabel UILabelAttribs;
    public UILabel UILabelAttribsNext;
    public EffectBase PrefabEffectUpgrade;
    public AudioClip AudioClipUpgrade;

    public UIButton UIBtnStrengthen;

    public UIButton UIBtnMake;
    public UILabel UILabelBtnMake;
    public TweenColor TweenColorMake;

    public GameObject PrefabPriceItem;
    public GameObject PriceRootStrength;    // belongs to strengthen
    public GameObject PriceRootMake;    // belongs to make

    public List<UISprite> CurStarList;
    public List<UISprite> NextStarList;

    /// <summary>
    /// Price items spawned under PriceRootStrength; UpdateInfos destroys and clears them first so
    /// repeated refreshes do not stack copies.
    /// </summary>
    private BetterList<GameObject> m_cur_price_obj_list = new BetterList<GameObject>();
    /// <summary>
    /// Resource items spawned under PriceRootMake, cleared the same way as the strengthen list.
    /// </summary>
    private BetterList<GameObject> m_cur_make_obj_list = new BetterList<GameObject>();

    /// <summary>
    /// Cost row for going from the current grade to the next; when it stays null the equip counts
    /// as max level and a failed strengthen opens no purchase dialog.
    /// </summary>
    private EquipGradeExpData m_grade_exp_data = null;
    private AvatarInst m_cur_avatar = null;

    private UIHomeEquipList m_owner_ui = null;

    [HideInInspector]
    public UIHome OwnerUIHome = null;
    [HideInInspector]
    public EquipInst CurEquipInst = null;

    /// <summary>
    /// Reset to true on each refresh, so strengthening is refused unless ShowCurrentEquip finds a
    /// next-grade row.
    /// </summary>
    private bool CurEquipIsMaxLvl = true;
    /// <summary>
    /// Attributes at the grade last floated up, kept between calls so the next call can show the
    /// difference; seeded from Grade - 1 on first use.
    /// </summary>
    private Dictionary<AttribType, int> m_cur_attribs_dict;

    /// <summary>
    /// Evolution row for the shown equip's prototype, assigned in ShowNextEquip only when such a
    /// row exists and read by the make handlers.
    /// </summary>
    private EquipEvolutionData m_evolution_data;
    /// <summary>
    /// Type last passed to UpdateInfos; UpdateFinishResult reuses it to rebuild the same view.
    /// </summary>
    private EquipType CurType = EquipType.Body;

    /// <summary>
    /// At most one live finish effect; ShowEffectFinish destroys the previous one before spawning
    /// another.
    /// </summary>
    private GameObject m_cur_effect_obj = null;

    protected override void Awake() {
        base.Awake();

        // Subscribes to a static event, so OnDestroy must remove the handler to stop the event
        // from keeping a reference to this destroyed panel.
        EquipInfo.OnEquipInstEvolution += OnEquipInstEvolution;

        // The icon stays hidden until ShowCurrentEquip finds an equip to show.
        if (UISpriteIcon != null) {
            UISpriteIcon.gameObject.SetActive(false);
        }

    }

    protected override void OnDestroy() {
        base.OnDestroy();

        EquipInfo.OnEquipInstEvolution -= OnEquipInstEvolution;
    }

    /// <summary>
    /// Must run before the other calls: UpdateInfos reads m_cur_avatar and the price items read
    /// OwnerUIHome, both set here. hisFather must not be null because its OwnerUIHome is read
    /// directly.
    /// </summary>
    public void Create(AvatarInst localAvatar, Building localBuilding, EquipType type, UIHomeEquipList hisFather) {
        base.Create(localBuilding);
        m_cur_avatar = localAvatar;
        m_owner_ui = hisFather;

        OwnerUIHome = hisFather.OwnerUIHome;

        UpdateInfos(type);

        if (OnUIEquipStrengthenOpened != null) {
            OnUIEquipStrengthenOpened(this);
        }
    }

    /// <summary>
    /// Overrides Start with an empty body, so the base Start never runs for this panel.
    /// </summary>
    protected override void Start() {
    }

    /// <summary>
    /// Resets all per-equip state, then shows the first equip in the avatar's list whose data type
    /// matches; with two Body equips in the list and type Body, only the earlier one is shown. If
    /// none matches, each current and next display is blanked or hidden.
    /// </summary>
    public void UpdateInfos(EquipType type) {

        CurType = type;

        // clear current
        for (int i = 0; i < m_cur_price_obj_list.size; i++) {
            Destroy(m_cur_price_obj_list[i]);
        }
        m_cur_price_obj_list.Clear();

        for (int i = 0; i < m_cur_make_obj_list.size; i++) {
            Destroy(m_cur_make_obj_list[i]);
        }
        m_cur_make_obj_list.Clear();

        // Cleared before the search so a missing equip leaves no stale cost row or instance for
        // the click handlers to act on.
        m_grade_exp_data = null;
        CurEquipInst = null;
        CurEquipIsMaxLvl = true;

        EquipType idx = type;
        bool found = false;
        // Null entries and entries without data are skipped rather than matched.
        for (int i = 0; i < m_cur_avatar.EquipInstList.Count; i++) {
            EquipInst einst = m_cur_avatar.EquipInstList[i];
            if (einst != null && einst.MyData != null && einst.MyData.MyType == idx) {
                ShowCurrentEquip(einst);
                ShowNextEquip();
                found = true;
                break;
            }
        }

        if (!found) {
            if (UISpriteIcon != null) {
                UISpriteIcon.gameObject.SetActive(false);
            }
            if (UILabelName != null) {
                UILabelName.text = "";
            }
            if (UILabelGrade != null) {
                UILabelGrade.text = "";
            }
            if (UILabelAttribs != null) {
                UILabelAttribs.text = "";
            }
            if (UILabelNameNext != null) {
                UILabelNameNext.gameObject.SetActive(false);
            }
            if (UILabelInfoNext != null) {
                UILabelInfoNext.gameObject.SetActive(false);
            }
            if (UISpriteIconNext != null) {
                UISpriteIconNext.gameObject.SetActive(false);
            }
            if (UILabelAttribsNext != null) {
                UILabelAttribsNext.gameObject.SetActive(false);
            }
            if (UILabelBtnMake != null) {
                UILabelBtnMake.gameObject.SetActive(false);
            }
            if (UIBtnMake != null) {
                UIBtnMake.gameObject.SetActive(false);
            }
        }


        if(OnUIEquipStrengthenChangeEquip != null) {
            OnUIEquipStrengthenChangeEquip(this, type);
        }
    }

    /// <summary>
    /// Fills the current-equip view and finds the cost of the next grade. CurEquipIsMaxLvl ends
    /// false only when the growth table holds the equip's growth ID and the exp table holds a row
    /// whose NextGrade is Grade + 1.
    /// </summary>
    private void ShowCurrentEquip(EquipInst eInst) {

        CurEquipInst = eInst;

        if(UILabelName != null) {
            UILabelName.text = CurEquipInst.MyData.Name;
        }
        if(UISpriteIcon != null) {
            UISpriteIcon.gameObject.SetActive(true);
            UISpriteIcon.spriteName = CurEquipInst.MyData.Icon;
        }
        if (CurStarList != null && CurStarList.Count > 0) {
            for (int i = 0; i < CurStarList.Count; i++) {
                // Stars below EvoGrade are lit: EvoGrade 2 with five stars gives white, white,
                // black, black, black.
                CurStarList[i].color = CurEquipInst.MyData.EvoGrade > i ? Color.white : Color.black;
            }
        }
        if(UILabelGrade != null) {
            UILabelGrade.text = CurEquipInst.Grade.ToString();
        }
        // Without growth data, both attribute labels show the NoEffect text and the equip is
        // treated as max level.
        if (LocalDataManager.Instance.DataBank.EquipGradeGrowthDB.ContainsKey(CurEquipInst.MyData.GradeGrowthID)) {
            UILabelAttribs.text = Common.Instance.GetEquipAttribsText(CurEquipInst.MyData, eInst.Grade);

            // find grade exp data  
            if (LocalDataManager.Instance.DataBank.EquipGradeExpDB.ContainsKey(CurEquipInst.MyData.GradeExpID)) {
                List<EquipGradeExpData> exp_list = LocalDataManager.Instance.DataBank.EquipGradeExpDB[CurEquipInst.MyData.GradeExpID];
                for (int i = 0; i < exp_list.Count; i++) {
                    // Rows are matched by target grade, not by position; Grade 3 picks the first
                    // row whose NextGrade is 4.
                    if (exp_list[i].NextGrade == eInst.Grade + 1) {
                        m_grade_exp_data = exp_list[i];
                        break;
                    }
                }
            }

            if (m_grade_exp_data != null) {
                CurEquipIsMaxLvl = false;

                // show next grade attrib
                UILabelAttribsNext.text = Common.Instance.GetEquipAttribsText(CurEquipInst.MyData, m_grade_exp_data.NextGrade);

                if (PriceRootStrength != null && PrefabPriceItem != null) {
                    // show current price
                    GameObject pobj = Common.CreateObject(PrefabPriceItem, PriceRootStrength);
                    // Uses resource id 4 with the row's Money as the price, the same pairing the
                    // strengthen purchase fallback sends, and the tribe's Money as the owned
                    // amount.
                    pobj.GetComponent<UIPriceItem>().Create(ProductType.Product, 4, m_grade_exp_data.Money, OwnerUIHome.MyTribeInst.Money, false);
                    m_cur_price_obj_list.Add(pobj);
                }

            } else {
                CurEquipIsMaxLvl = true;
                UILabelAttribsNext.text = Localization.Get("NoEffect");
            }
        } else {
            CurEquipIsMaxLvl = true;
            UILabelAttribsNext.text = Localization.Get("NoEffect");
            UILabelAttribs.text = Localization.Get("NoEffect");
        }
    }

    /// <summary>
    /// Requires CurEquipInst to be set. cap becomes true only when the prototype has an evolution
    /// row and its NextEquipID exists in EquipDB; the closing block then shows or hides every
    /// next-equip widget and the make button together by cap.
    /// </summary>
    private void ShowNextEquip() {

        bool cap = false;
        if (LocalDataManager.Instance.DataBank.EquipEvolutionDB.ContainsKey(CurEquipInst.ProtoID)) {
            // get content
            m_evolution_data = LocalDataManager.Instance.DataBank.EquipEvolutionDB[CurEquipInst.ProtoID];

            // find next equip data
            if (LocalDataManager.Instance.DataBank.EquipDB.ContainsKey(m_evolution_data.NextEquipID)) {
                cap = true;
                EquipData nextData = LocalDataManager.Instance.DataBank.EquipDB[m_evolution_data.NextEquipID];

                if (NextStarList != null && NextStarList.Count > 0) {
                    for (int i = 0; i < NextStarList.Count; i++) {
                        NextStarList[i].color = nextData.EvoGrade > i ? Color.white : Color.black;
                    }
                }

                if (UILabelNameNext != null) {
                    UILabelNameNext.text = nextData.Name;
                }
                if (UILabelInfoNext != null) {
                    UILabelInfoNext.text = nextData.Info;
                }
                if (UISpriteIconNext != null) {
                    UISpriteIconNext.spriteName = nextData.Icon;
                }

                if (UILabelAttribsNext != null) {
                    // Overwrites the next-grade text set by ShowCurrentEquip, so when an evolution
                    // target exists this label shows the target's attributes at the current grade.
                    UILabelAttribsNext.text = Common.Instance.GetEquipAttribsText(nextData, CurEquipInst.Grade);
                }

                if (PriceRootMake != null && PrefabPriceItem != null) {
                    // Starts true and turns false at the first resource whose owned amount is
                    // below the need, while every item is still created; needs of 5 and 3 with 7
                    // and 2 owned give false.
                    bool cap_make = true;
                    int i = 0;
                    foreach (KeyValuePair<int, int> tstKeyValue in m_evolution_data.NeedResources) {
                        int own_num = OwnerUIHome.MyTribeInst.GetRemainProductStorage(tstKeyValue.Key);
                        if (cap_make && own_num < tstKeyValue.Value) {
                            cap_make = false;
                        }
                        // create a price item
                        GameObject pobj = Common.CreateObject(PrefabPriceItem, PriceRootMake);
                        pobj.GetComponent<UIPriceItem>().Create(ProductType.Product, tstKeyValue.Key, tstKeyValue.Value, own_num, true);

                        // assign obj position
                        pobj.transform.localPosition = new Vector3(0, -55 * i, 0);

                        // record it
                        m_cur_make_obj_list.Add(pobj);
                        i++;
                    }

                    // The make tween runs only when every resource is covered, and the label turns
                    // red otherwise; if either price root or prefab is null, both keep their
                    // earlier state.
                    if (TweenColorMake != null) {
                        TweenColorMake.enabled = cap_make;
                    }
                    if (UILabelBtnMake != null) {
                        UILabelBtnMake.color = cap_make ? Color.white : Color.red;
                    }
                }
            }
        }
        if (UILabelNameNext != null) {
            UILabelNameNext.gameObject.SetActive(cap);
        }
        if (UILabelInfoNext != null) {
            UILabelInfoNext.gameObject.SetActive(cap);
        }
        if (UISpriteIconNext != null) {
            UISpriteIconNext.gameObject.SetActive(cap);
        }
        if (UILabelAttribsNext != null) {
            UILabelAttribsNext.gameObject.SetActive(cap);
        }
        if (UILabelBtnMake != null) {
            UILabelBtnMake.gameObject.SetActive(cap);
        }
        if (UIBtnMake != null) {
            UIBtnMake.gameObject.SetActive(cap);
        }

    }

    /// <summary>
    /// Called after UpdateFinishResult, so it reads the refreshed instance. Each positive attribute
    /// floats its gain over the stored previous values, delayed 0.1 times its index; a previous
    /// value of 10 and a current value of 14 float 4.
    /// </summary>
    private void ShowFloatUpAttribsValue() {
        // float up equip attrib value
        if (UISpriteIcon != null && CurEquipInst != null) {
            int idx = 0;

            if (m_cur_attribs_dict == null) {
                m_cur_attribs_dict = Common.Instance.GetEquipAttribs(CurEquipInst.MyData, CurEquipInst.Grade - 1);
            }

            Dictionary<AttribType, int> pre_attrib = m_cur_attribs_dict;

            m_cur_attribs_dict = Common.Instance.GetEquipAttribs(CurEquipInst.MyData, CurEquipInst.Grade);
            Dictionary<AttribType, int> cur_attrib = Common.Instance.GetEquipAttribs(CurEquipInst.MyData, CurEquipInst.Grade);

            if (cur_attrib != null) {
                // create float attrib
                foreach (KeyValuePair<AttribType, int> tstKeyValue in cur_attrib) {
                    // Attributes at zero or below are skipped and do not advance the delay index.
                    if (tstKeyValue.Value > 0) {
                        // find last grade's value
                        int lastValue = 0;
                        if (pre_attrib != null && pre_attrib.ContainsKey(tstKeyValue.Key)) {
                            lastValue = pre_attrib[tstKeyValue.Key];
                        }
                        Common.Instance.CreateFloatUpText(0.1f * idx, UISpriteIcon.gameObject, Vector3.zero, Localization.Get(tstKeyValue.Key.ToString()), tstKeyValue.Value - lastValue);
                        idx++;
                    }
                }


            }

        }
    }

    /// <summary>
    /// Evolves when the tribe storage covers NeedResources, otherwise opens the diamond-substitute
    /// dialog with the row's three resource pairs and no owner. Does nothing until ShowNextEquip
    /// has set m_evolution_data.
    /// </summary>
    public void OnClickEquipMake() {
        if (OwnerUIHome != null && m_evolution_data != null && CurEquipInst != null) {
            if (OwnerUIHome.MyTribeInst.ValidStorage(m_evolution_data.NeedResources)) {

                // Network submission and refresh happen only when the local evolution reports
                // success, and only non-local instances are submitted while networking is on.
                bool cap = CurEquipInst.Evolution(true);
                if (cap) {
                    // submit evolution
                    if (AccountInfo.WorkingOnNetwork) {
                        if (!CurEquipInst.IsLocal) {
                            NetworkDispatcher.Instance.SubmitEquipEvolution(CurEquipInst.ID, true);
                        }
                    }
                    // UpdateFinishResult runs first so the panel and CurEquipInst are rebuilt
                    // before the float-up reads them.
                    UpdateFinishResult();
                    ShowFloatUpAttribsValue();

                }
            } else {
                // do enough products ?
                ProductData pdata = new ProductData();
                // ID used to specify disposable product's object
                pdata.ID = CurEquipInst.ID;
                pdata.ResourceID1 = m_evolution_data.ResourceID1;
                pdata.ResourceNum1 = m_evolution_data.ResourceNum1;
                pdata.ResourceID2 = m_evolution_data.ResourceID2;
                pdata.ResourceNum2 = m_evolution_data.ResourceNum2;
                pdata.ResourceID3 = m_evolution_data.ResourceID3;
                pdata.ResourceNum3 = m_evolution_data.ResourceNum3;

                // The dialog is created without an owner, and its confirm handler checks neither
                // owner nor product ID.
                UIDiamondInstead diInst = UIManager.Instance.CreateDiamondInstead(null, pdata);
                diInst.OnPurchaseConfirm = OnPurchaseConfirmEvolution;
            }
        }
    }

    // evolution purchase confirm
    private void OnPurchaseConfirmEvolution(GameBehaviour target, ProductData pdata) {
        
        // use diamond instead product
        bool cap = CurEquipInst.Evolution(false);
        if (cap) {
            if (AccountInfo.WorkingOnNetwork) {
                if (!CurEquipInst.IsLocal) {
                    // trigger evolution 
                    NetworkDispatcher.Instance.SubmitEquipEvolution(CurEquipInst.ID, false);
                }
            }

            UpdateFinishResult();
            ShowFloatUpAttribsValue();
        }

    }

    // for make confirm
    private void OnPurchaseMakeConfirm(GameBehaviour owner, ProductData pdata) {
        // Accepts only confirms for this building and for the shown equip's ID, so a confirm for
        // another equip is ignored.
        if (owner == OwnerBuilding) {
            // find cmd
            if (CurEquipInst != null && pdata.ProductID == CurEquipInst.ID) {
                bool cap = CurEquipInst.Evolution(false);
                if(cap) {
                    if (AccountInfo.WorkingOnNetwork) {
                        if (!CurEquipInst.IsLocal) {
                            // trigger evolution 
                            NetworkDispatcher.Instance.SubmitEquipEvolution(CurEquipInst.ID, false);
                        }
                    }
                    UpdateFinishResult();
                    ShowFloatUpAttribsValue();
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the owning list, rebuilds this panel for the same type (recreating price items and
    /// raising the type-change delegate), then plays the finish effect and sound.
    /// </summary>
    private void UpdateFinishResult() {
        // update right ui
        if (m_owner_ui != null) {
            m_owner_ui.UpdateEquipList();
        }

        // update detail
        UpdateInfos(CurType);

        ShowEffectFinish();
    }

    /// <summary>
    /// Needs a next-grade row, an instance and CanUpgrade. If Upgrade(true) fails while a cost row
    /// exists, the dialog asks to cover the Money cost under resource 4, tagged with the equip ID
    /// that OnPurchaseUpgradeConfirm checks.
    /// </summary>
    public void OnClickEquipStrengthen() {
        // has grade exp data ?
        if (!CurEquipIsMaxLvl && CurEquipInst != null && CurEquipInst.CanUpgrade()) {
            // can up
            if(CurEquipInst.Upgrade(true)) {
                if (AccountInfo.WorkingOnNetwork) {
                    if (!CurEquipInst.IsLocal) {
                        // trigger upgrade 
                        NetworkDispatcher.Instance.SubmitEquipUp(CurEquipInst.ID, true);
                    }
                }

                UpdateFinishResult();
                ShowFloatUpAttribsValue();

            } else if (m_grade_exp_data != null) {
                // do enough products ?
                ProductData pdata = new ProductData();
                pdata.ProductID = CurEquipInst.ID;
                pdata.ResourceID1 = 4;
                pdata.ResourceNum1 = m_grade_exp_data.Money;

                UIDiamondInstead diInst = UIManager.Instance.CreateDiamondInstead(OwnerBuilding, pdata);
                diInst.OnPurchaseConfirm = OnPurchaseUpgradeConfirm;
            }
            
        } else {
            // The same warning covers both a max-level equip and a failed CanUpgrade check.
            CommonNetwork.Instance.BeginWarning(Localization.Get("EquipCantGreaterThanHero"));
        }
    }

    /// <summary>
    /// Runs the upgrade only for this building and the shown equip's ID, then follows the same
    /// submit, refresh and float-up order as the direct path.
    /// </summary>
    private void OnPurchaseUpgradeConfirm(GameBehaviour owner, ProductData pdata) {
        if (owner == OwnerBuilding) {
            // find cmd
            if (CurEquipInst != null && pdata.ProductID == CurEquipInst.ID) {
                bool cap = CurEquipInst.Upgrade(false);
                if(cap) {
                    if (AccountInfo.WorkingOnNetwork) {
                        if (!CurEquipInst.IsLocal) {
                            // trigger upgrade 
                            NetworkDispatcher.Instance.SubmitEquipUp(CurEquipInst.ID, false);
                        }
                    }

                    UpdateFinishResult();
                    ShowFloatUpAttribsValue();
                }
            }
        }
    }

    private void OnEquipInstEvolution(EquipInst inst) {
    }

    /// <summary>
    /// Parents the effect under the icon; the sound plays even when no effect prefab is set.
    /// </summary>
    private void ShowEffectFinish() {

        if(m_cur_effect_obj != null) {
            Destroy(m_cur_effect_obj);
            m_cur_effect_obj = null;
        }

        if (PrefabEffectUpgrade != null && UISpriteIcon != null) {
            m_cur_effect_obj = Common.CreateObject(PrefabEffectUpgrade.gameObject, UISpriteIcon.gameObject);
        }

        if (AudioClipUpgrade != null) {
            Common.PlaySound(AudioClipUpgrade);
        }
    }

    /// <summary>
    /// Only hides the panel, so the static subscription made in Awake stays until the object is
    /// destroyed.
    /// </summary>
    public override void CloseUI() {

        SetUIVisible(false);
    }
}
