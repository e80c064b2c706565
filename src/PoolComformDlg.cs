/*
 * Shows the fish just landed from the pond and lets the player keep it. Create fills the labels
 * from the fish table, Yes adds one fish to tribe storage and raises OnPoolGatherFish, and every
 * close destroys the pond's float.
 */
using UnityEngine;
using CroodsLibs;


public class PoolComformDlg : UIGameBehavier
{
    public delegate void DgtOnPoolGatherFish(int fish_id, int count);
    public static DgtOnPoolGatherFish OnPoolGatherFish;

	public UISprite SpriteIcon;
	public UILabel LableTitle;
	public UILabel LableContent;

    int FishID;
    
    private LocalData.FishData m_fish_data;
    private PoolBlock m_cur_pool;

    public void Create(PoolBlock owner, int fishProtoID)
    {
        Create(owner);

        m_cur_pool = owner;
        
        // An unknown proto ID leaves FishID at 0 and the labels as they were.
        if (LocalDataManager.Instance.DataBank.FishDB.ContainsKey(fishProtoID))
        {
            FishID = fishProtoID;
            m_fish_data = LocalDataManager.Instance.DataBank.FishDB[FishID];

            LableTitle.text = m_fish_data.Name;
            LableContent.text = m_fish_data.Info;
            SpriteIcon.spriteName = m_fish_data.Icon;
        }
    }

    public void OnBtnYes()
    {
        int store_num = Common.Instance.AddTribeStorage(AccountInfo.MyTribe.ID , FishID, 1);
        // A non-positive result means storage did not take the fish; the dialog stays open and
        // offers to open the first warehouse building instead.
        if (store_num > 0)
        {
            if (OnPoolGatherFish != null)
            {
                OnPoolGatherFish(FishID, 1);
            }

		    CloseUI();
        }
        else
        {
            ConfirmDlg dialog = UIManager.Instance.CreateConfirmDialog(Localization.Get("WarehouseIsFull")
                                                                      , string.Empty
                                                                      , Localization.Get("GoToUpgradeWarehouse")
                                                                      , null
                                                                      );
            dialog.OnDlgConfirm = OnDlgConfirmProductStoreFull;
        }
    }

    void OnDlgConfirmProductStoreFull(bool confirm)
    {
        if (confirm)
        {
            Building[] bd = WorldManager.Instance.FindBuildingsByID(CommonManager.Instance.StoreProtoID);
            if (null != bd &&bd.Length > 0)
            {
                bd[0].OnClick();
            }
        }
    }

    public void OnBtnNo()
    {
        CloseUI();
    }

    void OnBtnClose(GameObject obj0)
	{
  	    CloseUI();
	}
	
	public override void CloseUI ()
	{
		base.CloseUI ();
        // Closing also removes the pond's float and its screen mask, which ends the fishing round.
        if (m_cur_pool != null)
        {
            m_cur_pool.DestroyFloat();
        }
	}
}
