/*
 * Tracks one task's progress for a tribe: stars earned, completion counts, the current enemy or
 * elite target, a bound tribe and a voyage route made of numbered spots with boxes placed on them.
 * Completing a task builds a reward list from the task's table row and adds it to the owning
 * tribe. Starting a voyage builds the route and places boxes, each step advances the boat, and
 * reaching the last spot completes the parent task. Enemy refresh and the voyage cooldown share
 * one timestamp, LastUpdateEnermyTimeOA. State changes are announced through static delegates, so
 * every subscriber hears about every instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;



namespace CroodsLibs
{
  // 任务Instance
  public class TaskInst : BaseInst
  {
    #region Delegate
    /// <summary>
    /// Static callback fired after most state changes; because it is static, one subscription
    /// receives updates for all TaskInst objects and tells them apart by the argument.
    /// </summary>
    public delegate void DgtOnTaskInstUpdate(TaskInst inst);
    public static DgtOnTaskInstUpdate OnTaskInstUpdate;

    /// <summary>
    /// Fired once at the end of GenerateBoatRoots, just before OnTaskInstUpdate, so listeners can
    /// redraw the route's boxes.
    /// </summary>
    public delegate void DgtOnTaskInstRootGenerated(TaskInst inst);
    public static DgtOnTaskInstRootGenerated OnTaskInstRootGenerated;

    /// <summary>
    /// Fired whenever CurEnermyTribeID is set or cleared, always before OnTaskInstUpdate in the
    /// same call.
    /// </summary>
    public delegate void DgtOnTaskEnermyTribeUpdate(TaskInst inst);
    public static DgtOnTaskEnermyTribeUpdate OnTaskEnermyTribeUpdate;
    #endregion

    #region Property
    /// <summary>
		/// 完成的星数
		/// </summary>
    public int FinishStars = 0;

    /// <summary>
		/// 完成的时间
		/// </summary>
    public double FinishTimeOA = 0;
    /// <summary>
		/// 完成的时间
		/// </summary>
    public System.DateTime FinishTime
    {
      // Stored as an OLE Automation double; an unset 0 still converts to the OA base date rather
      // than failing.
      get
      {
        return System.DateTime.FromOADate(FinishTimeOA);
      }
    }

    /// <summary>
    /// Looks up the task's table row by ProtoID and returns null when it is absent; most methods
    /// below read MyData without a null check, so they depend on ProtoID being present in TaskDB.
    /// </summary>
    public LocalData.TaskData MyData
    {
      get
      {
        if (LocalDataManager.Instance.DataBank.TaskDB.ContainsKey(ProtoID))
        {
          return LocalDataManager.Instance.DataBank.TaskDB[ProtoID];
        }
        return null;
      }
    }

    /// <summary>
    /// Zero means no tribe is bound; it is set only through ChangeBindTribe, which also stamps
    /// BindTribeTimeOA.
    /// </summary>
    public int BindTribeInstID = 0;
    /// <summary>
    /// 绑定的时间
    /// </summary>
    public double BindTribeTimeOA = 0;
    /// <summary>
    /// 绑定时间
    /// </summary>
    public System.DateTime BindTribeTime
    {
      get
      {
        return System.DateTime.FromOADate(BindTribeTimeOA);
      }
    }

    /// <summary>
    /// 绑定的部落
    /// </summary>
    public TribeInst BindTribeInst
    {
      get
      {
        // Resolved again on every read, so it follows whatever TribeInfo currently holds for
        // BindTribeInstID.
        return TribeInfo.Instance.GetTribeInst(BindTribeInstID);
      }
    }

    /// <summary>
    /// Holds the current enemy or elite target; 0 means none, and several checks test for &gt; 0.
    /// </summary>
    public int CurEnermyTribeID = 0;
    /// <summary>
    /// 最后一次刷新任务的时间
    /// </summary>
    public double LastUpdateEnermyTimeOA = 0;
    /// <summary>
    /// 最后一次刷新任务的时间
    /// </summary>
    public System.DateTime LastUpdateEnermyTime
    {
      get
      {
        return System.DateTime.FromOADate(LastUpdateEnermyTimeOA);
      }
    }
    /// <summary>
    /// 下一次刷新任务的剩余时间
    /// </summary>
    public float RemainRefreshEnermyTime
    {
      get
      {
        // Counts down from RejectOrderDeleteTime using the seconds CompareDateTime reports for the
        // last enemy update; with a limit of 600 and 200 reported seconds the result is 400, and
        // with 700 it is clamped to 0.
        float rt = CommonManager.Instance.RejectOrderDeleteTime - (float)CommonManager.Instance.CompareDateTime(LastUpdateEnermyTime).TotalSeconds;
        if (rt < 0) rt = 0;
        return rt;
      }
    }

    public double StartBoatTimeOA = 0;
    /// <summary>
    /// 开始航行时间
    /// </summary>
    public System.DateTime StartBoatTime
    {
      get
      {
        return System.DateTime.FromOADate(StartBoatTimeOA);
      }
    }
    /// <summary>
    /// 今天的航次数
    /// </summary>
    public int BoatCountToday = 0;
    /// <summary>
    /// 今天的重置数
    /// </summary>
    public int ResetCountToday = 0;
    /// <summary>
    /// Boat position on the route: 0 before the first step, MyData.RootStep once the voyage is
    /// complete.
    /// </summary>
    public int CurRootSpot = 0;

    /// <summary>
    /// 总完成数
    /// </summary>
    public int TotalFinishCount = 0;

    /// <summary>
    /// Boxes on the current route; GetBoxInstByPosition and the root_count checks in
    /// GenerateBoatRoots read this list.
    /// </summary>
    public List<BoxInst> BoxInstList = new List<BoxInst>();
    #endregion
    #region Funcs
    #region Battle
    /// <summary>
    /// Returns false and fires nothing when the id is unchanged; otherwise stores it, stamps the
    /// bind time and notifies listeners.
    /// </summary>
    public bool ChangeBindTribe(int tribe_inst_id)
    {
      bool rt = false;
      if (BindTribeInstID != tribe_inst_id)
      {
        BindTribeInstID = tribe_inst_id;
        BindTribeTimeOA = CommonManager.Instance.CurDateTimeOA;
        rt = true;
        if (OnTaskInstUpdate != null)
        {
          OnTaskInstUpdate(this);
        }
      }
      return rt;
    }


    #region Rewards
    // 记录本次奖励的PK海盗奖励
    private Dictionary<int, int> m_cur_pk_rewards = new Dictionary<int, int>();
    public Dictionary<int, int> GetPKRewards()
    {
      // Returns the live dictionary rather than a copy, so callers see later replacements only by
      // calling again.
      return m_cur_pk_rewards;
    }

    // 记录本次奖励的任务奖励列表本次奖励的海盗奖励
    private List<StorageInst> m_cur_task_rewards = new List<StorageInst>();


    /// <summary>
    /// 放弃海盗船
    /// </summary>
    /// <returns></returns>
    public bool RejectEnermyTribe()
    {
      bool rt = false;
      // Acts only when an enemy is set; stamping LastUpdateEnermyTimeOA restarts both the enemy
      // refresh countdown and the boat cooldown, which read the same timestamp.
      if (CurEnermyTribeID > 0)
      {
				CurEnermyTribeID = 0;
        LastUpdateEnermyTimeOA = CommonManager.Instance.CurDateTimeOA;
        rt = true;
        if (OnTaskEnermyTribeUpdate != null)
        {
          OnTaskEnermyTribeUpdate(this);
        }
        if (OnTaskInstUpdate != null)
        {
          OnTaskInstUpdate(this);
        }
      }

      return rt;
    }

    /// <summary>
    /// 刷新出新的海盗船
    /// 时间，以及刷新出海盗船
    /// </summary>
    public bool SetEnermyID(
      int target_id,
      bool update_time)
    {
      // Sets the target without validation and always returns true; update_time false keeps the
      // old timestamp, which RefreshEliteTask uses when clearing an expired target.
      bool rt = false;
      CurEnermyTribeID = target_id;
      if (update_time)
      {
        LastUpdateEnermyTimeOA = CommonManager.Instance.CurDateTimeOA;
      }
      rt = true;
      if (OnTaskEnermyTribeUpdate != null)
      {
        OnTaskEnermyTribeUpdate(this);
      }
      if (OnTaskInstUpdate != null)
      {
        OnTaskInstUpdate(this);
      }
      return rt;
    }

    /// <summary>
    /// 刷新按钮
    /// </summary>
    public int RefreshEnermyTribe(
      bool use_res)
    {
      return CurEnermyTribeID;
    }
    /// <summary>
    /// Returns an empty list when no enemy is set. With an enemy, the star reward is always added;
    /// money and woods are added only when the tribe row has positive amounts; friendship is added
    /// only when the row exists.
    /// </summary>
    public List<StorageInst> GetBaseNPCReward()
    {
      List<StorageInst> rt = new List<StorageInst>();
      if (CurEnermyTribeID > 0)
      {
        rt.Add(new StorageInst((int)LocalData.ProductType.Star, CommonManager.Instance.PKChildWin));
        if (LocalDataManager.Instance.DataBank.TribeDB.ContainsKey(CurEnermyTribeID))
        {
          LocalData.TribeData tribe_data = LocalDataManager.Instance.DataBank.TribeDB[CurEnermyTribeID];
          if (tribe_data.Money > 0)
          {
            rt.Add(new StorageInst((int)LocalData.ProductType.Money, tribe_data.Money));
          }
          if (tribe_data.Woods > 0)
          {
            rt.Add(new StorageInst((int)LocalData.ProductType.Woods, tribe_data.Woods));
          }          
          rt.Add(new StorageInst((int)LocalData.ProductType.Friendship, CommonManager.Instance.FriendshipPerStar));
        }  
      }
      return rt;
    }
    /// <summary>
    /// Rewards only the stars above FinishStars: with FinishStars 1 and stars 3 the base reward is
    /// computed for 2 stars. The result is stored in m_cur_task_rewards and that same list is
    /// returned, so anything callers append to it also shows up in GetTaskRewards.
    /// </summary>
    public List<StorageInst> GenerateTaskReward(int stars)
    {
      this.m_cur_task_rewards = new List<StorageInst>();
      int valid_star = stars - this.FinishStars;
      this.m_cur_task_rewards = MyData.GetBaseRewards(valid_star, CommonManager.Instance.TaskRewardIncludeBuildingWoods);
      // Bosses give one extra random spirit reward; a null from GetRandomBossSpirit adds nothing.
      if (MyData.EnermyID > 0 && LocalDataManager.Instance.DataBank.AvatarDB.ContainsKey(MyData.EnermyID))
      {
        LocalData.AvatarData avatar_data = LocalDataManager.Instance.DataBank.AvatarDB[MyData.EnermyID];
        if (avatar_data.MyType == LocalData.AvatarType.Boss)
        {
          // 完成Boss奖励小恶魔飞龙
          StorageInst reward = LocalDataManager.Instance.DataBank.GetRandomBossSpirit(MyData.EnermyID);
          if (reward != null)
          {
            this.m_cur_task_rewards.Add(reward);
          }
        }
      }

      List<StorageInst> radom_treasure_rewards = MyData.GetRandomRewards();
      if (radom_treasure_rewards != null && radom_treasure_rewards.Count > 0)
      {
        // Each random treasure entry passes its own chance roll, so any number of them, including
        // none, may be added.
        for (int i = 0; i < radom_treasure_rewards.Count; i++)
        {
          StorageInst inst = radom_treasure_rewards[i];
          // 判断 - 随机概率
          if (CommonManager.Instance.CheckDNARewardChance())
          {
            this.m_cur_task_rewards.Add(inst);
          }
        }
      }
      return this.m_cur_task_rewards;
    }
    public List<StorageInst> GetTaskRewards()
    {
      return this.m_cur_task_rewards;
    }

    /// <summary>
    /// 去刷新一次精英任务
    /// 1：如果精英任务仍然有效，则不刷新
    /// 2：如果精英任务无效，则刷新
    /// </summary>
    /// <returns></returns>
    public bool RefreshEliteTask()
    {
      // Returns true only when a new elite task is selected in this call.
      bool rt = false;
      // 做一个检查，如果CurEnermyTribeID超过精英任务时长还没有变化，那么就刷新
      if (CurEnermyTribeID > 0)
      {
        // An expired target is cleared with update_time false, so the timestamp keeps its old
        // value until a new task is chosen below.
        if (CommonManager.Instance.CompareDateTime(LastUpdateEnermyTime).TotalSeconds >=
          CommonManager.Instance.EliteTaskDuration)
        {
          SetEnermyID(0, false);
        }
      }
      if (CurEnermyTribeID == 0)
      {
        // 刷新一个精英任务
        List<LocalData.TaskData> valid_task_list =
              LocalDataManager.Instance.DataBank.GetTasksByType(LocalData.TaskType.Elite, true);
        if (valid_task_list != null && valid_task_list.Count > 0)
        {
          // Takes the first elite task whose WeekDay matches today's DayOfWeek (Sunday is 0) and
          // whose HomeGrade the tribe has reached; list order decides ties, and when nothing
          // matches the target stays 0.
          for (int i = 0; i < valid_task_list.Count; i++)
          {
            LocalData.TaskData task_data = valid_task_list[i];
            if (task_data.WeekDay == (int)CommonManager.Instance.CurDateTime.DayOfWeek && this.MyTribeInst.GetHomeGrade() >= task_data.HomeGrade)
            {
              SetEnermyID(task_data.ID, true);
              rt = true;
              break;
            }
          }
        }
      }
      return rt;
    }

    /// <summary>
    /// 完成任务
    /// 步骤，
    /// 1：生成奖励
    /// 2：判断船长任务
    /// 3：判断精英任务
    /// </summary>
    /// <returns></returns>
    public bool FinishTask(
      int stars, int souls)
    {
      // Does nothing and returns false unless stars exceed FinishStars, so replaying at the same
      // or a lower star count gives no rewards.
      bool rt = false;
      int valid_star = stars - this.FinishStars;
      if (valid_star > 0)
      {
        // Must run before FinishStars is updated below, because GenerateTaskReward subtracts
        // FinishStars; updating first would give 0 valid stars.
        List<StorageInst> storages = GenerateTaskReward(stars);
        if (souls > 0)
        {
          // Souls are capped per battle: 50 souls with a limit of 30 adds 30.
          if (souls > CommonManager.Instance.MaxSoulPerBattle)
          {
            souls = CommonManager.Instance.MaxSoulPerBattle;
          }

          storages.Add(new StorageInst((int)LocalData.ProductType.Soul, souls));
        }
        if (storages.Count > 0)
        {
          MyTribeInst.AddStorage(storages);
        }
        this.FinishStars = stars;
        // Stamping here restarts the boat cooldown that GetNextBoatToIslandTime measures.
        LastUpdateEnermyTimeOA = CommonManager.Instance.CurDateTimeOA;

        // 如果是船长任务
        if (MyData.MyTaskType == LocalData.TaskType.ChildTribe && MyData.BindTribeID > 0 &&
          LocalDataManager.Instance.DataBank.TribeDB.ContainsKey(MyData.BindTribeID))
        {
          LocalData.TribeData tribe_data = LocalDataManager.Instance.DataBank.TribeDB[MyData.BindTribeID];
          TribeInst inst = this.MyTribeInst.FindChildTribeInstByProtoID(tribe_data.ID);
          if (inst == null)
          {
            inst = MyTribeInst.AddNewChildTribe(tribe_data.ID);
          }
          if (inst != null)
          {
            ChangeBindTribe(inst.ID);
          }
        }
        else if (MyData.MyTaskType == LocalData.TaskType.Boss)
        {
          // Finishing a boss clears the target and stamps the time.
          SetEnermyID(0, true);
        }

        TotalFinishCount++;
        // Child tasks of the Boss type are announced as new elite tasks; other child types are
        // ignored here.
        LocalData.TaskData[] new_tasks = LocalDataManager.Instance.DataBank.GetTasksByParent(this.ProtoID);
        if (new_tasks != null && new_tasks.Length > 0)
        {
          for (int i = 0; i < new_tasks.Length; i++)
          {
            LocalData.TaskData task_proto = new_tasks[i];
            if (task_proto.MyTaskType == LocalData.TaskType.Boss)
            {
              if (TribeInst.OnTribeInstNewEliteTask != null)
              {
                TribeInst.OnTribeInstNewEliteTask(MyTribeInst, null, task_proto.ID);
              }
            }
          }
        }

        rt = true;
        if (OnTaskInstUpdate != null)
        {
          OnTaskInstUpdate(this);
        }

      }
      return rt;
    }

    public List<StorageInst> FinishCombatTaskNPC(int combat_inst_id)
    {
      List<StorageInst> rt = new List<StorageInst>();
      return rt;
    }

    #endregion
    #endregion

    #region Pirate
    /// <summary>
		/// 判断并且刷新当前任务的海盗
		/// </summary>
		public TribeInst RefreshPKTribeInst()
    {
      TribeInst rt = null;
      // Returns BindTribeInst, or null when nothing is bound.
      if (BindTribeInst != null)
      {
        bool need_refresh = false;
        double offset = (CommonManager.Instance.CurDateTime - BindTribeTime).TotalHours;
        if (need_refresh)
        {
          MemoInst memo = MemoInfo.Instance.GetMemoInst(TribeInstID);
          // 排除当前部落
          rt = memo.GetPKTribeInst(false, 0);
          if (rt != null)
          {
            int target_proto_id = rt.ID;
            ChangeBindTribe(target_proto_id);
            // 记录本次PK中抢夺奖励
            m_cur_pk_rewards = new Dictionary<int, int>();
            // Ceiling keeps small values nonzero: MaxMoney 1000 gives 580, MaxWoods 1001 gives
            // ceil(420.42) = 421.
            m_cur_pk_rewards.Add((int)LocalData.ProductType.Money, (int)Math.Ceiling(BindTribeInst.MaxMoney * 0.58));
            m_cur_pk_rewards.Add((int)LocalData.ProductType.Woods, (int)Math.Ceiling(BindTribeInst.MaxWoods * 0.42));
            if (OnTaskInstUpdate != null)
            {
              OnTaskInstUpdate(this);
            }
          }
        }
      }
      return BindTribeInst;
    }

    /// <summary>
    /// 战斗PK结束 - 返回掉落
    /// </summary>
    public Dictionary<int, int> FinishCombatPKTribe(int combat_inst_id)
    {
      Dictionary<int, int> rt = new Dictionary<int, int>();
      return rt;
    }
    #endregion

    #region BoatMode
    /// <summary>
		/// 获取重置船长功能的消耗钻石
		/// </summary>
		public int GetResetBoatDiamonds()
    {
      // The price is derived from the seconds left on the boat cooldown, so it changes as the
      // cooldown runs down.
      return CommonManager.Instance.ConvertTimeToDiamond(this.GetNextBoatToIslandTime());
    }

    /// <summary>
    /// 下一次船长模式时间
    /// </summary>
    /// <returns></returns>
    public int GetNextBoatToIslandTime()
    {
      // Seconds left on the cooldown, rounded up so part of a second still counts: an interval of
      // 3600 with 100.2 elapsed seconds gives 3600 - 101 = 3499; it never goes below 0.
      int rt = CommonManager.Instance.PortNextGoInterval - (int)Math.Ceiling(CommonManager.Instance.CompareDateTime(LastUpdateEnermyTime).TotalSeconds);
      if (rt < 0) rt = 0;
      return rt;
    }

    /// <summary>
		/// 重置船长次数
		/// </summary>
		public bool ResetBoatCount(bool use_res)
    {
      // With use_res false the reset is free, and the || short-circuit means UseDiamond is never
      // called; with true, the reset happens only if the diamond payment succeeds.
      bool rt = false;
      if (!use_res ||
         this.MyTribeInst.UseDiamond(GetResetBoatDiamonds()))
      {
        BoatCountToday = 0;
        ResetCountToday++;
        // Rebuilding the route also clears FinishStars and CurRootSpot, so a reset starts a fresh
        // voyage.
        GenerateBoatRoots();
        if (OnTaskInstUpdate != null)
        {
          OnTaskInstUpdate(this);
        }
        rt = true;
      }
      return rt;
    }

    public bool CheckBoatStatus()
    {
      bool rt = false;
      // A voyage may continue while it is unfinished, or start again once the cooldown reaches 0.
      if (CurRootSpot < MyData.RootStep ||
         GetNextBoatToIslandTime() <= 0)
      {
        rt = true;
      }
      return rt;
    }
    /// <summary>
    /// 启动船长身份，并且生成相应的节点等
    /// </summary>
    /// <returns></returns>
    public bool StartBoatMode()
    {
      bool rt = false;
      // Returns true whenever CheckBoatStatus allows sailing, even when no new route is built
      // because an unfinished route is being resumed.
      if (CheckBoatStatus())
      {
        rt = true;
        // 判断任务已经走完，同时允许下一次航行
        if (CurRootSpot >= MyData.RootStep)
        {
          GenerateBoatRoots();
        }
        else if (CurRootSpot == 0 && this.TotalFinishCount == 0)
        {
          GenerateBoatRoots();
        }
      }
      return rt;
    }

    /// <summary>
    /// 把船推进1步
    /// </summary>
    public int GoForwardBoat()
    {
      // Past the end, nothing changes and the current spot is returned.
      if (CurRootSpot < MyData.RootStep)
      {
        CurRootSpot++;
        // The box is looked up after moving, so it is the box on the spot the boat has just
        // reached.
        BoxInst cur_box = GetBoxInstByPosition(CurRootSpot);
        
        // 如果是PKTribe的话，创建一个新的岛屿，把箱子绑定过去
        if (cur_box != null && cur_box.MyType == BoxType.PKTribe)
        {
          // 产生岛屿
          IslandInst island = IslandInfo.Instance.GenerateIslandInst(TribeInstID, ProtoID, CurRootSpot,
            IslandType.Tribe, null, null);
          //绑定Tribe
          TribeInst pk_tribe = island.SearchPKTribe(false);
        }
     		
	      // With RootStep 5, the fifth call completes the voyage: counts go up, FinishStars
	      // becomes 1, the cooldown restarts and the route's resources are granted.
	      if (CurRootSpot == MyData.RootStep)
	      {
	        BoatCountToday++;
	        TotalFinishCount++;
	
	        //刷新当前航程的任务星数，下一次航行的时候删除该任务。
	        FinishStars = 1;
	        //重置刷新时间
          LastUpdateEnermyTimeOA = CommonManager.Instance.CurDateTimeOA;
	
	        // 给予本次航程对应的任务完成
	        MyTribeInst.AddStorage(GetIslandTaskRewards());
	        // 寻找所属的航程Task
	        TaskInst parent_task = MyTribeInst.FindTaskInstByProtoID(MyData.ParentID);
	        // Completing a voyage finishes the parent task with 3 stars and no souls, which gives
	        // rewards only if the parent had fewer than 3 stars.
	        if (parent_task != null)
	        {
	          parent_task.FinishTask(3, 0);
	        }
	      }
	
	      if (OnTaskInstUpdate != null)
	      {
          OnTaskInstUpdate(this);
        }
      }
      return CurRootSpot;
    }
    /// <summary>
    /// 获取任务完成的奖励 - 按照船长任务奖励
    /// </summary>
    /// <returns></returns>
    public Dictionary<int, int> GetIslandTaskRewards()
    {
      // Returns the row's resource map as the reward, with no scaling.
      Dictionary<int, int> rt = MyData.ProductResources;
      return rt;
    }

    /// <summary>
    /// Linear scan returning the first box at that position, or null if none is there.
    /// </summary>
    public BoxInst GetBoxInstByPosition(int pos)
    {
      BoxInst rt = null;
      for (int i = 0; i < BoxInstList.Count; i++)
      {
        if (BoxInstList[i].Position == pos)
        {
          rt = BoxInstList[i];
          break;
        }
      }
      return rt;
    }

    // 向下寻找，是否当前Island boss已经打败
    public bool CheckIslandBossFinished(
    int island_proto_id,
    ref List<TaskInst> task_list)
    {
      // 做当前任务的检查
      bool rt = false;
      // Follows only the first child task at each level. Each finished child is added to
      // task_list, and the walk stops with true at a finished Boss task. For a chain A to B to
      // boss C with B and C finished, the list becomes [B, C] and the result is true. An
      // unfinished child or a missing child ends the walk with false.
      LocalData.TaskData[] sub_island_tasks = LocalDataManager.Instance.DataBank.GetTasksByParent(island_proto_id);
      if (sub_island_tasks != null && sub_island_tasks.Length > 0)
      {
        TaskInst sub_island_inst = MyTribeInst.FindTaskInstByProtoID(sub_island_tasks[0].ID);
        if (sub_island_inst != null && sub_island_inst.FinishStars > 0)
        {
          task_list.Add(sub_island_inst);
          // 判断是否为Boss
          if (sub_island_inst.MyData.MyTaskType == LocalData.TaskType.Boss)
          {
            rt = true;
          }
          else
          {
            rt = CheckIslandBossFinished(sub_island_inst.ProtoID, ref task_list);
          }

        }
        else
        {
          rt = false;
        }
      }
      return rt;
    }

    // 重新计算航路的点
    // 按照60%出现特定类型的箱子，这样玩家会随机找到一些资源
    public bool GenerateBoatRoots()
    {
      // Always returns true; callers learn about failures only through the box placement that
      // follows.
      bool rt = true;

      // 检查当前岛boss是否已经打过，如果就是Boss，那么要在重置的情况下把Boss任务刷
      List<TaskInst> reset_task_list = new List<TaskInst>();
      // The tasks collected here are reset to -1 stars; TotalFinishCount is lowered only when the
      // chain did not reach a finished boss, so a beaten boss keeps its completion counts.
      bool is_current_island_boss_finished = CheckIslandBossFinished(ProtoID, ref reset_task_list);

      if (reset_task_list.Count > 0)
      {
        for (int i = 0; i < reset_task_list.Count; i++)
        {
          TaskInst sub_reset_task = reset_task_list[i];
          if (!is_current_island_boss_finished)
          {
            sub_reset_task.TotalFinishCount--;
          }
          sub_reset_task.FinishStars = -1;
          if (OnTaskInstUpdate != null)
          {
            OnTaskInstUpdate(sub_reset_task);
          }
        }
      }
      this.FinishStars = 0;
      this.CurRootSpot = 0;
      this.StartBoatTimeOA = CommonManager.Instance.CurDateTimeOA;

      // 移除旧的箱子
      for (int i = 0; i < BoxInstList.Count; i--, i++)
      {
        BoxInfo.Instance.RemoveBoxInst(BoxInstList[i].ID);
      }

      // 随机生成的节点数
      int root_count = (int)Math.Ceiling((double)(MyData.RootStep * 0.6f));

      // 当前航路配置
      List<int> current_spot_list = new List<int>();
      // Spots run from 1 to RootStep - 1, so the final spot never holds a box; with RootStep 7 the
      // free spots are 1 to 6.
      for (int i = 1; i < MyData.RootStep; i++)
      {
        current_spot_list.Add(i);
        // 设定为空位
      }

      int treasure_box_content = 0;
      int treasure_box_min = 1;
      int treasure_box_max = 1;
      int treasure_box_count = 1;

      List<LocalData.ProductData> valid_product_datas =
                LocalDataManager.Instance.DataBank.GetValidProductsByHomeGrade(this.MyTribeInst.GetHomeGrade());
      // The gift box is placed only on the first route of the day, before any paid reset; with a
      // count of 1, the whole BoatGiftDiamonds amount goes into a single box.
      if (BoxInstList.Count < root_count&&this.ResetCountToday == 0)
      {
        // 如果当前为初次的航程
        treasure_box_content = CommonManager.Instance.BoatGiftDiamonds;
        // 按照每个箱子钻石配置生成一个钻石随机箱子
        treasure_box_min = 1;
        treasure_box_max = treasure_box_content;
        // 最多放在几个箱子中
        treasure_box_count =1;
        List<BoxInst> reward_list = this.GenerateTreatureBoxInstList(1, treasure_box_content, treasure_box_min, treasure_box_max, treasure_box_count);
        // 随机散落至各个位置
        RandomInsertBoxList(ref current_spot_list, reward_list);
      }

      if (BoxInstList.Count < root_count)
      {
        // 随机产生资源箱子
        List<int> resource_ids = new List<int>();
        resource_ids.Add(21);
        resource_ids.Add(23);
        resource_ids.Add(24);
        resource_ids.Add(22);
        // 随机产生
        treasure_box_content = 1;
        treasure_box_min =1;
        treasure_box_max =1;
        // 最多放在几个箱子中
        treasure_box_count = 1;
        // Two single-unit resource boxes are added, each picking one of the listed ids with its
        // own seed; the two picks can be the same id.
        for (int i = 2; i > 0; i--)
        {
          // Seeds mix the current millisecond with ids and the reset count, so identical inputs in
          // the same millisecond give the same pick.
          System.Random rand = new System.Random(CommonManager.Instance.CurDateTime.Millisecond +
          TribeInstID + ID * 10000 + this.ResetCountToday * 1000 + i + 9867);
          int index = rand.Next(0, resource_ids.Count);
          int protoid = resource_ids[index];
          List<BoxInst> reward_list = this.GenerateTreatureBoxInstList(protoid, treasure_box_content, treasure_box_min, treasure_box_max, treasure_box_count);
          // 随机散落至各个位置
          RandomInsertBoxList(ref current_spot_list, reward_list);
        }
      }

      if (BoxInstList.Count < root_count && MyTribeInst.GetHomeGrade() >= 3)
      {
        // 添加一个交易箱子
        List<BoxInst> tribe_list = new List<BoxInst>();
        // 使用当前的商品随机产生商品
        {
          List<LocalData.ProductData> temp_valid_product_datas =
          new List<LocalData.ProductData>(valid_product_datas);
          List<int> goods = new List<int>();
          List<int> amount = new List<int>();
          int total_goods = 1;
          
          // Home grade 3 gets one traded good and grade 4 or higher gets two; chosen products are
          // removed from the copy so the two goods differ.
          if (MyTribeInst.GetHomeGrade() >= 4)
          {
            total_goods = 2;
          }
          for (int i = 0; i < total_goods; i++)
          {
            if (temp_valid_product_datas.Count == 0) break;
            System.Random rand = new System.Random(CommonManager.Instance.CurDateTime.Millisecond * 10 +
            i + ID * 10000 + this.ResetCountToday * 1000 + TribeInstID);
            int index = rand.Next(0, temp_valid_product_datas.Count);
            LocalData.ProductData pd = temp_valid_product_datas[index];
            temp_valid_product_datas.RemoveAt(index);
            goods.Add(pd.ProductID);
            // Amount is based on a tenth of MaxMoney divided by the unit price: MaxMoney 5000 and
            // price 25 give a maximum of 20 and a minimum of 10, and Next(10, 20) returns 10 to
            // 19; when both are 1, Next(1, 1) returns 1.
            int max_goods = MyTribeInst.MaxMoney / 10 / pd.Money;
            if (max_goods < 1) max_goods = 1;
            int min_goods = max_goods / 2;
            if (min_goods < 1) min_goods = 1;
            amount.Add(rand.Next(min_goods, max_goods));
          }
          BoxInst box = BoxInfo.Instance.GenerateBoxInst(TribeInstID, BoxType.Trade,
              BindTargetType.None, 0,
              goods.ToArray(), amount.ToArray(), ProtoID);
          tribe_list.Add(box);
          RandomInsertBoxList(ref current_spot_list, tribe_list);
        }
      }
      if (BoxInstList.Count < root_count)
      {
        // 寻找一个海盗并刷新
        List<BoxInst> treasure_list = new List<BoxInst>();
        LocalData.TribeData[] pirates = LocalDataManager.Instance.DataBank.GetTribesByTypeAndPreferGrade(
          LocalData.TribeType.Pirate, MyTribeInst.GetHomeGrade());
        if (pirates != null && pirates.Length > 0 && valid_product_datas.Count > 0)
        {
          {
            // 抽一个海盗，抽一个贸易物专门
            List<LocalData.ProductData> temp_valid_product_datas =
            new List<LocalData.ProductData>(valid_product_datas);
            System.Random rand = new System.Random(CommonManager.Instance.CurDateTime.Millisecond * 10000 + TribeInstID);
            int index = rand.Next(0, pirates.Length);
            LocalData.TribeData tribe_data = pirates[index];

            rand = new System.Random(CommonManager.Instance.CurDateTime.Millisecond * 10 +
            ID * 10000 + this.ResetCountToday * 1000 + TribeInstID);
            index = rand.Next(0, temp_valid_product_datas.Count);
            LocalData.ProductData pd = temp_valid_product_datas[index];
            temp_valid_product_datas.RemoveAt(index);

            int[] ids = new int[] { pd.ProductID };
            int amounts = 1;
            // Amount scales with the pirate's money: 300 money at price 30 gives 10, then Next(5,
            // 20) returns 5 to 19; when either money value is 0, or the result is 0, it falls back
            // to 1.
            if (tribe_data.Money > 0 && pd.Money > 0)
            {
              amounts = tribe_data.Money / pd.Money;
              amounts = rand.Next(amounts / 2, amounts * 2);
            }
            if (amounts <= 0) amounts = 1;
            int[] nums = new int[] { amounts };
            BoxInst tribe_inst = BoxInfo.Instance.GenerateBoxInst(TribeInstID, BoxType.Pirate,
            BindTargetType.TribeProto, tribe_data.ID, ids, nums, ProtoID);
            treasure_list.Add(tribe_inst);
          }
          RandomInsertBoxList(ref current_spot_list, treasure_list);
        }
      }

      // 寻找一个海盗岛屿，并刷新
      if (BoxInstList.Count < root_count)
      {
        // 检查海盗岛部落，小于指定次数才允许刷新
        int pk_count = 0;
        // Positions held by islands that are not counted as PK islands are taken out of this copy,
        // so the PK box is not placed on them.
        List<int> current_spot_list_copy = 
          new List<int>(current_spot_list);
        IslandInst[] islands = IslandInfo.Instance.GetIslandsByTribe(TribeInstID, ProtoID);
        if (islands != null && islands.Length > 0)
        {
          for (int i = 0; i < islands.Length; i++)
          {
            IslandInst island = islands[i];
            // An island counts toward the PK limit when it is a Tribe island bound to a tribe
            // other than this one.
            if (island.MyType == IslandType.Tribe && island.TargetID > 0 &&
              island.TargetID != TribeInstID)
            {
              pk_count++;
            }
            else
            { 
              if (current_spot_list_copy.Contains((int)island.Position))
              {
                // 挤掉多余的位置
                current_spot_list_copy.Remove((int)island.Position);
              }
            }
          }
        }
        // 生成新的任务
        if (pk_count < CommonManager.Instance.MaxPKCountPerIslandRoot && current_spot_list_copy.Count > 0)
        {
          List<BoxInst> pk_island_list = new List<BoxInst>();
          // The loop runs once, so at most one PKTribe box is created per route.
          for (int i = 1, j = 0; j < i; j++)
          {
            System.Random rand = new System.Random(
              this.ResetCountToday + CommonManager.Instance.CurDateTime.Millisecond * 1000);
            int listindex = rand.Next(0, current_spot_list_copy.Count);
            if (listindex < current_spot_list_copy.Count)
            {
              int index = current_spot_list_copy[listindex];
              current_spot_list_copy.RemoveAt(listindex);
              BoxInst pk_island_inst = BoxInfo.Instance.GenerateBoxInst(TribeInstID, BoxType.PKTribe,
                 BindTargetType.TribeInst, 0, null, null, ProtoID);
              pk_island_list.Add(pk_island_inst);
              // 设置正式的位置
              pk_island_inst.SetRootPosition(index);
              // The spot is also removed from the main list so later placements cannot reuse it.
              current_spot_list.Remove(index);
            }
          }
        }
      }
      if (OnTaskInstRootGenerated != null)
      {
        OnTaskInstRootGenerated(this);
      }
      if (OnTaskInstUpdate != null)
      {
        OnTaskInstUpdate(this);
      }

      return rt;
    }

    /// <summary>
    /// Splits total_nums units of one product into boxes; returns an empty list when total_nums is
    /// 0 or less.
    /// </summary>
    private List<BoxInst> GenerateTreatureBoxInstList(
      int product_id,
      int total_nums,
      int min_in_box,
      int max_in_box,
      int max_box_count
      )
    {
      List<BoxInst> rt = new List<BoxInst>();
      int[] goods = new int[] { product_id };
      while (total_nums > 0)
      {
        int cur_nums = total_nums;
        // Every box except the last gets a random size between min_in_box and max_in_box, capped
        // to what remains, and the last box takes everything left. With 10 units, sizes 1 to 4 and
        // 3 boxes, the first two might get 3 and 2 and the last gets 5. With max_box_count 1, a
        // single box takes all the units.
        if (rt.Count < max_box_count - 1)
        {
          System.Random rand = new System.Random(CommonManager.Instance.CurDateTime.Millisecond +
            product_id + rt.Count);
          cur_nums = rand.Next(min_in_box, max_in_box + 1);
          if (cur_nums > total_nums)
          {
            cur_nums = total_nums;
          }
        }
        if (cur_nums > 0)
        {
          BoxInst treasure = BoxInfo.Instance.GenerateBoxInst(TribeInstID, BoxType.Treature,
              BindTargetType.None, 0, goods, new int[] { cur_nums }, ProtoID);
          rt.Add(treasure);
          total_nums -= cur_nums;
        }
      }
      return rt;
    }

    // 随机插入一个位置列表中，
    private void RandomInsertBoxList(ref List<int> pos_list, List<BoxInst> box_list)
    {
      // Each box takes a random free position, which is removed so no two boxes share a spot; once
      // positions run out, the remaining boxes are left without a position.
      for (int j = 0; j < box_list.Count; j++)
      {
        if (pos_list.Count == 0)
        {
          break;
        }
        BoxInst new_box_inst = box_list[j];
        System.Random rand = new System.Random(CommonManager.Instance.CurDateTime.Millisecond + j * 100 +
          ID * 10000 + this.ResetCountToday * 1000 + new_box_inst.ID);
        int listindex = rand.Next(0, pos_list.Count);
        if (listindex < pos_list.Count)
        {
          int index = pos_list[listindex];
          pos_list.RemoveAt(listindex);
          new_box_inst.SetRootPosition(index);
        }
      }
    }
    #endregion

    #endregion

  }
}
