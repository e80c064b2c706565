/*
 * Home-mode worker AI. A queue of targets is walked to one by one every 0.2s while the avatar
 * idles, and after long idling it wanders near its building or the tribe area. DoCheckIn on
 * arrival either starts work through BeginWork or drops off carried goods at a mine building.
 * Update ends work once the time elapsed since the start reaches TotalWorkingTime, and EndWork
 * checks out of the target. Carried goods are counted in Products and shown as carry equipment.
 */
using UnityEngine;
using System.Collections.Generic;
using static CroodsLibs.LocalData;
using CroodsLibs;

public class AvatarAIWorker : AvatarAI 
{
    public GameObject PrefabUIOperation;

    [HideInInspector]
    public BetterList<GameBehaviour> WaitTargetList;
    [HideInInspector]
    public float CurWorkingTime;

    private int m_product_id;
    private GameBehaviour m_cur_bind_target;
    private GameBehaviour m_cur_working_target;
    [HideInInspector]
    public Dictionary<int, int> Products;
    /// <summary>
    /// Tick accumulator; Update runs its body about every 0.2s and then zeroes it.
    /// </summary>
    private float m_cut_tick_time;
    [HideInInspector]
    public bool IsWaitingMode;
    /// <summary>
    /// -1 means unknown; each setter of ProductID, CurBindTarget and CurWorkingTarget sets it back
    /// to -1, so it is reloaded on the next read.
    /// </summary>
    private float m_total_work_time = -1;

    public float DefaultIdleTime = 5;

    public int ProductID
    {
        get { return m_product_id; }
        set { m_product_id = value; m_total_work_time = -1; }
    }
    public GameBehaviour CurBindTarget
    {
        get { return m_cur_bind_target; }
        set { m_cur_bind_target = value; m_total_work_time = -1; }
    }
    public GameBehaviour CurWorkingTarget
    {
        get { return m_cur_working_target; }
        set { m_cur_working_target = value; m_total_work_time = -1; }
    }
    /// <summary>
    /// Lazily loads ProduceTime from the product table when unknown and ProductID is positive; with
    /// ProductID 0 it stays -1 until it is set explicitly.
    /// </summary>
    public float TotalWorkingTime
    {
        get 
        {
            if (m_total_work_time < 0 && ProductID > 0)
            {
                ProductData product = LocalDataManager.Instance.DataBank.ProductDB[ProductID];
                m_total_work_time = product.ProduceTime;
            }
            return m_total_work_time; 
        }
        set { m_total_work_time = value; }
    }
    protected override void Awake()
    {
        base.Awake();
        WorldManager.OnUpdateBuildingPos += OnUpdateBuildingPos;

        // Created in Awake rather than ResetState, so the queue and carried products survive
        // SetEnable calls.
        WaitTargetList = new BetterList<GameBehaviour>();
        Products = new Dictionary<int, int>();
        CurWorkingTime = 0;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        WorldManager.OnUpdateBuildingPos -= OnUpdateBuildingPos;
    }

    void Start()
    {
        if (WorldManager.Instance == null || HomeManager.Instance == null)
        {
            return;
        }

        m_cut_tick_time = 0;
    }

    /// <summary>
    /// Only for the Woman hero type: a growing block is queued, and a grown block ends the current
    /// work or leaves the queue. The block's own stored state is checked, not new_state.
    /// </summary>
    private void OnFarmChangeState(FarmBlock block, FarmBlockState last_state, FarmBlockState new_state)
    {
        if (Owner.MyHeroType == HeroType.Woman)
        {
            if (block.MyInst.MyState == FarmBlockState.Growing)
            {
                AttachWorkQueue(block);
            }
            else if (block.MyInst.MyState == FarmBlockState.GrowUp)
            {
                if (CurWorkingTarget == block)
                {
                    EndWork();
                }
                else
                {
                    RemoveWorkQueue(block);
                }
            }
        }
    }

    void Update()
    {
        if (HomeManager.Instance == null)
        {
            return;
        }

        if (IsWaitingMode)
        {
            return;
        }

        m_cut_tick_time += Time.deltaTime;

        if (m_cut_tick_time > 0.2f)
        {
            // Queued targets are handled only when idle with no pending move positions, so a walk
            // in progress is never replaced.
            if (Owner.CurActStateMachine.CurState is IdleState && Owner.MoveTarPosQueue.size == 0)
            {
                if (WaitTargetList.size > 0)
                {
                    //在移动目标设置完之后，再移除(发现移动失败是因为 列表中的目标先被删除了)
                    if (WaitTargetList[0] != null)
                    {
                        // A null head is still removed so the queue cannot stall.
                        Owner.MoveToTarget(WaitTargetList[0], Vector3.zero, true, true, false);
                    }
                    WaitTargetList.RemoveAt(0);
                }
                else if (Owner.CurIdlingTime >= DefaultIdleTime)
                {
                    if (Owner.MyBuilding != null)
                    {
                        if (Owner.MyBuilding.WorkerStayInBuilding)
                        {
                            // x is the owner's BodyRect.x minus a random part of (building
                            // BodyRect.x minus half the owner's), e.g. 40 and 200 give x in (-140,
                            // 40]. It is shifted by the building's target position when the
                            // building has no WorkerPoint.
                            Vector3 target_pos = new Vector3(Owner.BodyRect.x - UnityEngine.Random.value * (Owner.MyBuilding.BodyRect.x - Owner.BodyRect.x / 2), 0, 0);

                            if (Owner.MyBuilding.WorkerPoint == null)
                            {
                                target_pos += WorldManager.Instance.GetTargetPos(Owner.MyBuilding);
                            }

                            Owner.MoveToPos(target_pos, null);
                        }
                        else
                        {
                            // A roll of 0 sends the worker back into its building; any other roll
                            // wanders between the building's WalkExtendLeft and WalkExtendRight.
                            int rnd = NGUITools.RandomRange(0, 5);
                            if (rnd == 0)
                            {
                                Owner.MoveToTarget(Owner.MyBuilding, Vector3.zero, false, true, false);
                            }
                            else
                            {
                                float min = Owner.MyBuilding.CurPos.x - Owner.MyBuilding.WalkExtendLeft;
                                float max = Owner.MyBuilding.CurPos.x + Owner.MyBuilding.WalkExtendRight;
                                RandomWalk(min, max);
                            }
                        }
                    }
                    else if (Owner.MyInst.TribeInstID > 0)
                    {
                        // Tribe members without a building wander from 0 up to MaxBuildingPosX
                        // less half the screen width times CurAspect.
                        RandomWalk(0, WorldManager.Instance.MaxBuildingPosX - Screen.width / 2f * WorldManager.Instance.CurAspect);
                    }
                }
            }
            else if ((Owner.CurActStateMachine.CurState is WorkProducingState) && CurWorkingTarget != null)
            {
                if ((CommonManager.Instance.CurDateTime - Owner.MyInst.StartWorkTime).TotalSeconds >= TotalWorkingTime)
                {
                    // The target is kept because EndWork clears CurWorkingTarget; a finished farm
                    // block is queued again so the worker returns to it.
                    GameBehaviour finished_target = CurWorkingTarget;
                    EndWork();
                    if (finished_target is FarmBlock)
                    {
                        AttachWorkQueue(finished_target);
                    }
                }
            }

            m_cut_tick_time = 0;
        }
    }

    /// <summary>
    /// Resetting the idle time makes the next wander wait another DefaultIdleTime; x is uniform
    /// between min and max at DefaultY.
    /// </summary>
    private void RandomWalk(float min, float max)
    {
        Owner.CurIdlingTime = 0;
        float pos_x = min + UnityEngine.Random.value * (max - min);
        Vector3 end_pos = new Vector3(pos_x, Owner.DefaultY, 0);
        Owner.MoveToPos(end_pos, null);
    }

    public void AttachWorkQueue(GameBehaviour target)
    {
        if (target != null)
        {
            // Only a walk with no move target, such as a random wander, is cancelled; a walk to a
            // target keeps going.
            if (Owner.CurMoveToTarget == null)
            {
                Owner.CancelWalk(true);
            }

            if (!WaitTargetList.Contains(target))
            {
                WaitTargetList.Add(target);
            }
        }
    }

    public void RemoveWorkQueue(GameBehaviour target)
    {
        if (WaitTargetList.Contains(target))
        {
            WaitTargetList.Remove(target);
        }
    }

    /// <summary>
    /// Ignored unless the owner is in the target's TempWorkerList; the queue head is popped if it
    /// is this target.
    /// </summary>
    public void DoCheckIn(GameBehaviour target)
    {
        if (!target.TempWorkerList.Contains(Owner))
        {
            return;
        }

        if (WaitTargetList.size > 0 && WaitTargetList[0] == target)
        {
            WaitTargetList.RemoveAt(0);
        }

        if (target is FarmBlock)
        {
            FarmBlock farm_block = target as FarmBlock;
            if (farm_block.CurStateMachine.CurState is FarmGrowingState)
            {
                BeginWork(target, farm_block.ProductID);
            }
        }
        else if (target is Building)
        {
            Building building = target as Building;

            if (building.CurStateMachine.CurState is BuildingIdleState)
            {
                // A worker of the configured worker proto at a mine building drops any carried
                // product matching the building's ProductID. It is then sent to the mine if
                // storage remains, or put on the building's waiting list.
                if (building.MyTargetMine != null && Owner.ProtoID == CommonManager.Instance.WorkerProtoID)
                {
                    foreach (KeyValuePair<int, int> prod_kv in Products)
                    {
                        if (building.ProductID == prod_kv.Key)
                        {
                            Products.Remove(prod_kv.Key);
                            StopCarrying();
                            // break right after Remove keeps the foreach from moving on over the
                            // changed dictionary.
                            break;
                        }
                    }

                    if (building.MyInst.RemainStorage > 0)
                    {
                        building.MyTargetMine.SetWorker(Owner);
                    }
                    else
                    {
                        building.WaitingList.Add(Owner);
                    }
                }
                else
                {
                    BeginWork(target, building.ProductID);
                }
            }
            else if ((building.CurStateMachine.CurState is BuildingBuildState) || (building.CurStateMachine.CurState is BuildingUpgradeState))
            {
                // Building or upgrading uses product 0, so no product tool or produce time
                // applies.
                BeginWork(target, 0);
            }
        }
    }

    public void BackToHome()
    {
        if (CurBindTarget != null && CurBindTarget is Building)
        {
            (CurBindTarget as Building).SetWorker(Owner);
        }
    }

    public void BeginWork(GameBehaviour target, int product_id)
    {
        // Order matters: the ProductID setter resets the cached time to -1, so TotalWorkingTime
        // must be assigned after it or it would be lost.
        CurWorkingTarget = target;
        ProductID = product_id;
        TotalWorkingTime = target.WorkTime;

        if (CurWorkingTarget is Building && Owner.MyInst != null)
        {
            Building building = CurWorkingTarget as Building;
            if (building.CurStateMachine.CurState is BuildingUpgradeState
                || building.CurStateMachine.CurState is BuildingBuildState
                || building.CurStateMachine.CurState is BuildingPreBuildState)
            {
                // 10,000,000 seconds keeps the elapsed-time check in Update from ending
                // construction work in practice.
                TotalWorkingTime = 10000000;
            }
        }

        if (Owner.MyInst != null)
        {
            Owner.MyInst.StartWorkTimeOA = CommonManager.Instance.CurDateTimeOA;
        }
        CurWorkingTime = 0;

        Owner.UpdateProductTool(ProductID);
        Owner.CurActStateMachine.ChangeState(WorkProducingState.Instance);
    }

    /// <summary>
    /// Walking is always cancelled. With a work target, the product, carry visuals and tool are
    /// removed and the owner checks out; with none, the whole queue is dropped instead.
    /// </summary>
    public void EndWork()
    {
        Owner.CancelWalk(true);

        if (CurWorkingTarget != null)
        {
            ProductID = 0;
            if (Owner.CurAnimState == Avatar.AnimState.Carry)
            {
                StopCarrying();
            }
            Owner.RemoveEquip(EquipType.WorkTool, false);

            Owner.DoCheckOut(CurWorkingTarget);
            CurWorkingTarget = null;
        }
        else
        {
            ClearWaitTargetList();
        }
    }

    /// <summary>
    /// Only buildings are told to remove the worker; other queued targets such as farm blocks are
    /// just dropped.
    /// </summary>
    public void ClearWaitTargetList()
    {
        for (int i = 0; i < WaitTargetList.size; i++)
        {
            GameBehaviour target = WaitTargetList[i];
            Building building = target as Building;
            if (building != null)
            {
                building.RemoveWorker(Owner);
            }
        }
        WaitTargetList.Clear();
    }

    /// <summary>
    /// Counts add up per product, e.g. carrying 3 of product 5 and then adding 2 gives 5. The Carry
    /// animation is set even when the product has no carry prefab.
    /// </summary>
    public void StartCarrying(int product_id, int nums)
    {
        Owner.RemoveEquip(EquipType.WorkTool, false);
        StopCarrying();

        if (!Products.ContainsKey(product_id))
        {
            Products.Add(product_id, nums);
        }
        else
        {
            Products[product_id] += nums;
        }
        ProductData product_data = LocalDataManager.Instance.DataBank.ProductDB[product_id];
        GameObject product_object = (GameObject)ResourceManager.Instance.Load(ResourceManager.ResourceType.Product, product_data.PrefabName);
        if (product_object != null)
        {
            Product product = product_object.GetComponent<Product>();
            GameObject carry_prefab = product.PrefabCarryItem;
            if (carry_prefab != null)
            {
                Owner.AttachEquipByPrefab(carry_prefab, 0, EquipType.CarryGoods);
            }
        }
        Owner.CurAnimState = Avatar.AnimState.Carry;
    }

    public void StopCarrying()
    {
        // Products is not changed here; entries are removed only at drop-off in DoCheckIn.
        Owner.RemoveEquip(EquipType.CarryGoods, false);
        Owner.CurAnimState = Avatar.AnimState.None;
    }

    private void OnUpdateBuildingPos()
    {
        // Keeps the worker on its working target when that target's position is updated and its
        // ProtoID is 4.
        if (CurWorkingTarget != null && CurWorkingTarget.ProtoID == 4)
        {
            Owner.SetPosition(CurWorkingTarget.CurPos);
        }
    }
}
