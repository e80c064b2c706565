/*
 * Resource list that also holds a confirm button reference.
 */
using UnityEngine;


public class UIResourcesPurchase : UIResources
{
    public UIButtonMessage UIBtnMsgConfirm;

    

};
