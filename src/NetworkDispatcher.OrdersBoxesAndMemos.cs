/*
 * Sends game-server requests about orders, boxes, memos, PK tribes, horses, farms, missions and
 * tribe tribute, and turns the replies into cached client objects and events. Each Submit method
 * first checks the connection, and most also check the current tribe. It then writes its arguments
 * in a fixed order and sends the packet on the game-server channel. Each OnParse handler reads its
 * reply in the server's field order and, when it needs the original arguments, reads them back
 * from the request packet in the order they were written. The order, box and memo parsers update
 * the OrderInfo, BoxInfo and MemoInfo caches before any event fires, so listeners see cached state
 * that is already current.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MxNetwork;
using CroodsLibs;

public partial class NetworkDispatcher : MonoBehaviour {
	
	public void SubmitCreateOrder(int tribeInstID, int orderTribeInstID, OrderType order_type)
	{
		// Returns without sending when there is no game-server connection, so no reply or event
		// follows; every Submit method here opens with this guard.
		if(!CheckGameServerConnect())
			return;
		// A second early-return guard; six of the Submit methods here skip it: the order and memo
		// lookups by ID, the box list, and the lost, occupy and PK tribe memo queries.
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// The packet ID tells the server which operation to run and shapes the reply that the
		// matching parser reads.
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_CREATE_ORDERINST);

		// Arguments are written in the order the server reads them; swapping two int writes would
		// still send but would swap their meaning.
		req_pkt.Write(tribeInstID);
		req_pkt.Write(orderTribeInstID);
		// The enum is cast to a byte, so only its low eight bits go on the wire; the state in
		// SubmitChangeOrderByID is sent as a full int instead.
		req_pkt.Write((byte)order_type);

		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseCreateOrderInst(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// The reply starts with the order's instance ID; ParseOrderPackage reads the rest of the
		// record after it.
		int inst_id = pkt.ReadInt32();

		// ParseOrderPackage stores the order in OrderInfo before returning, so listeners of the
		// event below can also find it in the cache.
		OrderInst orderData = ParseOrderPackage(inst_id, ref pkt);

		// The null check avoids invoking an event that has no subscribers; the object passed is
		// the same one held in the cache.
		if(OnCreateOrderInstData != null)
			OnCreateOrderInstData(orderData);
	}

	/// <summary>
	/// Reads one order record that follows an already-read ID: nine scalar fields, then four
	/// count-prefixed int arrays (product IDs, product counts, reward IDs, reward counts). It
	/// updates a cached OrderInst in place or creates one, then writes it back to OrderInfo.
	/// </summary>
	OrderInst ParseOrderPackage(int inst_id, ref MxNwkPacket pkt)
	{	
		// Reusing the cached instance means other code holding a reference to this order sees the
		// new values without fetching it again.
		OrderInst orderData = OrderInfo.Instance.GetOrderInst(inst_id);
		if(orderData == null)
		{
			orderData = new OrderInst();
			orderData.ID	= inst_id;
		}
		// Marks the instance as filled from server data, whether it was new or already cached.
		orderData.IsLocal = false;
		// Each read advances the packet, so these lines must stay in the server's order; one
		// missing or extra read shifts every later field and array count.
		orderData.ProtoID					= pkt.ReadInt32();
		orderData.TribeInstID				= pkt.ReadInt32();
		orderData.Type						= pkt.ReadInt32();
		orderData.State						= pkt.ReadInt32();
		orderData.OrderStateValue			= pkt.ReadInt32();
		orderData.OrderTribeInstID			= pkt.ReadInt32();
		// The two time fields are 8-byte doubles, unlike the 4-byte ints around them.
		orderData.CreateTimeOA				= pkt.ReadDouble();
		orderData.RejectTimeOA				= pkt.ReadDouble();
		orderData.IslandInstID				= pkt.ReadInt32();

		// Each array has its own count, so the ID and count arrays are not forced to the same
		// length. For example, counts 2 and 2 give ProductIDs [a,b] and ProductNums [x,y], paired
		// by index. A count of 0 gives an empty array, and a negative count makes the array
		// allocation throw.
		int prod_count						= pkt.ReadInt32();
		orderData.ProductIDs				= new int[prod_count];
		for(int i=0; i<prod_count; ++i)
		{
			int v							= pkt.ReadInt32();
			orderData.ProductIDs[i]			= v;
		}
		// prod_count is reused for each following array's own length prefix.
		prod_count							= pkt.ReadInt32();
		orderData.ProductNums				= new int[prod_count];
		for(int i=0; i<prod_count; ++i)
		{
			int v							= pkt.ReadInt32();
			orderData.ProductNums[i]		= v;
		}
		// Rewards use the same layout as products: an ID array, then a separate count array.
		prod_count							= pkt.ReadInt32();
		orderData.RewardIDs					= new int[prod_count];
		for(int i=0; i<prod_count; ++i)
		{
			int v							= pkt.ReadInt32();
			orderData.RewardIDs[i]			= v;
		}
		prod_count							= pkt.ReadInt32();
		orderData.RewardNums				= new int[prod_count];
		for(int i=0; i<prod_count; ++i)
		{
			int v							= pkt.ReadInt32();
			orderData.RewardNums[i]			= v;
		}

		// Stores the instance in OrderInfo, whether it was new or already cached.
		OrderInfo.Instance.UpdateOrderInst(orderData);

		return orderData;
	}

	public void SubmitGetOrderByID(int orderInstID)
	{
		if(!CheckGameServerConnect())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_ORDERINST_BY_INSTID);
		req_pkt.Write(orderInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseGetOrderByID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// The reply has the same layout as the create reply; here it only refreshes the OrderInfo
		// cache and raises no event.
		int inst_id = pkt.ReadInt32();
		
		OrderInst orderData = ParseOrderPackage(inst_id, ref pkt);
	}

	public void SubmitRemoveOrderByID(int orderInstID, bool UseRes)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_REMOVE_ORDERINST_BY_INSTID);
		req_pkt.Write(orderInstID);
		// The flag is converted by bool2B before writing, so it goes on the wire in that helper's
		// form rather than as a C# bool.
		req_pkt.Write(bool2B(UseRes));
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseRemoveOrderByID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		
	}

	public void SubmitChangeOrderByID(int orderInstID, OrderState state)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_CHANGE_ORDERINST_BY_INSTID);
		req_pkt.Write(orderInstID);
		// The state is written as a 32-bit int, so the server reads four bytes here.
		req_pkt.Write((int)state);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseChangeOrderByID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		
	}

	public void SubmitGetMyBoxInst(int tribeInstID)
	{
		if(!CheckGameServerConnect())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_BOXINST_BY_TRIBEINSTID);
		
		// Only the tribe ID is sent; the reply holds every box record for that tribe.
		req_pkt.Write(tribeInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseGetMyBoxInst(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		List<BoxInst> boxes = new List<BoxInst>();
		// The reply is a count followed by that many full box records; each ParseBoxPackage call
		// reads exactly one record, including its ID.
		int box_count = pkt.ReadInt32();
		for(int i=0; i<box_count; ++i)
		{
			BoxInst boxData = ParseBoxPackage(ref pkt);
			boxes.Add(boxData);
		}

		// Listeners get an array, which is empty when the count is 0; each box in it has already
		// been stored in BoxInfo.
		if(OnGetMemoBoxInstsData != null)
			OnGetMemoBoxInstsData(boxes.ToArray());
	}
	/// <summary>
	/// Unlike ParseOrderPackage, this reads the instance ID itself, so callers pass the packet
	/// positioned at the start of a box record. The record holds ten scalar fields and two
	/// count-prefixed arrays, and the box is cached in BoxInfo.
	/// </summary>
	BoxInst ParseBoxPackage(ref MxNwkPacket pkt)
	{
		int inst_id = pkt.ReadInt32();
		// Looks up the cached box first so existing references are updated in place; a new BoxInst
		// is created only when the ID is not cached.
		BoxInst boxData = BoxInfo.Instance.GetBoxInst(inst_id);
		if(boxData == null)
		{
			boxData = new BoxInst();
			boxData.ID	= inst_id;
		}
		boxData.IsLocal = false;
		// Field order must match the server's box record; CreateTimeOA is the only double, and it
		// comes last among the scalars.
		boxData.ProtoID					= pkt.ReadInt32();
		boxData.TribeInstID				= pkt.ReadInt32();
		boxData.Type					= pkt.ReadInt32();
		boxData.State					= pkt.ReadInt32();
		boxData.BindTargetTypeValue		= pkt.ReadInt32();
		boxData.BindTargetID			= pkt.ReadInt32();
		boxData.Position				= pkt.ReadInt32();
		boxData.DialogID				= pkt.ReadInt32();
		boxData.TaskID					= pkt.ReadInt32();
		boxData.CreateTimeOA			= pkt.ReadDouble();

		// Product IDs and product counts each carry their own length prefix and are paired by
		// index.
		int prod_count					= pkt.ReadInt32();
		boxData.ProductIDs				= new int[prod_count];
		for(int i=0; i<prod_count; ++i)
		{
			int v						= pkt.ReadInt32();
			boxData.ProductIDs[i]		= v;
		}
		prod_count						= pkt.ReadInt32();
		boxData.ProductNums				= new int[prod_count];
		for(int i=0; i<prod_count; ++i)
		{
			int v						= pkt.ReadInt32();
			boxData.ProductNums[i]		= v;
		}

		// Stores the box in the BoxInfo cache before returning it to the caller.
		BoxInfo.Instance.UpdateBoxInst(boxData);

		return boxData;
	}

	public void SubmitGetBoxByID(int boxInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_BOXINST_BY_BOXINSTID);
		
		req_pkt.Write(boxInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseGetBoxByID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// This reply is one box record with no leading count.
		BoxInst boxData = ParseBoxPackage(ref pkt);

		if(OnGetBoxInstData != null)
			OnGetBoxInstData(boxData);
	}

	public void SubmitGetBoxRewardByID(int tribeInstID, int boxInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_BOXINSTREWARD_BY_BOXINSTID);
		
		req_pkt.Write(tribeInstID);
		req_pkt.Write(boxInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseGetBoxRewardByID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{	
		// Rewards come as a count followed by (id, num) pairs. Dictionary.Add throws on a repeated
		// id, which would stop the handler before the event fires.
		int count = pkt.ReadInt32();
		Dictionary<int, int> items = new Dictionary<int, int>();
		for(int i=0; i<count; ++i)
		{
			int id	= pkt.ReadInt32();
			int num	= pkt.ReadInt32();
			items.Add(id, num);
		}
		
		// The request is read from its start, in the order SubmitGetBoxRewardByID wrote it, so the
		// tribe ID must be read before the box ID can be reached.
		int tribeInstID	= pkt_rq.ReadInt32();
		int boxInstID	= pkt_rq.ReadInt32();

		// Listeners get the box ID from the request and the id-to-count map from the reply.
		if(OnGetBoxRewardByID != null)
			OnGetBoxRewardByID(boxInstID, items);
	}

	public void SubmitGetBoxRewardByMome(int tribeInstID, int boxInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_BOXINSTREWARD_BY_MEMOINFO);
		
		req_pkt.Write(tribeInstID);
		req_pkt.Write(boxInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseGetBoxRewardByMome(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// Same reward layout as the by-ID reply: a count, then (id, num) pairs.
		int count = pkt.ReadInt32();
		Dictionary<int, int> items = new Dictionary<int, int>();
		for(int i=0; i<count; ++i)
		{
			int id	= pkt.ReadInt32();
			int num	= pkt.ReadInt32();
			items.Add(id, num);
		}
		
		// SubmitGetBoxRewardByMome writes the tribe id before the box id, so both are read here
		// in that order.
		int tribeInstID	= pkt_rq.ReadInt32();
		int boxInstID	= pkt_rq.ReadInt32();

		// Passes the box ID recovered from the request along with the reward map.
		if(OnGetBoxRewardByMemo != null)
			OnGetBoxRewardByMemo(boxInstID, items);
	}

	public void SubmitGetLostTribeByMemo(int tribeInstID)
	{
		if(!CheckGameServerConnect())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_LOSTTRIBEIDS_BY_MEMOINFO);
		
		req_pkt.Write(tribeInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseGetLostTribeByMemo(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}

	public void SubmitGetOccupyTribeByMemo(int tribeInstID)
	{
		if(!CheckGameServerConnect())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_OCCUPYTRIBEIDS_BY_MEMOINFO);
		
		req_pkt.Write(tribeInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseGetOccupyTribeByMemo(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}

	public void SubmitGetPkTribeInstByMemo(int tribeInstID, bool isChild)
	{
		if(!CheckGameServerConnect())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_PKTRIBEINST_BY_MEMOINFO);
		
		req_pkt.Write(tribeInstID);
		// The flag follows the tribe ID and is converted by bool2B.
		req_pkt.Write(bool2B(isChild));
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseGetPkTribeInstByMemo(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{	
		// A positive first int means a tribe record follows and ParseTribePackage reads it. A
		// value of 0 or below means no tribe, and listeners get null. For example, 0 yields a null
		// event and no further reads.
		int tribeInstID = pkt.ReadInt32();
		if(tribeInstID > 0)
		{
			TribeInst tribeData	= ParseTribePackage(tribeInstID, ref pkt);
			if(OnGetPKTribeInstByMemoData != null)
				OnGetPKTribeInstByMemoData(tribeData);
		}
		else
		{
			if(OnGetPKTribeInstByMemoData != null)
				OnGetPKTribeInstByMemoData(null);
		}
	}

	public void SubmitGetCurPkRewardsByMemo(int tribeInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_CURPKREWARDS_BY_MEMOINFO);
		
		req_pkt.Write(tribeInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseGetCurPkRewardsByMemo(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		int count = pkt.ReadInt32();
		Dictionary<int, int> items = new Dictionary<int, int>();
		for(int i=0; i<count; ++i)
		{
			int id	= pkt.ReadInt32();
			int num	= pkt.ReadInt32();
			items.Add(id, num);
		}
	}

	public void SubmitFinishConbatPkTribeByMemo(int tribeInstID, int combatInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_FINISH_COMBATPKTRIBE_BY_MEMOINFO);
		
		req_pkt.Write(tribeInstID);
		// The combat instance ID follows the tribe ID in the request.
		req_pkt.Write(combatInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseFinishConbatPkTribeByMemo(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}

	#region COMBAT

	public void SubmitGetPKTribeInstByTaskID(int taskInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;

		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_REFRESHPKTRIBEINST_BY_TASKINSTID);
		
		req_pkt.Write(taskInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseGetPKTribeInstByTaskID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// The tribe ID comes from the reply and the task ID from the first int of the request, so
		// the event can name the task even when no tribe is found.
		int tribeInstID			= pkt.ReadInt32();
		int taskInstID			= pkt_rq.ReadInt32();
		// Same rule as the memo PK query: only a positive ID means a tribe record follows in the
		// reply.
		if(tribeInstID > 0)
		{
			TribeInst tribeData	= ParseTribePackage(tribeInstID, ref pkt);

			if(OnGetPKTribeInstByTaskData != null)
				OnGetPKTribeInstByTaskData(taskInstID, tribeData);
		}
		else
		{
			if(OnGetPKTribeInstByTaskData != null)
				OnGetPKTribeInstByTaskData(taskInstID, null);
		}
	}

	public void SubmitFinishConbatPkTribeByCombatID(int taskInstID, int combatInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_FINISH_COMBATPKTRIBE_BY_TASKID_COMBATID);
		
		req_pkt.Write(taskInstID);
		// The task ID is written first and the combat ID second.
		req_pkt.Write(combatInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseFinishCombatPkTribeByCombatID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		int count = pkt.ReadInt32();
		Dictionary<int, int> items = new Dictionary<int, int>();
		for(int i=0; i<count; ++i)
		{
			int id	= pkt.ReadInt32();
			int num	= pkt.ReadInt32();
			items.Add(id, num);
		}
	}

	#endregion

	public void SubmitGetMemoInstByID(int memoInstID)
	{
		if(!CheckGameServerConnect())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_MEMOINST_BY_MEMOINSTID);
		
		req_pkt.Write(memoInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseGetMemoInstByID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// The memo reply starts with the instance ID; ParseMemoPacket reads the record after it.
		int inst_id = pkt.ReadInt32();
		
		MemoInst memoData = ParseMemoPacket(inst_id, pkt);
		
		if(OnGetMemoInstData != null)
			OnGetMemoInstData(memoData);
	}
	/// <summary>
	/// Reads one memo record after its ID: scalar fields, two count-prefixed tribe ID lists, then a
	/// count of embedded box records. It updates or creates the cached MemoInst and stores it in
	/// MemoInfo.
	/// </summary>
	MemoInst ParseMemoPacket(int inst_id, MxNwkPacket pkt)
	{
		// Follows the same cache-then-create pattern as the order and box parsers, here with
		// MemoInfo.
		MemoInst memoData = MemoInfo.Instance.GetMemoInst(inst_id);
		if(memoData == null)
		{
			memoData = new MemoInst();
			memoData.ID = inst_id;
		}
		memoData.IsLocal = false;
		// Ints and doubles alternate here; each field named with a TimeOA suffix is an 8-byte
		// double and the rest are 4-byte ints, so the read types must match the server exactly.
		memoData.ProtoID					= pkt.ReadInt32();
		memoData.TribeInstID				= pkt.ReadInt32();
		memoData.Type						= pkt.ReadInt32();
		memoData.State						= pkt.ReadInt32();
		memoData.Point						= pkt.ReadInt32();
		memoData.LastOccupyTimeOA			= pkt.ReadDouble();
		memoData.LastGetBoxTimeOA			= pkt.ReadDouble();
		memoData.PKTribeInstID				= pkt.ReadInt32();
		memoData.PKTribeUpdateTimeOA		= pkt.ReadDouble();
		memoData.CurRootSpot				= pkt.ReadInt32 ();
		memoData.LastRootTimeOA				= pkt.ReadDouble();
		
		// Occupy IDs come first and lost IDs second, each with its own length prefix; a count of 0
		// gives an empty array.
		int id_count						= pkt.ReadInt32();
		memoData.OccupyTribeInstIDs			= new int[id_count];
		for(int i=0; i<id_count; ++i)
		{
			int id							= pkt.ReadInt32();
			memoData.OccupyTribeInstIDs[i]	= id;
		}
		
		id_count							= pkt.ReadInt32();
		memoData.LostTribeInstIDs			= new int[id_count];
		for(int i=0; i<id_count; ++i)
		{
			int id							= pkt.ReadInt32();
			memoData.LostTribeInstIDs[i]	= id;
		}
		
		// The embedded boxes are parsed for their effect on the BoxInfo cache; they are not stored
		// on memoData, but they must still be read to consume the record.
		int box_count						= pkt.ReadInt32();
		if(box_count > 0)
		{
			for(int i=0; i<box_count; ++i)
			{
				ParseBoxPackage(ref pkt);
			}
		}
		
		// Saves the memo after its boxes, so both caches are current when the caller fires its
		// event.
		MemoInfo.Instance.UpdateMemoInst(memoData);
		
		return memoData;
	}

	public void SubmitGetCurRootSpotByID(int memoInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_CURROOTSPOT_BY_MEMOINSTID);
		
		req_pkt.Write(memoInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseGetCurRootSpotByID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		
	}

	public void SubmitGoMemoInstForward(int memoInstID, bool isUseRes)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GO_MEMOINST_FORWARDROOT);
		
		// The memo ID is followed by the resource flag, converted by bool2B.
		req_pkt.Write(memoInstID);
		req_pkt.Write(bool2B(isUseRes));
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseGoMemoInstForward(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// The memo ID is recovered from the request, while the PK tribe ID and the box list come
		// from the reply.
		int memoInstID		= pkt_rq.ReadInt32();
		int pkTribeInstID	= pkt.ReadInt32();

		List<BoxInst> boxes = new List<BoxInst>();
		// The boxes use the same count-then-records layout as the tribe box list; each one is
		// cached in BoxInfo as it is read.
		int box_count		= pkt.ReadInt32();
		for(int i=0; i<box_count; ++i)
		{
			BoxInst boxData = ParseBoxPackage(ref pkt);
			boxes.Add(boxData);
		}
		
		// Listeners get the memo ID, the PK tribe ID and the boxes as an array, which is empty
		// when the count is 0.
		if(OnGoForwardData != null)
			OnGoForwardData(memoInstID, pkTribeInstID, boxes.ToArray());
	}

	public void SubmitRemoveBoxInstByID(int boxInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_REMOVE_BOXINST_BY_BOXINSTID);
		
		req_pkt.Write(boxInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseRemoveBoxInstByID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
	}

	public void SubmitGetPkTribeByBoxInstID(int boxInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_BOXINST_REFRESHPKTRIBE_BY_BOXINSTID);
		
		req_pkt.Write(boxInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseGetPkTribeByBoxInstID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// tribeData stays null unless the reply carries a positive ID followed by a tribe record.
		int tribeInstID	= pkt.ReadInt32();
		TribeInst tribeData = null;
		if(tribeInstID > 0)
		{
			tribeData = ParseTribePackage(tribeInstID, ref pkt);
		}

		// The box ID is the only int in the request, so it is its first read.
		int boxInstID		= pkt_rq.ReadInt32();

		// A single event call covers both cases; a null tribe means the reply held no tribe.
		if(OnGetPKTribeByBoxData != null)
			OnGetPKTribeByBoxData(boxInstID, tribeData);
	}

	public void SubmitBuyHorseByTH(int tribeInstID, int horseInstID, bool isUseRes)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_BUY_HORSE_BY_TRIBEINSTID_HORSEID);
		
		req_pkt.Write(tribeInstID);
		// The request carries the tribe ID, the horse ID and the resource flag, in that order.
		req_pkt.Write(horseInstID);
		req_pkt.Write(bool2B(isUseRes));
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseBuyHorseByTH(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		
	}

	public void SubmitSetCurHorse(int avatarInstID, int horseInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;

		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_CHANGE_HORSE_BY_AVATARINSTID_HORSEID);
		
		req_pkt.Write(avatarInstID);
		req_pkt.Write(horseInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseSetCurHorse(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		
	}

	public void SubmitGatherFarmByID(int farmInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GATHER_FARMINST_BY_FARMINSTID);
		
		req_pkt.Write(farmInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseGatherFarmByID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		
	}

	public void SubmitCleanMissionFinishCount(int missionInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_CLEAR_MISSIONINST_FINISHCOUNT);
		
		req_pkt.Write(missionInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseCleanMissionFinishCount(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		
	}

	public void SubmitChangeTribeInstLordTribe(int TribeInstID, int LordTribeInstID, int boxInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_CHANGE_TRIBEINST_LORDTRIBE);
		
		// The write order is the tribe, then the lord tribe, then the box; the reply handler reads
		// only the first one back.
		req_pkt.Write(TribeInstID);
		req_pkt.Write(LordTribeInstID);
		req_pkt.Write(boxInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseChangeTribeInstLordTribe(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// The reply is a single byte, converted by B2bool; the request's first int is the tribe
		// whose lord changed.
		bool isOk = B2bool(pkt.ReadUInt8());
		int tribeInstID = pkt_rq.ReadInt32();
		// On success the tribe is fetched again so the client's copy picks up the new lord; on
		// failure nothing is sent or raised.
		if(isOk)
		{
			SubmitGetTribeByID(tribeInstID);
		}
	}

	public void SubmitGatherTribeRes(int TribeInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GATHER_TRIBEINST_TRIBUTE);
		
		req_pkt.Write(TribeInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseGatherTribeRes(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		
	}

	public void SubmitFinishOrder(int OrderInstID, bool UseRes, int CombatInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_FINISH_ORDERINST_ORDER);
		
		req_pkt.Write(OrderInstID);
		// The flag sits between the two int IDs, so the server reads int, flag, int.
		req_pkt.Write(bool2B(UseRes));
		req_pkt.Write(CombatInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseFinishOrder(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		int rc = pkt.ReadInt32();
		for(int i=0; i<rc; ++i)
		{

		}
	}

	public void SubmitPopUpGrade(int TribeInstID)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_DO_TRIBEINST_POPGRADEUP);
		
		req_pkt.Write(TribeInstID);
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParsePopUpGrade(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		int rc = pkt.ReadInt32();
		for(int i=0; i<rc; ++i)
		{
			
		}
	}

	public void SubmitRefreshBindNpcTribe(int TaskInstID, bool UseRes)
	{
		if(!CheckGameServerConnect())
			return;
		if(!Common.Instance.CheckCurrentMyTribe())
			return;
		MxNwkPacket req_pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		req_pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_REFRESH_TASKINST_ENERMYTRIBE);
		
		req_pkt.Write(TaskInstID);
		req_pkt.Write(bool2B(UseRes));
		
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req_pkt);
	}
	private void OnParseRefreshBindNpcTribe(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// The new enemy tribe ID comes from the reply and the task ID from the request's first
		// int.
		int newTribeInstID = pkt.ReadInt32();
		int taskInstID	   = pkt_rq.ReadInt32();

		// Listeners get the task ID and the replacement tribe ID.
		if(OnRefreshEnermyTribeData != null)
			OnRefreshEnermyTribeData(taskInstID, newTribeInstID);
	}
}
