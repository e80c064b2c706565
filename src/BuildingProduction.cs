/*
 * A production building that, while idle, tries every three seconds to turn mine output into its
 * own storage, and shows the stored amount in the scene and the UI. Storage update events feed one
 * handler that picks a fill step for the product makeup and shows or removes the gather button for
 * the player's own tribe. The same handler sends queued avatars to the target mine while storage
 * room remains. DistanceToMine is computed only when first read and then cached.
 */
using UnityEngine;
using CroodsLibs;

public class BuildingProduction : Building
{
    public AudioClip AudioOnFinishProduce;
    public GameObject PrefabProductMakeup;

    private float m_cur_tick_time;

    private UISprite m_sprite_cur_product_makeup;
    /// <summary>
    /// A value of -1 marks the distance as not yet computed.
    /// </summary>
    private float m_dist_to_mine = -1;
    #region Properties
    public float DistanceToMine
    {
        get
        {
            // While no mine ID is set or no building with that ID is found, the value stays -1 and
            // is recomputed on each read; once computed, it is reused.
            if (m_dist_to_mine < 0 && MineBuildingID > 0)
            {
                Building[] buildings = WorldManager.Instance.FindBuildingsByID(MineBuildingID);
                if (buildings.Length > 0)
                {
                    // The first building found with that ID is taken as the mine.
                    Building mine = buildings[0];
                    m_dist_to_mine = Vector2.Distance(mine.CurPos, CurPos);
                }
            }
            return m_dist_to_mine;
        }
    }
    #endregion

    #region Functions
    protected override void Awake()
    {
        base.Awake();

        BuildingInfo.OnBuildingStorageUpdate += OnBuildingStorageUpdate;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        BuildingInfo.OnBuildingStorageUpdate -= OnBuildingStorageUpdate;
    }
    #endregion

    #region Overrides
    protected override void OnStartInHome()
    {
        base.OnStartInHome();

        if (CurStateMachine.CurState is BuildingIdleState)
        {
            // Only an idle building starts producing at home; WorkTime is copied from the
            // instance's produce time.
            WorkTime = MyInst.ProduceTime;

            if (MyInst.RemainStorage > 0)
            {
                TryProducingProducts();
            }

            // The direct call makes the makeup and the gather button match current storage from
            // the start, without waiting for a storage event.
            this.OnBuildingStorageUpdate(MyInst);                        
        }
    }

    public override void UpdateIdleState()
    {
        base.UpdateIdleState();

        if (CurStateMachine.CurState is BuildingIdleState)
        {
            UpdateWorkers(CroodsLibs.CommonManager.Instance.WorkerProtoID);
        }
    }

    private void TryProducingProducts()
    {
        // Only a positive result counts as production. In that case a non-local instance is
        // reported to the server when online, and the finish sound plays.
        if (MyInst.TryProduceWithMine() > 0)
        {
            if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal)
            {
                NetworkDispatcher.Instance.SubmitBuildingTryMine(MyInst.ID);
            }           

           Common.PlaySound(AudioOnFinishProduce);
        }
    }

    protected override void OnUpdateInHome()
    {
        base.OnUpdateInHome();

        // Update intervals accumulate until 3 seconds have passed; with a 0.5 interval, production
        // is tried every sixth update. The timer resets after each check, whether or not the
        // building was idle.
        m_cur_tick_time += m_update_inteval;
        if (m_cur_tick_time >= 3f)
        {
            if (MyInst != null && (CurStateMachine.CurState is BuildingIdleState))
            {
                TryProducingProducts();
            }

            m_cur_tick_time = 0;
        }
    }

    protected override void OnCheckInHome(Avatar avatar)
    {
        base.OnCheckInHome(avatar);

        if (CurStateMachine.CurState is BuildingIdleState && avatar.CurAIWorker != null)
        {
            // A worker that checks in while the building is idle gets this building as its bound
            // target.
            avatar.CurAIWorker.CurBindTarget = this;
        }
    }

    private void OnBuildingStorageUpdate(BuildingInst inst)
    {
        if (MyInst != null && MyInst.ID == inst.ID)
        {
            // The fill step is 0 for storage of 5 or less, 1 below a third of the maximum, 2 below
            // two thirds, and 3 from two thirds up. With a maximum of 90, storage of 60 gives 3,
            // 45 gives 2 and 10 gives 1.
            int step = 0;
            bool has_product = (MyInst.CurStorage > 5);
            if (has_product)
            {
                if (MyInst.CurStorage >= MyInst.MaxStorage / 3 * 2)
                {
                    step = 3;
                }
                else if (MyInst.CurStorage >= MyInst.MaxStorage / 3)
                {
                    step = 2;
                }
                else
                {
                    step = 1;
                }
            }
            ShowProductMakeup(step);

            // Gather buttons appear only at home and only for the player's own tribe; one button
            // is created, and any existing buttons are refreshed.
            if (HomeManager.Instance != null && MyInst.TribeInstID == AccountInfo.TribeInstID)
            {
                if (has_product)
                {
                    if (m_cur_product_obj_list.size == 0)
                    {
                        BuildingProductItem ins = UIManager.Instance.ShowGatherProductItem(this, MyData.ProductID);
                        this.m_cur_product_obj_list.Add(ins);
                    }
                    else
                    {
                        for (int j = 0; j < m_cur_product_obj_list.size; j++)
                        {
                            m_cur_product_obj_list[j].UpdateProductStorage();
                        }
                    }
                }
                else
                {
                    if (this.m_cur_product_obj_list.size > 0)
                    {
                        // Entries can already be destroyed, because a button destroys itself once
                        // its count reaches zero; Unity's null comparison skips them.
                        for (int i = 0; i < m_cur_product_obj_list.size; ++i)
                        {
                            if (m_cur_product_obj_list[i] != null)
                            {
                                Destroy(m_cur_product_obj_list[i].gameObject);
                            }
                        }
                        m_cur_product_obj_list.Clear();
                    }
                }

            } 

            // With storage room left and a target mine set, every waiting avatar is handed to the
            // mine as a worker and the queue is emptied.
            if (MyInst.RemainStorage > 0
                && this.WaitingList.size > 0
                && MyTargetMine != null)
            {
                for (int i = 0; i < WaitingList.size; ++i)
                {
                    Avatar avatar = WaitingList[i];

                    MyTargetMine.SetWorker(avatar);
                }

                WaitingList.Clear();
            }
        }
    }

    public void ShowProductMakeup(int step)
    {
        // Step 0 removes the makeup; any other step creates it once under ProductRootPoint and
        // then reuses it.
        if (step == 0)
        {
            if (m_sprite_cur_product_makeup != null)
            {
                Destroy(m_sprite_cur_product_makeup.gameObject);
                m_sprite_cur_product_makeup = null;
            }
        }
        else if (PrefabProductMakeup != null
            && ProductRootPoint != null)
        {
            if (m_sprite_cur_product_makeup == null)
            {
                GameObject obj_makeup = Common.CreateObject(PrefabProductMakeup, ProductRootPoint);
                m_sprite_cur_product_makeup = obj_makeup.GetComponentInChildren<UISprite>();
            }

            if (m_sprite_cur_product_makeup != null)
            {
                string org_name = m_sprite_cur_product_makeup.spriteName;
                // The sprite name's last character is replaced by the step, so a name ending in
                // "1" ends in "3" at step 3.
                m_sprite_cur_product_makeup.spriteName = org_name.Substring(0, org_name.Length - 1) + step.ToString();
                m_sprite_cur_product_makeup.MakePixelPerfect();
            }
        }
    }
    #endregion
}
