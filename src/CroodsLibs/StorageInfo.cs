/*
 * Storage units are kept by id and also placed in the list of whoever owns them.
 * GenerateStorageInst builds a unit and registers it through UpdatgeStorageInst, which fills the
 * id table and the owner's list. RemoveStorageInst takes the unit out of both. GetOwnerList picks
 * the owner's list for the add and for the remove.
 */
using System.Collections.Generic;

namespace CroodsLibs
{
    /// <summary>
    /// Registry of StorageInst by id. A unit of a building sits in its Products, or in its
    /// ProductQueueList when it is a produce slot; a unit without a building is a tribe product.
    /// </summary>
    public class StorageInfo
    {
        public static StorageInfo Instance = new StorageInfo();

        private Dictionary<int, StorageInst> m_storage_insts = new Dictionary<int, StorageInst>();

        public StorageInst GenerateStorageInst(int tribe_inst_id, int building_inst_id, StorageType storage_type, int product_id, int count)
        {
            StorageInst inst = new StorageInst(product_id, count);
            inst.ID = CommonManager.Instance.GetLastInstID();
            inst.TribeInstID = tribe_inst_id;
            inst.BuildingInstID = building_inst_id;
            inst.MyType = storage_type;
            // Only a produce slot counts as in a slot.
            inst.InSlot = storage_type == StorageType.ProduceSlot;
            UpdatgeStorageInst(inst);
            return inst;
        }

        public StorageInst GetStorageInst(int inst_id)
        {
            StorageInst inst = null;
            // An unknown id leaves inst null.
            m_storage_insts.TryGetValue(inst_id, out inst);
            return inst;
        }

        public void UpdatgeStorageInst(StorageInst inst)
        {
            m_storage_insts[inst.ID] = inst;
            List<StorageInst> list = GetOwnerList(inst);
            // The Contains check stops repeated updates from adding the unit twice. With no owner
            // list, only the id table changes.
            if (list != null && !list.Contains(inst))
            {
                list.Add(inst);
            }
        }

        public void RemoveStorageInst(StorageInst inst)
        {
            m_storage_insts.Remove(inst.ID);
            List<StorageInst> list = GetOwnerList(inst);
            if (list != null)
            {
                list.Remove(inst);
            }
        }

        private List<StorageInst> GetOwnerList(StorageInst inst)
        {
            BuildingInst building = inst.MyBuildingInst;
            // A positive building id never falls back to the tribe list, even when the building
            // can't be found.
            if (inst.BuildingInstID > 0)
            {
                return building == null ? null : inst.MyType == StorageType.ProduceSlot ? building.ProductQueueList : building.Products;
            }
            return inst.MyTribeInst != null ? inst.MyTribeInst.ProductList : null;
        }
    }
}
