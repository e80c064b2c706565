/*
 * Tracks the occupying and lost tribe IDs, a rotating PK opponent with its rewards, and treasure
 * boxes placed at root positions. Most changes raise the static OnMemoInstUpdate callback so
 * listeners can refresh. The occupy and lost ID sets are stored as arrays and rebuilt through a
 * temporary list on each add or remove. GetPKTribeInst picks an opponent, PKTribeInstID holds it,
 * and FinishCombatPKTribe clears it once a combat against it ends, paying out the PK rewards.
 * GenerateTreatureBoxList builds boxes, and RandomInsertBoxList spreads them over free positions
 * and indexes them three ways.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace CroodsLibs
{
  public class MemoInst : BaseInst
  {
    public delegate void DgtOnMemoInstUpdate(MemoInst inst);
    /// <summary>
    /// Static, so one handler list is shared by every instance; it receives the instance that
    /// changed.
    /// </summary>
    public static DgtOnMemoInstUpdate OnMemoInstUpdate;

    public int Point;

    public List<BoxInst> BoxInstList = new List<BoxInst>();

    /// <summary>
    /// Keyed by each box's Position; if two boxes share a position, the first one indexed stays.
    /// </summary>
    public Dictionary<int, BoxInst> BoxInstsByPos = new Dictionary<int, BoxInst>();

    /// <summary>
    /// Only boxes with a TaskID above zero are grouped here.
    /// </summary>
    public Dictionary<int, List<BoxInst>> BoxInstListByTaskID = new Dictionary<int, List<BoxInst>>();

    /// <summary>
    /// The OA fields hold OLE Automation dates as doubles and are read back through the DateTime
    /// properties below.
    /// </summary>
    public double LastOccupyTimeOA;
    public double LastGetBoxTimeOA;

    public int[] OccupyTribeInstIDs;
    public int[] LostTribeInstIDs;

    public int PKTribeInstID;
    public double PKTribeUpdateTimeOA;

    /// <summary>
    /// Resolved through TribeInfo on every read, so it follows whatever instance currently has
    /// PKTribeInstID.
    /// </summary>
    public TribeInst PKTribeInst { get { return TribeInfo.Instance.GetTribeInst(PKTribeInstID); } }

    /// <summary>
    /// Capped at five entries, oldest first, by AddToIgnorePKList.
    /// </summary>
    public List<TribeInst> IgnorePKTribeInstList = new List<TribeInst>();

    public System.DateTime LastOccupyTime 
    { 
      get 
      { 
        return DateTime.FromOADate(LastOccupyTimeOA); 
      } 
    }

    public System.DateTime LastGetBoxTime
    {
      get
      {
        return DateTime.FromOADate(LastGetBoxTimeOA);
      }
    }

    public System.DateTime PKTribeUpdateTime
    {
      get
      {
        return DateTime.FromOADate(PKTribeUpdateTimeOA);
      }
    }

    public int CurRootSpot;
    public double LastRootTimeOA;

    private Dictionary<int, int> m_cur_pk_rewards = new Dictionary<int, int>();

    public System.DateTime LastRootTime 
    { 
      get 
      { 
        return DateTime.FromOADate(LastRootTimeOA); 
      } 
    }



    /// <summary>
    /// The array is copied to a list, edited, and written back as a new array; the callback fires
    /// only when the ID was present, so removing an absent ID changes nothing.
    /// </summary>
    public void RemoveOccupyTribe(int tribe_inst_id)
    {
      List<int> ids;

      if (OccupyTribeInstIDs != null)
      {
        ids = new List<int>(OccupyTribeInstIDs);
      }
      else
      {
        ids = new List<int>();
      }

      if (ids.Contains(tribe_inst_id))
      {
        ids.Remove(tribe_inst_id);

        OccupyTribeInstIDs = ids.ToArray();

        if (OnMemoInstUpdate != null)
        {
          OnMemoInstUpdate(this);
        }
      }
    }

    /// <summary>
    /// Duplicates are refused, so the array acts as a set; the callback fires only when an ID is
    /// actually added.
    /// </summary>
    public void AddOccupyTribe(int tribe_inst_id)
    {
      List<int> ids;

      if (OccupyTribeInstIDs != null)
      {
        ids = new List<int>(OccupyTribeInstIDs);
      }
      else
      {
        ids = new List<int>();
      }

      if (!ids.Contains(tribe_inst_id))
      {
        ids.Add(tribe_inst_id);

        OccupyTribeInstIDs = ids.ToArray();

        if (OnMemoInstUpdate != null)
        {
          OnMemoInstUpdate(this);
        }
      }
    }

    public void AddLostTribe(int tribe_inst_id)
    {
      List<int> ids;

      if (LostTribeInstIDs != null)
      {
        ids = new List<int>(LostTribeInstIDs);
      }
      else
      {
        ids = new List<int>();
      }

      if (!ids.Contains(tribe_inst_id))
      {
        ids.Add(tribe_inst_id);

        LostTribeInstIDs = ids.ToArray();

        if (OnMemoInstUpdate != null)
        {
          OnMemoInstUpdate(this);
        }
      }
    }

    /// <summary>
    /// Besides removing the ID, this stamps LastOccupyTimeOA with the current time, but only when
    /// the ID was present.
    /// </summary>
    public void RemoveLostChildTribe(int tribe_inst_id)
    {
      List<int> ids;

      if (LostTribeInstIDs != null)
      {
        ids = new List<int>(LostTribeInstIDs);
      }
      else
      {
        ids = new List<int>();
      }

      if (ids.Contains(tribe_inst_id))
      {
        ids.Remove(tribe_inst_id);

        LostTribeInstIDs = ids.ToArray();
        LastOccupyTimeOA = CommonManager.Instance.CurDateTimeOA;

        if (OnMemoInstUpdate != null)
        {
          OnMemoInstUpdate(this);
        }
      }
    }

    public void UpdateBoxStatus()
    {
    }

    public TribeInst GetPKTribeInst(bool is_child, int seed = 0)
    {
      //arguments
      TribeInst return_tribe = null;
      //process
      List<LocalData.TribeData> pk_tribes = LocalDataManager.Instance.DataBank.GetTribesByType(LocalData.TribeType.NPC);
      if (pk_tribes != null && pk_tribes.Count > 0)
      {
        // Seeded from the current millisecond plus seed, so two calls in the same millisecond with
        // the same seed pick the same prototype; a different seed separates them.
        System.Random rand = new System.Random(CommonManager.Instance.CurDateTime.Millisecond + seed);
        int index = rand.Next(0, pk_tribes.Count);
        LocalData.TribeData tribe_proto = pk_tribes[index];
        // An existing instance of the chosen prototype is reused; a new one is generated only if
        // none exists.
        return_tribe = TribeInfo.Instance.GetTribeInstByProtoID(tribe_proto.ID);
        if (return_tribe == null)
        {
          int myHomeGrade = MyTribeInst.GetHomeGrade();
          System.Random gradeRandom = new System.Random(CommonManager.Instance.CurDateTime.Millisecond + seed + 5000);
          // Next excludes its upper bound, so the grade falls in home-3 to home+2 before clamping
          // to 1..10; with a home grade of 2 the draw is -1..4 and ends up 1..4.
          int grade = gradeRandom.Next(myHomeGrade - 3, myHomeGrade + 3);
          if (grade > 10)
          {
            grade = 10;
          }
          else if (grade < 1)
          {
            grade = 1;
          }

          return_tribe = TribeInfo.Instance.GenerateTribeInst(0, tribe_proto.ID, string.Empty, 0, 0, false);

          return_tribe.UpgradeTribeAllBuildings(grade);
        }
      }
      return return_tribe;
    }

    public TribeInst RefreshPKTribeInst()
    {
      double hours = (CommonManager.Instance.CurDateTime - PKTribeUpdateTime).TotalHours;

      bool is_update_time_up = false;

      if (is_update_time_up)
      {
        TribeInst pk_tribe = GetPKTribeInst(false, 0);

        if (pk_tribe != null)
        {
          PKTribeInstID = pk_tribe.ID;
          PKTribeUpdateTimeOA = CommonManager.Instance.CurDateTimeOA;

          if (OnMemoInstUpdate != null)
          {
            OnMemoInstUpdate(this);
          }
        }
      }

      // Returns whatever the current PKTribeInstID resolves to, whether or not a new pick was
      // made.
      return PKTribeInst;
    }

    public void AddToIgnorePKList(TribeInst tribe_inst)
    {
      // The oldest entry is dropped whenever five are held, before the duplicate check runs.
      if (IgnorePKTribeInstList.Count >= 5)
      {
        IgnorePKTribeInstList.RemoveAt(0);
      }

      if (!IgnorePKTribeInstList.Contains(tribe_inst))
        IgnorePKTribeInstList.Add(tribe_inst);
    }

    /// <summary>
    /// True when the tribe is not in the ignore list, as decided by List.Contains.
    /// </summary>
    public bool CheckPKTribeValidate(TribeInst tribe_inst)
    {
      if (!IgnorePKTribeInstList.Contains(tribe_inst))
      {
        return true;
      }

      return false;
    }

    public Dictionary<int, int> GetCurPKRewards()
    {
      return m_cur_pk_rewards;
    }

    public bool FinishCombatPKTribe(int combat_inst_id)
    {
      bool has_executed = false;

      CombatInst combat_inst = CombatInfo.Instance.GetCombatInst(combat_inst_id);

      // Rewards are paid only when the combat's target is the current PK opponent; any other
      // combat returns false and changes nothing.
      if (combat_inst != null && combat_inst.TargetTribeInstID == PKTribeInstID)
      {
        MyTribeInst.AddStorage(GetCurPKRewards());
        // Zero clears the selection, and the update time is stamped so the clearing moment is
        // recorded.
        PKTribeInstID = 0;
        PKTribeUpdateTimeOA = CommonManager.Instance.CurDateTimeOA;

        if (OnMemoInstUpdate != null)
        {
          OnMemoInstUpdate(this);
        }

        has_executed = true;
      }

      return has_executed;
    }

    /// <summary>
    /// Each box takes one random entry from id_list, which is consumed as it goes, so no two boxes
    /// in one call receive the same position.
    /// </summary>
    private void RandomInsertBoxList(ref List<int> id_list, List<BoxInst> box_list)
    {
      for (int i = 0; i < box_list.Count; ++i)
      {
        // When positions run out, the remaining boxes are left unplaced and unindexed.
        if (id_list.Count == 0)
          break;

        BoxInst box = box_list[i];

        // The seed mixes the current millisecond with the loop index and box ID, so boxes in the
        // same call draw differently.
        System.Random r = new System.Random(CommonManager.Instance.CurDateTime.Millisecond + i * 1000 + box.ID);

        int index = r.Next(0, id_list.Count);

        if (index < id_list.Count)
        {
          int position = id_list[index];

          id_list.RemoveAt(index);


          box.SetRootPosition(position);

          // The Contains checks keep repeated calls from indexing the same box twice in the list
          // or position map.
          if (!BoxInstList.Contains(box))
          {
            BoxInstList.Add(box);
          }

          if (!BoxInstsByPos.ContainsKey(box.Position))
          {
            BoxInstsByPos.Add(box.Position, box);
          }


          if (box.TaskID > 0)
          {
            if (!BoxInstListByTaskID.ContainsKey(box.TaskID))
            {
              BoxInstListByTaskID.Add(box.TaskID, new List<BoxInst>());
            }

            BoxInstListByTaskID[box.TaskID].Add(box);
          }
        }
      }
    }

    public bool GenerateRootBoxInsts(int task_id)
    {
      bool has_executed = true;

      return has_executed;
    }

    /// <summary>
    /// Splits total_nums units of one product into boxes: each box before the last allowed one
    /// takes a random min..max amount, capped at what remains, and the last takes the whole
    /// remainder. With total 10, min 2, max 4 and max_box_count 3, draws of 3 and 4 leave 3 for the
    /// third box. A total of zero or less yields an empty list.
    /// </summary>
    private List<BoxInst> GenerateTreatureBoxList(int product_id, int total_nums, int min_in_box, int max_in_box, int max_box_count, int task_id)
    {
      List<BoxInst> insts = new List<BoxInst>();

      int[] product_ids = new int[] { product_id };

      while (total_nums > 0)
      {
        int each_box_nums = total_nums;

        // Once max_box_count-1 boxes exist, each_box_nums stays at the full remainder, so the next
        // box ends the loop.
        if (insts.Count < max_box_count - 1)
        {
          System.Random r = new System.Random(CommonManager.Instance.CurDateTime.Millisecond  + product_id + insts.Count);

          each_box_nums = r.Next(min_in_box, max_in_box + 1);
          if (each_box_nums > total_nums)
          {
            each_box_nums = total_nums;
          }
        }

        if (each_box_nums > 0)
        {
          BoxInst inst = BoxInfo.Instance.GenerateBoxInst(MyTribeInst.ID, BoxType.Treature, BindTargetType.None, 0, product_ids, new int[] { each_box_nums }, task_id);
          insts.Add(inst);

          total_nums -= each_box_nums;
        }
      }
      return insts;
    }

    /// <summary>
    /// Seeded by the order ID alone, so the same order always gets the same product and a count
    /// from 1 to 5.
    /// </summary>
    private StorageInst GetRandomProduct(OrderInst inst, List<LocalData.ProductData> product_list)
    {
      System.Random r = new System.Random(inst.ID);

      int index = r.Next(0, product_list.Count);

      return new StorageInst { ProductID = product_list[index].ProductID, Count = r.Next(1, 6) };
    }

    /// <summary>
    /// Valid only while LastRootTime falls in the same calendar hour as the current time; a root at
    /// 14:59 is expired at 15:00 even though only a minute has passed.
    /// </summary>
    public bool ValidBoxInstList()
    {
      bool is_expired = false;

      if (LastRootTime.Year != CommonManager.Instance.CurDateTime.Year)
      {
        is_expired = true;
      }
      else
      {
        if (LastRootTime.Month != CommonManager.Instance.CurDateTime.Month)
        {
          is_expired = true;
        }
        else
        {
          if (LastRootTime.Day != CommonManager.Instance.CurDateTime.Day)
          {
            is_expired = true;
          }
          else
          {
            if (LastRootTime.Hour != CommonManager.Instance.CurDateTime.Hour)
            {
              is_expired = true;
            }
          }
        }
      }

      return !is_expired;
    }

    public int GetCurRootSpot()
    {
      return CurRootSpot;
    }

    public Dictionary<int, int> GetGoForwardPrice()
    {
      Dictionary<int, int> price = new Dictionary<int, int>();
      int productId = 4;
      int value = 0;
      price.Add(productId, value);
      return price;
    }

    public BoxInst[] GoForwardRoot(bool use_res)
    {
      List<BoxInst> boxs = new List<BoxInst>();
      return boxs.ToArray();
    }
  }
}
