/*
 * Keeps BuildingInst objects by id and applies the changes that go through that registry: creation
 * from BuildingDB, registration into the tribe together with storage units, removal, cancellation
 * with a refund, swapping two positions and the woods total for a destroyed building.
 * GenerateBuildingInst and every later re-registration both pass through UpdatgeBuildingInst.
 * Removal, including cancellation, ends in RemoveBuilding, which sets IsDelete and takes the
 * building out of its tribe.
 */
using System;
using System.Collections.Generic;

namespace CroodsLibs
{
    /// <summary>
    /// Registry of the building instances by ID, with the rules for cancelling, swapping and
    /// destroying buildings. The upgrade and storage events are raised by BuildingInst, the
    /// creation event here.
    /// </summary>
    public class BuildingInfo
    {
        public delegate void DgtOnBuldingStorageUpdate(BuildingInst inst);
        public static DgtOnBuldingStorageUpdate OnBuildingStorageUpdate;
        public static DgtOnBuldingStorageUpdate OnBuildingInstCreated;
        public static DgtOnBuldingStorageUpdate OnBuildingStartUpgrade;
        public static DgtOnBuldingStorageUpdate OnBuildingUpgrade;

        public delegate void DgtOnBuldingStorageChange(BuildingInst inst, int product_id, int count);
        public static DgtOnBuldingStorageChange OnBuildingStorageAdded;
        public static DgtOnBuldingStorageChange OnBuldingStorageUsed;

        public static BuildingInfo Instance = new BuildingInfo();

        Dictionary<int, BuildingInst> m_building_insts = new Dictionary<int, BuildingInst>();

        public BuildingInst GetBuildingInst(int inst_id)
        {
            BuildingInst inst = null;
            m_building_insts.TryGetValue(inst_id, out inst);
            return inst;
        }

        public BuildingInst GenerateBuildingInst(int tribe_inst_id, int building_id, int position, BuildingInstState state)
        {
            // An unknown building proto returns null and creates nothing.
            LocalData.BuildingData b_data;
            if (!LocalDataManager.Instance.DataBank.BuildingDB.TryGetValue(building_id, out b_data))
            {
                return null;
            }

            BuildingInst inst = new BuildingInst();
            inst.ID = CommonManager.Instance.GetLastInstID();
            inst.ProtoID = building_id;
            inst.TribeInstID = tribe_inst_id;
            inst.MyType = b_data.MyType;
            // The starting state is taken as given, so the caller decides whether the building
            // begins waiting, under construction or otherwise.
            inst.MyState = state;
            inst.Position = position;
            inst.CreateTimeOA = CommonManager.Instance.CurDateTimeOA;
            inst.StartWorkTimeOA = inst.CreateTimeOA;
            UpdatgeBuildingInst(inst);

            return inst;
        }

        /// <summary>
        /// Registers the building and its storage units and puts it in its tribe. A building not
        /// known before is announced as created.
        /// </summary>
        public void UpdatgeBuildingInst(BuildingInst inst)
        {
            // Checked before the write below, so registering the same id again does not raise the
            // creation event a second time.
            bool is_new = !m_building_insts.ContainsKey(inst.ID);
            m_building_insts[inst.ID] = inst;

            // Both the stored products and the production queue have their storage units
            // registered with StorageInfo.
            TribeInfo.Register(inst.Products, StorageInfo.Instance.GetStorageInst, StorageInfo.Instance.UpdatgeStorageInst);
            TribeInfo.Register(inst.ProductQueueList, StorageInfo.Instance.GetStorageInst, StorageInfo.Instance.UpdatgeStorageInst);
            if (inst.MyTribeInst != null)
            {
                // A different object already listed under the same id is dropped before
                // AddBuilding, so a replacement object does not sit in the tribe next to the old
                // one with that id.
                inst.MyTribeInst.BuildingInstList.RemoveAll(b => b.ID == inst.ID && b != inst);
                inst.MyTribeInst.AddBuilding(inst);
            }

            if (is_new && OnBuildingInstCreated != null)
            {
                OnBuildingInstCreated(inst);
            }
        }

        public void RemoveBuilding(int inst_id)
        {
            BuildingInst inst = GetBuildingInst(inst_id);
            if (inst != null)
            {
                m_building_insts.Remove(inst_id);
                inst.IsDelete = true;
                if (inst.MyTribeInst != null)
                {
                    inst.MyTribeInst.RemoveBuilding(inst);
                }
            }
        }

        /// <summary>
        /// A building still waiting or under construction is taken down and its cost goes back
        /// to the tribe.
        /// </summary>
        public bool CancelBuilding(int inst_id)
        {
            BuildingInst inst = GetBuildingInst(inst_id);
            // Only PreBuild, InBuild and None can be cancelled; an idle or upgrading building
            // returns false and is left untouched.
            if (inst == null || (inst.MyState != BuildingInstState.PreBuild && inst.MyState != BuildingInstState.InBuild && inst.MyState != BuildingInstState.None))
            {
                return false;
            }

            // The refund is the ProduceResources of the ProductDB entry under the building's proto
            // id; without that entry or a tribe the building is still removed, with nothing
            // returned.
            LocalData.ProductData p_data;
            if (inst.MyTribeInst != null && LocalDataManager.Instance.DataBank.ProductDB.TryGetValue(inst.ProtoID, out p_data))
            {
                inst.MyTribeInst.AddStorage(p_data.ProduceResources);
            }
            RemoveBuilding(inst_id);

            return true;
        }

        public bool ExchangeBuilingPosition(int inst_id0, int inst_id1)
        {
            BuildingInst inst0 = GetBuildingInst(inst_id0);
            BuildingInst inst1 = GetBuildingInst(inst_id1);
            // Unknown ids or the same building twice return false with no position changed.
            if (inst0 == null || inst1 == null || inst0 == inst1)
            {
                return false;
            }

            // The first position is held aside because inst0 takes inst1's position before inst1
            // is moved.
            int position = inst0.Position;
            inst0.ChangePosition(inst1.Position);
            inst1.ChangePosition(position);

            return true;
        }

        /// <summary>
        /// The woods a building of the proto at the given grade took: its building cost plus the
        /// cost of every upgrade up to that grade.
        /// </summary>
        public int GetWoodsByDestroy(int building_id, int grade)
        {
            // Example: a build cost of 100 woods and a target grade of 3 with growth data needing
            // 50 woods at grade 2 and 80 at grade 3 gives 230.
            int woods_id = (int)LocalData.ProductType.Woods;
            int woods = 0;
            LocalData.ProductData p_data;
            if (LocalDataManager.Instance.DataBank.ProductDB.TryGetValue(building_id, out p_data) && p_data.ProduceResources.ContainsKey(woods_id))
            {
                woods += p_data.ProduceResources[woods_id];
            }

            Dictionary<int, LocalData.BuildingGradeGrowthData> grades;
            if (LocalDataManager.Instance.DataBank.BuildingGradeGrowthDB.TryGetValue(building_id, out grades))
            {
                // Starts at grade 2 because grade 1 is covered by the build cost; a grade of 1 or
                // below adds no upgrades, and grades missing from the growth data are skipped.
                for (int ig = 2; ig <= grade; ig++)
                {
                    if (grades.ContainsKey(ig))
                    {
                        foreach (StorageInst si in grades[ig].NeedResources)
                        {
                            if (si.ProductID == woods_id)
                            {
                                woods += si.Count;
                            }
                        }
                    }
                }
            }

            return woods;
        }
    }
}
