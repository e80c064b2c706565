/*
 * Confirmation dialog that lists the player's child tribes whose power is below NoTribePower, then
 * reports the player's choice through OnDlgConfirm. Start builds the list once. Yes reports true,
 * and No or the close button report false, before the dialog closes.
 */
using UnityEngine;
using static CroodsLibs.LocalData;

public class UITribeNoPowerConfirmDlg : UIGameBehavier
{
    public delegate void DgtOnDlgConfirm(bool confirm);
    public DgtOnDlgConfirm OnDlgConfirm;

    public GameObject PrefabAvatarItem;
    public GameObject AvatarRoot;
    BetterList<GameObject> m_avatar_obj_list = new BetterList<GameObject>();

    protected override void Start()
    {
        base.Start();

        UpdateNoPowerTribeList();
    }

    void UpdateNoPowerTribeList()
    {
        // The main tribe is looked up by the account's tribe instance ID.
        var main_tribe = CroodsLibs.TribeInfo.Instance.GetTribeInst(AccountInfo.TribeInstID);

        if (PrefabAvatarItem != null && AvatarRoot != null)
        {
            //list avatars
            var cur_num = 0;
            for (var i = 0; i < main_tribe.ChildTribeInstList.Count; ++i)
            {
                // Stops after six icons, because the check runs before each add (indices 0 to 5).
                if (cur_num > 5)
                {
                    break;
                }

                var csub_tribe = main_tribe.ChildTribeInstList[i];
                if (csub_tribe.Power < CroodsLibs.CommonManager.Instance.NoTribePower)
                {
                    var item_obj = Common.CreateObject(PrefabAvatarItem, AvatarRoot);
                    var item_ui = item_obj.GetComponent<UITaskWarriorIcon>();
                    // No board is passed, so the icon falls back to the current task board when
                    // clicked.
                    item_ui.Create(null, csub_tribe);

                    // Icons are laid out in a row, 100 units apart.
                    var item_x = cur_num * 100.0f;
                    var item_y = 0.0f;
                    item_obj.transform.localPosition = new Vector3(item_x, item_y, 0);
                    m_avatar_obj_list.Add(item_obj);
                    ++cur_num;
                }
            }
        }
    }

    public void OnClickYes()
    {
        if (OnDlgConfirm != null)
        {
            OnDlgConfirm(true);
        }
        CloseUI();
    }

    public void OnClickNo()
    {
        if (OnDlgConfirm != null)
        {
            OnDlgConfirm(false);
        }
        CloseUI();
    }

    /// <summary>
    /// Close also reports false, so the listener hears an answer before the base close runs.
    /// </summary>
    public override void OnClickBtnClose()
    {
        if (OnDlgConfirm != null)
        {
            OnDlgConfirm(false);
        }
        base.OnClickBtnClose();
    }
}
