/*
 * Popup that shows the tribe's diamond count minus a needed amount and destroys itself when its
 * confirm button is clicked.
 */
using UnityEngine;

public class UIPurchaseDiamond : UIGameBehavier
{

    public DgtOnPurchaseConfirm OnPurchaseConfirm;

    public UIButtonMessage UIBtnMsgconfirm;
    public UILabel UILabelPurchaseTitle;

    public delegate void DgtOnPurchaseConfirm(GameBehaviour owner);

    public void Create(GameBehaviour owner,int need_diamond)
    {
        Create(owner);

        int diamond = AccountInfo.MyTribe.Diamond - need_diamond;

        if (UILabelPurchaseTitle != null)
        {
            // Example: 100 diamonds and a need of 30 put 70 between the two localized title parts;
            // braces inside those parts would be read as format items.
            UILabelPurchaseTitle.text = string.Format(Localization.Get("PurchaseDiamondTitle1") + "{0:d}" + Localization.Get("PurchaseDiamondTitle2"), diamond);
        }
    }

    protected override void Start()
    {
        base.Start();

        if (UIBtnMsgconfirm != null)
        {
            UIBtnMsgconfirm.target = gameObject;
            UIBtnMsgconfirm.functionName = "OnClickConfirm";
        }
    }

    void OnClickConfirm(GameObject obj)
    {
        Close();
    }

    private void Close()
    {
        UnityEngine.Object.Destroy(gameObject);
    }
};
