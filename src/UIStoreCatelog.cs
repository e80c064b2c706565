/*
 * Labels and decorates one category button from a store type and an argument. Argument zero uses
 * the type name alone; any other value is appended to it.
 */
using UnityEngine;
using static CroodsLibs.LocalData;

public class UIStoreCatelog : MonoBehaviour 
{
    public UISprite UISpriteIcon;
    public UILabel UILabelName;
    public UINums UINumsCount;
    public UIButton UIBtnCatelog;

    [HideInInspector]
    public StoreType MyStoreType;
    [HideInInspector]
    public int MyArg;

    public void Create(StoreType stype, int arg)
    {
        MyStoreType = stype;
        MyArg = arg;
        if (UILabelName)
        {
            if (MyArg == 0)
            {
                UILabelName.text = Localization.Get(stype.ToString());
            }
            else
            {
                // A nonzero argument is read as a BuildingType, so the localization key is the
                // store type name followed by the enum name.
                BuildingType btpe = (BuildingType)MyArg;
                UILabelName.text = Localization.Get(stype.ToString() + btpe.ToString());
            }
        }
        if (UISpriteIcon)
        {
            if (MyArg == 0)
            {
                UISpriteIcon.spriteName = "Store" + stype.ToString();
            }
            else
            {
                // The sprite name appends the raw number, not the enum name that the label key
                // uses.
                UISpriteIcon.spriteName = "Store" + stype.ToString() + MyArg;
            }
        }
    }
}
