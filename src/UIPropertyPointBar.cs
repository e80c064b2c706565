/*
 * Controls one attribute row where an avatar spends points: plus and minus buttons, the attribute
 * value, its point growth value and the cost of the next point. Create binds the avatar and
 * attribute, fills a tip from a table keyed by the avatar's class and the attribute, and draws the
 * row. Clicks only call PlusAttrib or MinusAttrib; the row is redrawn when the static
 * AvatarInst.OnAvatarInstUpdate event reports the same avatar.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIPropertyPointBar : MonoBehaviour
{
    public UILabel UILabelName;
    public UILabel UILabelTips;
    public UILabel UILabelAttribValue;
    public UILabel UILabelNeedPoint;
    public UILabel UILabelPoint;
    public UIButtonBase UIBtnPlus;
    public UIButtonBase UIBtnMinus;
    public ProgressBarAddPoint ProgressBar;
    public int MaxValue=100;


    [HideInInspector]
    public AvatarInst MyAvatar;
    [HideInInspector]
    public AttribType MyAttirbType;

    void Awake()
    {
        // Subscribed in Awake and removed in OnDestroy, so the handler is live from creation until
        // destruction.
        CroodsLibs.AvatarInst.OnAvatarInstUpdate += OnAvatarInstUpdate;

        if (UIBtnPlus!=null)
        {
            // The button messages call these methods by name on this object.
            UIBtnPlus.UIBtnMsgClick.target = gameObject;
            UIBtnPlus.UIBtnMsgClick.functionName = "OnClickPlus";
        }

        if (UIBtnMinus != null)
        {
            UIBtnMinus.UIBtnMsgClick.target = gameObject;
            UIBtnMinus.UIBtnMsgClick.functionName = "OnClickMinus";
        }
    }

    void OnDestroy()
    {
        CroodsLibs.AvatarInst.OnAvatarInstUpdate -= OnAvatarInstUpdate;
    }

	public void Create(AvatarInst avatar, AttribType atype)
    {
        MyAvatar = avatar;
        MyAttirbType = atype;
        if (UILabelName != null)
            UILabelName.text = Localization.Get(MyAttirbType.ToString());
        if (UILabelTips != null)
        {

            int classType = (int)MyAvatar.MyType;
            int attribType = (int)MyAttirbType;

            // Both keys must exist; otherwise the tip label keeps whatever text it had.
            if (LocalDataManager.Instance.DataBank.RoleAttribExchangeDB.ContainsKey(classType) == true &&
                LocalDataManager.Instance.DataBank.RoleAttribExchangeDB[classType].ContainsKey(attribType) == true)
            {

                RoleAttribExchangeData data = LocalDataManager.Instance.DataBank.RoleAttribExchangeDB[classType][attribType];
                UILabelTips.text = data.Info;
            }
        }
        UpdateStatus();
	}

    void UpdateStatus()
    {
        int PointValue = (int)MyAvatar.GetPointGrowthValue(MyAttirbType);
        int NeedValue = MyAvatar.GetNeedPointByAttrib(MyAttirbType);


        if (UIBtnMinus != null)
        {
            // Minus is enabled only while the growth value is positive; plus is enabled only while
            // the cost fits within the avatar's Point.
            UIBtnMinus.SetEnable(PointValue > 0);
        }

        if (UIBtnPlus != null)
        {
            UIBtnPlus.SetEnable(NeedValue <= MyAvatar.Point);
        }

        if (UILabelAttribValue != null)
        {
            int AttribValue = (int)MyAvatar.GetAttribValueByType( MyAttirbType);
            UILabelAttribValue.text = AttribValue.ToString();
        }

        if (UILabelPoint != null)
        {
            if (PointValue > 0)
            {
                UILabelPoint.text = "(+"+PointValue.ToString()+")";
            }
            else
            {
                UILabelPoint.text = string.Empty;
            }
        }

        if (UILabelNeedPoint != null)
        {
            string weight = "[ffffff]";
            // Example: a cost of 5 with 3 points gives "[ff0000]5[-]", shown red inside the
            // localized NeedPoint text; with enough points the colour is white.
            if (NeedValue > MyAvatar.Point)
            {
                weight = "[ff0000]";
            }
            weight = weight + NeedValue.ToString()+"[-]";
            UILabelNeedPoint.text = string.Format(Localization.Get("NeedPoint"), weight);
            
        }
        if (ProgressBar != null)
        {
            ProgressBar.MyValue = (int)MyAvatar.GetPointGrowthValue(MyAttirbType);
            ProgressBar.max=MaxValue;
        }
    }

	void Start () {

	}

    void OnClickPlus()
    {
        MyAvatar.PlusAttrib(MyAttirbType);
    }

    void OnClickMinus()
    {
        MyAvatar.MinusAttrib(MyAttirbType);
    }

    void OnAvatarInstUpdate(AvatarInst inst)
    {
        // Matching on ID keeps updates to other avatars from redrawing this row.
        if (MyAvatar.ID == inst.ID)
        {
            UpdateStatus();
        }
    }
}
