/*
 * Builds request packets for tasks, boats, islands, boxes, tribe power, experience and rankings,
 * and parses the game server's replies to them. Each public Submit method checks the game server
 * connection, and most also check Common.Instance.CheckCurrentMyTribe, before it writes a packet
 * ID and its arguments into an NPT_REQUEST packet and sends it on
 * m_connect_game_server_info.HandleChannel. The private OnParse handlers read the reply body from
 * pkt and then read the request's arguments back from pkt_rq, in the same order and types that the
 * matching Submit method wrote them. They then raise an event, but only when it has a subscriber.
 * ParseIslandPackage is shared by the island handlers: it fills a cached or new IslandInst from
 * the packet and stores it back in IslandInfo.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MxNetwork;
using CroodsLibs;
public partial class NetworkDispatcher : MonoBehaviour
{
	//完成当前地图的NPC任务
	public void SubmitFinishNpcTask(int taskInstID, int combatInstID)
	{
		// If there is no game server connection, the method returns without building a packet, so
		// no reply and no event will follow.
		if(!CheckGameServerConnect())
		{
			return;
		}
		// Second guard: the request is sent only while CheckCurrentMyTribe returns true. Otherwise
		// the call returns silently.
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// The packet ID chooses the server operation. The reply to it is expected to arrive in
		// OnParseFinishNpcTask.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_FINISH_TASKINST_COMBATTASKNPC);
		// The write order here is the wire layout, task instance ID first and combat instance ID
		// second.
		pkt.Write(taskInstID);
		pkt.Write(combatInstID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 完成NPC主线任务
	void OnParseFinishNpcTask(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		int count = pkt.ReadInt32();
		for (int i = 0; i < count; ++i)
		{
		}
	}

	//重建当前路径上的七天前的某个寻路点
	public void SubmitRebuildAllWayPoint(int memoInstID, int TaskID)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// Two ints are written in this order, memoInstID then TaskID.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_ADD_MEMOINST_ROOTBOXINSTS);
		pkt.Write(memoInstID);
		pkt.Write(TaskID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 重建当前路径上的七天前的某个寻路点
	void OnParseRebuildAllWayPoint(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}

	//领取部落人气排名奖励
	public void SubmitGetPopGradeRewards(int tribeInstID, int Grade)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// The tribe instance ID is written first and the grade second.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_TRIBEINST_POPGRADEREWARDS);
		pkt.Write(tribeInstID);
		pkt.Write(Grade);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 领取部落人气排名奖励
	void OnParseGetPopGradeRewards(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		int count = pkt.ReadInt32();
		for (int i = 0; i < count; ++i)
		{
		}
	}

	//升级角色技能
	public void SubmitUpAvatarInstUpgradeSkill(int avatarInstID, int skillID, bool isUseRes)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_UP_AVATARINST_UPGRADESKILL);
		// The layout is avatar instance ID, skill ID, then the resource flag.
		pkt.Write(avatarInstID);
		pkt.Write(skillID);
		// The flag is written through bool2B. It is the counterpart of the B2bool(pkt.ReadUInt8())
		// reads that the reply handlers in this class use for flags.
		pkt.Write(bool2B(isUseRes));
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 升级角色技能
	void OnParseUpAvatarInstUpgradeSkill(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}

	//完成鱼池的所有生产并收取仓库列表
	public void SubmitFinishBuildingAllProduce(int buildingInstID)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// Only the building instance ID is sent for this operation.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_FINISH_BUILDINGINST_FINISHPRODUCEALL);
		pkt.Write(buildingInstID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 完成鱼池的所有生产并收取仓库列表
	void OnParseFinishBuildingAllProduce(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}

	//从仓库出站角色
	public void SubmitUseWarriorStorage(int tribeInstID, int avatarInstID, int Nums)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_USE_TRIBEINST_WARRIORSTORAGE);
		// The layout is three ints: tribe instance ID, avatar instance ID, then Nums.
		pkt.Write(tribeInstID);
		pkt.Write(avatarInstID);
		pkt.Write(Nums);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 从仓库出站角色
	void OnParseUseWarriorStorage(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}


	//重置商船战斗次数
	public void SubmitResetTaskInstBoatCount(int taskInstID, bool useRes)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_RESET_TASKINST_BOATCOUNT);
		// The task instance ID comes first, so OnParseResetTaskInstBoatCount can read it back from
		// pkt_rq with a single ReadInt32.
		pkt.Write(taskInstID);
		pkt.Write(bool2B(useRes));
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 重置商船战斗次数
	void OnParseResetTaskInstBoatCount(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// The reply begins with a success flag. When it is false, nothing is read from the request
		// and no event is raised.
		bool ret = B2bool(pkt.ReadUInt8());
		if(ret)
		{
			// This reads the first int the request wrote, which is the taskInstID passed to
			// SubmitResetTaskInstBoatCount.
			int taskInstID = pkt_rq.ReadInt32();
			//获取一下这个商船NPC
			SubmitGetTaskInstByID(taskInstID);
			if(null != OnResetTaskInstBoatCountData)
			{
				OnResetTaskInstBoatCountData(taskInstID);
			}
		}
	}

	//出发上船
	public void SubmitStartTaskInstBoatMode(int taskInstID)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_START_TASKINST_BOATMODE);
		pkt.Write(taskInstID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 出发上船
	void OnParseStartTaskInstBoatMode(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// Unlike the reset handler, this one raises its event for both outcomes and passes the
		// flag along with the task ID.
		bool ret = B2bool(pkt.ReadUInt8());
		// This reads the same task instance ID that SubmitStartTaskInstBoatMode wrote into the
		// request.
		int taskInstID = pkt_rq.ReadInt32();
		if (null != OnStartBoatModeData)
		{
			OnStartBoatModeData(taskInstID, ret);
		}
	}

	//商船Forward
	public void SubmitTaskInstForwardBoat(int taskInstID)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GO_TASKINST_FOWARDBOAT);
		pkt.Write(taskInstID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 商船Forward
	void OnParseTaskInstForwardBoat(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// The forward reply carries an int32 result rather than a byte flag. Listeners get it
		// unchanged.
		int ret = pkt.ReadInt32();
		int taskInstID = pkt_rq.ReadInt32();
		if (null != OnTaskBoatGoForwardData)
		{
			OnTaskBoatGoForwardData(taskInstID, ret);
		}
	}

	//尝试寻找商船下个走向
	public void SubmitTaskInstValidBoatRoot(int TribeInstID, int TargetID)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// TribeInstID and TargetID are written in this order. OnParseTaskInstValidBoatRoot reads
		// them back in the same order.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_DO_TASKINST_VALIDBOATROOT);
		pkt.Write(TribeInstID);
		pkt.Write(TargetID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 尝试寻找商船下个走向
	void OnParseTaskInstValidBoatRoot(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// A single flag is the whole reply body. The event is raised whether it is true or false.
		bool valid = B2bool(pkt.ReadUInt8());
		// The two request ints must be read in the order they were written. Swapping these reads
		// would swap the tribe ID and target ID that listeners receive.
		int tribeInstID = pkt_rq.ReadInt32();
		int targetID = pkt_rq.ReadInt32();
		if (null != OnValidBoatRootData)
		{
			OnValidBoatRootData(tribeInstID, targetID, valid);
		}
	}

	//按实例ID拿废墟
	public void SubmitGetIslandInstByInstID(int IslandInstID)
	{
		// Only the connection is checked for this lookup, not CheckCurrentMyTribe.
		if(!CheckGameServerConnect())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_ISLANDINST_BY_INSTID);
		pkt.Write(IslandInstID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 按实例ID拿废墟
	void OnParseGetIslandInstByInstID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}

	//废墟的通用包解析
	IslandInst ParseIslandPackage(int inst_id, MxNwkPacket pkt)
	{
		// An island already cached in IslandInfo is reused and updated in place. Otherwise a new
		// IslandInst is created with the given ID, so callers always get a non-null instance.
		IslandInst ii = IslandInfo.Instance.GetIslandInst(inst_id);
		if (null == ii)
		{
			ii = new IslandInst();
			ii.ID = inst_id;
		}
		//这里的数据都是已经存在的对象
		ii.IsLocal = false;
		// Fixed fields in wire order: ProtoID, TribeInstID, Type, State, TargetID, Position, then
		// CreateTime0A as a double. Two count-prefixed int lists follow.
		ii.ProtoID = pkt.ReadInt32();
		ii.TribeInstID = pkt.ReadInt32();
		ii.Type = pkt.ReadInt32();
		ii.State = pkt.ReadInt32();
		ii.TargetID = pkt.ReadInt32();
		ii.Position = pkt.ReadInt32();
		ii.CreateTime0A = pkt.ReadDouble();
		int SubCount = pkt.ReadInt32();
		// A count of zero or less gives an empty ProductIDs array, so a reused island does not
		// keep its earlier product IDs.
		ii.ProductIDs = new int[Math.Max(SubCount, 0)];
		// When the count is positive, exactly that many ints are read. For example, a count of 3
		// reads three ints into ProductIDs[0] through ProductIDs[2]. When it is zero or less, no
		// ints are consumed.
		if (SubCount > 0)
		{
			for (int i = 0; i < SubCount; ++i)
			{
				int product_id = pkt.ReadInt32();
				ii.ProductIDs[i] = product_id;
			}
		}
		// The second list has its own count, which is read independently of the first. The code
		// does not require ProductNums to have the same length as ProductIDs.
		SubCount = pkt.ReadInt32();
		// As with ProductIDs, a count of zero or less gives an empty array instead of keeping the
		// old values.
		ii.ProductNums = new int[Math.Max(SubCount, 0)];
		if (SubCount > 0)
		{
			for (int i = 0; i < SubCount; ++i)
			{
				int product_num = pkt.ReadInt32();
				ii.ProductNums[i] = product_num;
			}
		}
		// The updated island is stored back in IslandInfo before it is returned. Callers and the
		// cache therefore see the same data.
		IslandInfo.Instance.UpdateIslandInst(ii);
		return ii;
	}

	//消耗个体收纳物品
	public void SubmitSubmitIslandProducts(int IslandInstID, bool useRes)
	{
		// This handles a single island: the island instance ID is sent together with the resource
		// flag.
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_SUBMIT_ISLANDINST_PRODUCTS);
		pkt.Write(IslandInstID);
		pkt.Write(bool2B(useRes));
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 消耗个体收纳物品
	void OnParseSubmitIslandProducts(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}

	//收取收纳物品
	public void SubmitGetIslandRewards(int IslandInstID)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// The reply to this request is a list of product and amount pairs, parsed in
		// OnParseGetIslandRewards.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_ISLANDINST_REWARDS);
		pkt.Write(IslandInstID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 收取收纳物品
	void OnParseGetIslandRewards(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// The reply is a pair count followed by that many pairs, each holding a product proto ID
		// and then its value.
		int pairs = pkt.ReadInt32();
		Dictionary<int, int> rewards = new Dictionary<int, int>();
		for (int i = 0; i < pairs; ++i)
		{
			int product_proto_id = pkt.ReadInt32();
			int product_val = pkt.ReadInt32();
			// Dictionary.Add throws if the same product proto ID appears twice in one reply, and
			// the rest of the packet is then not read.
			rewards.Add(product_proto_id, product_val);
		}
	}

	//搜索个体对应的对手
	public void SubmitSearchIslandInstPkTribe(int IslandInstID, bool user_res)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_SEARCH_ISLANDINST_PKTRIBE);
		pkt.Write(IslandInstID);
		pkt.Write(bool2B(user_res));
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 搜索个体对应的对手
	void OnParseSearchIslandInstPkTribe(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// A tribe instance ID of zero or less means no opponent was returned. In that case,
		// nothing more is read and no event is raised.
		int tribe_inst_id = pkt.ReadInt32();
		if(tribe_inst_id > 0)
		{
			// ParseTribePackage reads the tribe body from the rest of the reply before the island
			// ID is read back from the request.
			TribeInst ti = ParseTribePackage(tribe_inst_id, ref pkt);
			int IslandInstID = pkt_rq.ReadInt32();
			if(null != OnSearchIslandTribeData)
			{
				OnSearchIslandTribeData(IslandInstID, ti);
			}
		}
	}


	//刷新部落任务
	public void SubmitRefreshTribeInstTaskBattles(int tribeInstID)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// Only the tribe instance ID is sent. The reply carries the refreshed task list.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_REFRESH_TRIBEINST_TASKBATTLES);
		pkt.Write(tribeInstID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 刷新部落任务
	void OnParseRefreshTribeInstTaskBattles(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// The array is sized from the reply's count. A count of zero gives an empty array that is
		// still delivered to listeners, while a negative count makes the array allocation throw.
		int Count = pkt.ReadInt32();
		TaskInst[] data = new TaskInst[Count];
		for (int i = 0; i < Count; ++i)
		{
			// Each task entry is prefixed with its instance ID. ParseTaskInstPackage then reads
			// that task's body, so the entries must be parsed in sequence.
			int key = pkt.ReadInt32();
			TaskInst value = ParseTaskInstPackage(key, ref pkt);
			data[i] = value;
		}
		// The tribe ID is taken from the request, after the whole task list has been read from the
		// reply.
		int TribeInstID = pkt_rq.ReadInt32();
		if(null != OnRefreshTribeTasksData)
		{
			OnRefreshTribeTasksData(TribeInstID, data);
		}
	}

	//添加部落体力值
	public void SubmitAddTribeInstPower(int taskInstID, int nums, bool useRes, bool isOnlyDiamond)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_ADD_TRIBEINST_POWER);
		// There are four fields: the ID argument, nums, and then two flags, each encoded through
		// bool2B.
		pkt.Write(taskInstID);
		pkt.Write(nums);
		pkt.Write(bool2B(useRes));
		pkt.Write(bool2B(isOnlyDiamond));
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 添加部落体力值
	void OnParseAddTribeInstPower(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}

	//战斗扣除部落体力
	public void SubmitUseTribeInstPowerByBattle(int taskInstID, int Nums)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// The layout is the ID argument followed by Nums.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_USER_TRIBEINST_POWER_BY_BATTLEAVATAR);
		pkt.Write(taskInstID);
		pkt.Write(Nums);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 战斗扣除部落体力
	void OnParseUseTribeInstPowerByBattle(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}

	//领取所有防守奖励
	public void SubmitGetCombatInstDefenceRewards(int CombatInstID)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// Only the combat instance ID is sent. The reply is a list of reward pairs.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_COMBATINST_DEFENCEREWARDS);
		pkt.Write(CombatInstID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 领取所有防守奖励
	void OnParseGetCombatInstDefenceRewards(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// This is the same pair layout as the island and box reward replies, with the same rule
		// that a duplicate proto ID throws on Add.
		int pairs = pkt.ReadInt32();
		Dictionary<int, int> rewards = new Dictionary<int, int>();
		for (int i = 0; i < pairs; ++i)
		{
			int product_proto_id = pkt.ReadInt32();
			int product_val = pkt.ReadInt32();
			rewards.Add(product_proto_id, product_val);
		}
	}

	//添加部落经验
	public void SubmitAddTribeExpByType(int tribeInstID, int EventValue, int Count)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// The layout is tribe instance ID, EventValue, then Count.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_ADD_TRIBEINST_EXPBYTYPE);
		pkt.Write(tribeInstID);
		pkt.Write(EventValue);
		pkt.Write(Count);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 添加部落经验
	void OnParseAddTribeExpByType(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}


	//招募防守据点BOSS角色
	public void SubmitRecruitBuingdingBossToBind(int BuildingInstID, int ProtoID, bool UseRes)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// The layout is building instance ID, proto ID, then the resource flag.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_RECRUIT_BUILDINGINST_BOSSTOBIND);
		pkt.Write(BuildingInstID);
		pkt.Write(ProtoID);
		pkt.Write(bool2B(UseRes));
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 招募防守据点BOSS角色
	void OnParseRecruitBuingdingBossToBind(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// A positive avatar instance ID means a new avatar follows in the reply. For zero or less,
		// nothing else is read.
		int avatar_inst_id = pkt.ReadInt32();
		if(avatar_inst_id > 0)
		{
			// If ParseRolePackage returns null, the request is not read and no event is raised.
			AvatarInst new_avatar = ParseRolePackage(avatar_inst_id, ref pkt);
			if(null != new_avatar)
			{
				int BuildingInstID = pkt_rq.ReadInt32();
				if(null != OnRecruitBossToBindData)
				{
					OnRecruitBossToBindData(BuildingInstID, new_avatar);
				}
			}
		}
	}

	//回收据点上绑定入侵者
	public void SubmitRecyleBuldingBindBoss(int BuildingInstID)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// Only the building instance ID is sent.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_RECYCLE_BUILDINGINST_BINDBOSS);
		pkt.Write(BuildingInstID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 回收据点上绑定入侵者
	void OnParseRecyleBuldingBindBoss(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}

	//拿到部落排名表
	public void SubmitGetTribeInstIdListByRank(int start, int count)
	{
		// Only the connection is checked for this ranking request, not CheckCurrentMyTribe.
		if(!CheckGameServerConnect())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_TRIBEINST_IDLISTBYRANK);
		// start and count are written in this order.
		pkt.Write(start);
		pkt.Write(count);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 拿到部落海盗排名表
	void OnParseGetTribeInstIdListByRank(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// An empty or negative count returns without raising OnGetRankListData, so listeners
		// receive no notice of an empty list.
		int count = pkt.ReadInt32();
		if(count > 0)
		{
			TribeRankInfo[] rank_data = new TribeRankInfo[count];
			for (int i = 0; i < count; ++i)
			{
				// Each entry is read field by field in wire order: TribeInstID, Name as a string,
				// Rank, Star, then Grade.
				rank_data[i].TribeInstID = pkt.ReadInt32();
				rank_data[i].Name = pkt.ReadString();
				rank_data[i].Rank = pkt.ReadInt32();
				rank_data[i].Star = pkt.ReadInt32();
				rank_data[i].Grade = pkt.ReadInt32();
			}
			if(null != OnGetRankListData)
			{
				OnGetRankListData(rank_data);
			}
		}
	}

	//获取某个部落的排名
	public void SubmitGetTribeInstCurRankByStar(int TribeInstID)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_TRIBEINST_CURRANKBYSTAR);
		pkt.Write(TribeInstID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 获取某个部落的排名
	void OnParseGetTribeInstCurRankByStar(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// A rank of zero or less is treated as no result, and no event is raised.
		int Rank = pkt.ReadInt32();
		if(Rank > 0)
		{
			int TribeInstID = pkt_rq.ReadInt32();
			if(null != OnGetRankByTribeData)
			{
				OnGetRankByTribeData(TribeInstID, Rank);
			}
		}
	}


	//拿到部落废墟
	public void SubmitGetIslandInstByTribeInst(int TribeInstID, int TaskID)
	{
		// Only the connection is checked for this lookup, not CheckCurrentMyTribe.
		if(!CheckGameServerConnect())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_ISLANDSINST_BYTRIBEINST);
		pkt.Write(TribeInstID);
		pkt.Write(TaskID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 拿到部落废墟
	void OnParseGetIslandInstByTribeInst(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// The island array is sized from the count. For a count of zero the event still fires with
		// an empty array, unlike the rank list handler.
		int count = pkt.ReadInt32();
		IslandInst[] data = new IslandInst[count];
		if (count > 0)
		{
			for (int i = 0; i < count; ++i)
			{
				int key = pkt.ReadInt32();
				// Each island body goes through ParseIslandPackage, which also refreshes the
				// IslandInfo cache entry for that key.
				IslandInst value = ParseIslandPackage(key, pkt);
				data[i] = value;
			}
		}
		// TribeInstID and then TaskID are read from the request, matching the order in which
		// SubmitGetIslandInstByTribeInst wrote them.
		int TribeInstID = pkt_rq.ReadInt32();
		int TaskID = pkt_rq.ReadInt32();
		if(null != OnGetIslandsByTribeData)
		{
			OnGetIslandsByTribeData(TribeInstID, TaskID, data);
		}
	}

	//尝试航行到地点
	public void SubmitTaskInstValidBoatPort(int TribeInstID, int PortID)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// TribeInstID and then PortID are written. They are read back in this order in
		// OnParseTaskInstValidBoatPort.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_DO_TASKINST_VALIDBOATPORT);
		pkt.Write(TribeInstID);
		pkt.Write(PortID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 尝试航行到地点
	void OnParseTaskInstValidBoatPort(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// As with the route check, the event fires for both valid and invalid results.
		bool valid = B2bool(pkt.ReadUInt8());
		int tribeInstID = pkt_rq.ReadInt32();
		int portID = pkt_rq.ReadInt32();
		if (null != OnValidBoatPortData)
		{
			OnValidBoatPortData(tribeInstID, portID, valid);
		}
	}

	//拿到部落任务
	public void SubmitTaskInstByTribeInstandProto(int TribeInstID, int ProtoID)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_TASKINST_BYTRIBEINSTANDPROTO);
		pkt.Write(TribeInstID);
		pkt.Write(ProtoID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 拿到部落任务
	void OnParseTaskInstByTribeInstandProto(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// A key of zero or less means no task was returned. The task body and the request fields
		// are read only for a positive key.
		int key = pkt.ReadInt32();
		if(key > 0)
		{
			TaskInst value = ParseTaskInstPackage(key, ref pkt);
			int TribeInstID = pkt_rq.ReadInt32();
			int ProtoID = pkt_rq.ReadInt32();
			if(null != OnGetTaskInstByTribeData)
			{
				OnGetTaskInstByTribeData(TribeInstID, ProtoID, value);
			}
		}
	}


	//消耗宝箱仓库中的物品
	public void SubmitSubmitBoxInstProducts(int BoxInstID, bool UseRes)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// The box instance ID is sent with the resource flag, following the same layout as the
		// island product submit.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_SUBMIT_BOXINST_PRODUCTS);
		pkt.Write(BoxInstID);
		pkt.Write(bool2B(UseRes));
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 消耗宝箱仓库中的物品
	void OnParseSubmitBoxInstProducts(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}

	//收取宝箱的收纳物品
	public void SubmitGetBoxInstRewards(int boxInstID)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// Only the box instance ID is sent. The reply holds product and amount pairs.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_BOXINST_REWARDS);
		pkt.Write(boxInstID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 收取宝箱的收纳物品
	void OnParseGetBoxInstRewards(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// This is the same pair parsing as the island rewards, including the Add failure on a
		// repeated proto ID.
		int pairs = pkt.ReadInt32();
		Dictionary<int, int> rewards = new Dictionary<int, int>();
		for (int i = 0; i < pairs; ++i)
		{
			int product_proto_id = pkt.ReadInt32();
			int product_val = pkt.ReadInt32();
			rewards.Add(product_proto_id, product_val);
		}
	}

	//按Pos位置拿个体废墟
	public void SubmitGetIslandInstByTribeAndPos(int tribeInstID, int taskID, int position)
	{
		// Only the connection is checked for this lookup, not CheckCurrentMyTribe.
		if(!CheckGameServerConnect())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_ISLANDINST_BYTRIBEANDPOSITION);
		// The layout is three ints: tribe instance ID, task ID, then position.
		pkt.Write(tribeInstID);
		pkt.Write(taskID);
		pkt.Write(position);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 按Pos位置拿个体废墟
	void OnParseGetIslandInstByTribeAndPos(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// A positive key means an island body follows. Otherwise the handler returns without
		// reading the request or raising the event.
		int key = pkt.ReadInt32();
		if(key > 0)
		{
			// The island is parsed and cached before the three request fields are read back in
			// their written order.
			IslandInst value = ParseIslandPackage(key, pkt);
			int tribeInstID = pkt_rq.ReadInt32();
			int taskID = pkt_rq.ReadInt32();
			int position = pkt_rq.ReadInt32();
			if(null != OnGetIslandByTribeAndPositionData)
			{
				OnGetIslandByTribeAndPositionData(tribeInstID, taskID, position, value);
			}
		}
	}

	//后台回复体力
	public void SubmitRefreshTribeInstPowerByTime(int tribeInstID)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// Only the tribe instance ID is sent.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_RERESH_TRIBEINST_POWERBYTIME);
		pkt.Write(tribeInstID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 后台回复体力
	void OnParseRefreshTribeInstPowerByTime(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}

	//刷新附属部落体力回复时间
	public void SubmitRefreshTribeInstChildTribePowerTime(int tribeInstID)
	{
		if(!CheckGameServerConnect())
		{
			return;
		}
		if(!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// Only the tribe instance ID is sent for the child tribe power time refresh.
		pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_RERESH_TRIBEINST_CHILDTRIBEPOWERTIME);
		pkt.Write(tribeInstID);
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
	}

	//{UC} 刷新附属部落体力回复时间
	void OnParseRefreshTribeInstChildTribePowerTime(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}


	//{UC} 购买部落货物完成
	void OnParseSendPurchaseOrdercomplete(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// The reply layout is the order ID, the tribe ID, and then the product code string.
		int order_id = pkt.ReadInt32();
		int tribe_id = pkt.ReadInt32();
		string product_code = pkt.ReadString();
		// The purchase is completed only when the tribe ID is positive and matches the logged-in
		// account's tribe. Any other tribe ID is ignored without logging.
		if (tribe_id > 0 && tribe_id == AccountInfo.TribeInstID)
		{
			Common.DebugLog(LogLevel.Log, "OnParseSendPurchaseOrdercomplete, order_id = " + order_id
				+ ", tribe_id = " + tribe_id + ", product_code = " + product_code);
			// The result of FinishPurchaseByCode is only written to the debug log. This handler
			// raises no event.
			bool isExit = GoodsInfo.Instance.FinishPurchaseByCode(tribe_id, product_code);
			Common.DebugLog(LogLevel.Log, "FinishPurchaseByCode = " + isExit.ToString());
		}
	}

}
