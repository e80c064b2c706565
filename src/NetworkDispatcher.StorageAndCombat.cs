/*
 * Builds request packets for storage, building, combat, action, tribe, task, mission and tool
 * operations, and turns the game server's replies into cached instance objects. Each Submit method
 * returns early unless CheckGameServerConnect passes (most also need
 * Common.Instance.CheckCurrentMyTribe), then writes its fields in a fixed order and sends the
 * packet on the game server channel. Reply handlers read an instance ID and pass the same packet
 * to a Parse*Package helper. That helper fetches or creates the cached instance, overwrites its
 * fields in wire order and stores it back through the matching Info singleton. Some handlers then
 * raise an event. Every read sequence must match the server's write order exactly, because fields
 * carry no tags.
 */
using UnityEngine;
using System.Collections.Generic;
using MxNetwork;
using System;
using CroodsLibs;

public partial class NetworkDispatcher : MonoBehaviour {
    #region common
    /// <summary>
    /// The parsed instance is discarded here. The reply only refreshes the copy held by
    /// StorageInfo.
    /// </summary>
    void OnParseGetStorageInstByID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        // The instance ID comes first in the reply, ahead of the fields ParseStorageInstPackage
        // reads.
        int inst_id = pkt.ReadInt32();
        ParseStorageInstPackage(inst_id, ref pkt);
    }

    /// <summary>
    /// Reuses the instance StorageInfo already holds, so any code keeping a reference to it sees
    /// the new values. A new object is made only when the ID is not cached. Reads eight Int32
    /// fields and then two single-byte flags, leaving the cursor just past this record so callers
    /// can parse the next one.
    /// </summary>
    private StorageInst ParseStorageInstPackage(int inst_id, ref MxNwkPacket pkt)
    {
        StorageInst storageInst = StorageInfo.Instance.GetStorageInst(inst_id);
        if (storageInst == null)
        {
            storageInst = new StorageInst();
            storageInst.ID = inst_id;
        }
        // Marks the instance as filled from server data, whether it was freshly created or already
        // cached.
        storageInst.IsLocal = false;
        storageInst.ProtoID = pkt.ReadInt32();
        storageInst.TribeInstID = pkt.ReadInt32();
        storageInst.Type = pkt.ReadInt32();
        storageInst.State = pkt.ReadInt32();
        storageInst.BuildingInstID = pkt.ReadInt32();
        storageInst.ProductID = pkt.ReadInt32();
        storageInst.Count = pkt.ReadInt32();
        storageInst.Money = pkt.ReadInt32();
        // The two flags arrive as one UInt8 each and are converted with B2bool.
        storageInst.InSlot = B2bool(pkt.ReadUInt8());
        storageInst.IsProducing = B2bool(pkt.ReadUInt8());
        // Stores the updated instance even when it was already cached, so a newly created one gets
        // registered.
        StorageInfo.Instance.UpdatgeStorageInst(storageInst);
        return storageInst;
    }
    #endregion

    #region common_building

    /// <summary>
    /// Sends three Int32 values in the order building, product, count. The server reply is handled
    /// by OnParseGatherStorage2Tribe, which reads nothing.
    /// </summary>
    public void SubmitGatherStorage2Tribe(int buildingInstID, int productID, int count)
    {
        // If the connection check fails, nothing is sent and the caller gets no signal.
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_AVATAR_GATHER_STORAGE);
        //-------------------------------------------------------------------
        pkt.Write(buildingInstID);
        pkt.Write(productID);
        pkt.Write(count);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseGatherStorage2Tribe(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
    }

    /// <summary>
    /// Sends only the building instance ID. Unlike SubmitGatherStorage2Tribe, no product or count
    /// is given.
    /// </summary>
    public void SubmitGatherAllStorage2Tribe(int buildingInstID)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_AVATAR_GATHER_ALL_STORAGE);
        //-------------------------------------------------------------------
        pkt.Write(buildingInstID);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseGatherAllStorage2Tribe(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
    }

    /// <summary>
    /// Writes the tribe and goods IDs as two Int32 values. The diamond variant below uses the same
    /// layout under a different packet ID.
    /// </summary>
    public void SubmitBuyGoods(int tribeInstID, int goodsID)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_BUY_GOODS);
        //-------------------------------------------------------------------
        pkt.Write(tribeInstID);
        pkt.Write(goodsID);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseBuyGoods(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
    }

    public void SubmitBuyGoodsWithDiamond(int tribeInstID, int goodsID)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_BUY_GOODS_DIAMOND);
        //-------------------------------------------------------------------
        pkt.Write(tribeInstID);
        pkt.Write(goodsID);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseBuyGoodsWithDiamond(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
    }

    /// <summary>
    /// storageDict must not be null, because its Count is read before any check. The layout is a
    /// count followed by key/value pairs. For example, {5:2, 9:1} is written as tribeInstID, 2, 5,
    /// 2, 9, 1, with the pair order following the dictionary's enumeration.
    /// </summary>
    public void SubmitUseStorageAndDiamond(int tribeInstID, Dictionary<int, int> storageDict)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_USE_STORAGE_AND_DIAMOND);
        //-------------------------------------------------------------------
        pkt.Write(tribeInstID);
        // The count prefix tells the reader how many pairs follow, so it must equal the number of
        // pairs the loop writes.
        pkt.Write(storageDict.Count);
        foreach(int resStorageID in storageDict.Keys)
        {
            pkt.Write(resStorageID);
            // Each key is written with its own value straight away, so pairs stay matched whatever
            // order the keys come out in.
            pkt.Write(storageDict[resStorageID]);
        }
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseUseStorageAndDiamond(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
    }

    /// <summary>
    /// Sends tribe ID, grade and deltaGrade. The reply carries a full tribe record that
    /// OnParsePkGetOtherTribe parses.
    /// </summary>
    public void SubmitPkGetOtherTribe(int tribeInstID, int grade, int deltaGrade)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_PK_OTHER_TRIBE);
        //-------------------------------------------------------------------
        pkt.Write(tribeInstID);
        pkt.Write(grade);
        pkt.Write(deltaGrade);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    /// <summary>
    /// Parses the reply as a tribe record through ParseTribePackage. OnGetPKTribeInstData is raised
    /// only when a record was produced and something has subscribed.
    /// </summary>
    void OnParsePkGetOtherTribe(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        int inst_id = pkt.ReadInt32();
        TribeInst instData = ParseTribePackage(inst_id, ref pkt);
        if(instData !=null)
        {
            if (OnGetPKTribeInstData != null)
                OnGetPKTribeInstData(instData);
        }
    }

    public void SubmitUseBuildingStorage(int buildingInstID, int productID, int count)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_USE_BUILDING_STORAGE);
        //-------------------------------------------------------------------
        pkt.Write(buildingInstID);
        pkt.Write(productID);
        pkt.Write(count);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseUseBuildingStorage(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
    }

    /// <summary>
    /// The ReturnMoney flag goes out as one byte through bool2B, after the two Int32 IDs.
    /// </summary>
    public void SubmitRemoveProductQueue(int buildingInstID, int storageInstID, bool ReturnMoney)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_REMOVE_PRODUCT_QUEUE);
        //-------------------------------------------------------------------
        pkt.Write(buildingInstID);
        pkt.Write(storageInstID);
        pkt.Write(bool2B(ReturnMoney));
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseRemoveProductQueue(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
    }

    /// <summary>
    /// Sends one Int32 warrior instance ID. Its reply handler, OnParseWarriorProduceCount, sits in
    /// the tribe region and reads nothing.
    /// </summary>
    public void SubmitWarriorProduceCount(int warriorInstID)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_WARRIOR_PRODUCE_COUNT);
        //-------------------------------------------------------------------
        pkt.Write(warriorInstID);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }
    #endregion

    #region common_combat

    /// <summary>
    /// The layout is tribe ID, target tribe ID, startTime as a double, the combat type cast to
    /// Int32, then BoxInstID. ParseCombatInstPackage reads a start time as a double and a type
    /// value as an Int32 in the reply.
    /// </summary>
    public void SubmitCombatInstCreate(int tribeInstID, int targetTribeID, double startTime, CombatType combatType, int BoxInstID)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_COMBAT_INST_CREATE);
        //-------------------------------------------------------------------
        pkt.Write(tribeInstID);
        pkt.Write(targetTribeID);
        pkt.Write(startTime);
        // The enum is cast so it goes out as an Int32.
        pkt.Write( (int) combatType);
        pkt.Write(BoxInstID);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    /// <summary>
    /// Parses the new combat record and announces it through OnCreateCombatInstData.
    /// </summary>
    void OnParseCombatInstCreate(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        int inst_id = pkt.ReadInt32();
        CombatInst ci = ParseCombatInstPackage(inst_id, ref pkt);
        if (ci != null)
        {
			// IsFinished is set on the returned object after it has already gone through
			// CombatInfo.UpdatgeCombatInst. A reused cached instance is therefore reset to
			// unfinished by a create reply.
			ci.IsFinished = false;
            if (OnCreateCombatInstData != null)
                OnCreateCombatInstData(ci);
        }
    }

    /// <summary>
    /// totalTime is written as a float and stars and Souls as Int32. isWin is written with the
    /// packet's bool overload, not bool2B, so its size on the wire is whatever that overload
    /// produces.
    /// </summary>
    public void SubmitCombatInstFin(int combatInstID, float totalTime, bool isWin, int stars, int Souls)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_COMBAT_INST_FINISH);
        //-------------------------------------------------------------------
        pkt.Write(combatInstID);
        pkt.Write(totalTime);
        pkt.Write(isWin);
        pkt.Write(stars);
        pkt.Write(Souls);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    /// <summary>
    /// The reply is a count followed by that many storage records, each led by its instance ID. A
    /// count of zero yields an empty list.
    /// </summary>
    void OnParseCombatInstFin(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        List<StorageInst> storageInsts = new List<StorageInst>();
        int count = pkt.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            int inst_id = pkt.ReadInt32();
            // Each record goes through ParseStorageInstPackage, which advances the cursor to the
            // next record and refreshes StorageInfo.
            StorageInst si = ParseStorageInstPackage(inst_id, ref pkt);
            storageInsts.Add(si);
        }
        // This value is read from the request packet, not the reply: it is the next Int32 there,
        // the first of which SubmitCombatInstFin wrote as combatInstID. It is passed to
        // OnFinishCombatData together with the parsed storage list.
        int tribeInstID = pkt_rq.ReadInt32();
        if (OnFinishCombatData != null)
            OnFinishCombatData(tribeInstID, storageInsts);
    }

    /// <summary>
    /// No tribe check here, so a combat can be fetched without the current-tribe condition holding.
    /// </summary>
    public void SubmitCombatInstGet(int combatInstID)
    {
        if (!CheckGameServerConnect())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_COMBAT_INST_GET);
        //-------------------------------------------------------------------
        pkt.Write(combatInstID);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    /// <summary>
    /// The result is discarded. The reply only refreshes CombatInfo, and parsing may trigger action
    /// fetches (see ParseCombatInstPackage).
    /// </summary>
    void OnParseCombatInstGet(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        int inst_id = pkt.ReadInt32();
        ParseCombatInstPackage(inst_id, ref pkt);
    }

    /// <summary>
    /// Reuses the cached CombatInst when one exists, then overwrites its scalar fields in wire
    /// order. Three kinds of value follow: doubles for the two OA times, a float for TotalTime, and
    /// single bytes for the three flags. After those come six Int32 count-prefixed lists, read in
    /// this order: action IDs, avatar IDs, avatar numbers, avatar grades, target reward IDs and
    /// target reward numbers.
    /// </summary>
    private CombatInst ParseCombatInstPackage(int inst_id, ref MxNwkPacket pkt)
    {
        CombatInst combatInst = CombatInfo.Instance.GetCombatInst(inst_id);
        if (combatInst == null)
        {
            combatInst = new CombatInst();
            combatInst.ID = inst_id;
        }
        combatInst.IsLocal = false;
        combatInst.ProtoID = pkt.ReadInt32();
        combatInst.TribeInstID = pkt.ReadInt32();
        combatInst.Type = pkt.ReadInt32();
        combatInst.State = pkt.ReadInt32();
        combatInst.TargetTribeInstID = pkt.ReadInt32();
        combatInst.StartTimeOA = pkt.ReadDouble();
        combatInst.TotalTime = pkt.ReadFloat();
        combatInst.AttackWin = B2bool(pkt.ReadUInt8());
        combatInst.FinishStars = pkt.ReadInt32();
        combatInst.CombatTypeValue = pkt.ReadInt32();
        combatInst.Rewarded = B2bool(pkt.ReadUInt8());
        // Two strings sit between fixed-width fields. ReadString must consume exactly what the
        // server wrote, or every later field shifts.
        combatInst.MyTribeName = pkt.ReadString();
        combatInst.TargetTribeName = pkt.ReadString();
        combatInst.BoxInstID = pkt.ReadInt32();
        combatInst.DefenceDiamonds = pkt.ReadInt32();
        combatInst.LastCheckTimeOA = pkt.ReadDouble();
        combatInst.IsFake = B2bool(pkt.ReadUInt8());
        int count = pkt.ReadInt32();
        // IsIntegrity is true only when the reply lists no action IDs.
        combatInst.IsIntegrity = count == 0 ? true : false;
        for (int i = 0; i < count; i++)
        {
            int id = pkt.ReadInt32();
            // Action IDs are only ever appended, never cleared, and only new IDs trigger a fetch.
            // For example, if the cached list is {7} and the packet lists 7 and 8, only 8 is added
            // and one SubmitActionInstGet(8) request is sent.
            if (!combatInst.ActionInstIDList.Contains(id))
            {
                combatInst.ActionInstIDList.Add(id);
                // Parsing a combat thus sends one action request for each previously unseen action
                // ID, as long as the connection check inside SubmitActionInstGet passes.
                SubmitActionInstGet(id);
            }
        }
        count = pkt.ReadInt32();
        // Unlike the action list, each array is replaced outright with one sized to the new count.
        // A count of zero gives an empty array, and a negative count makes the allocation throw.
        combatInst.AvatarInstIDs = new int[count];
        for (int i = 0; i < count; i ++)
        {
            int id = pkt.ReadInt32();
            combatInst.AvatarInstIDs[i] = id;
        }
        count = pkt.ReadInt32();
        // Avatar IDs, numbers and grades come in separate counted lists, so their lengths are not
        // forced to match. SubmitCombatSetDefaultWarriors writes them in the same three-list
        // layout.
        combatInst.AvatarInstNums = new int[count];
        for (int i = 0; i < count; i++)
        {
            int num = pkt.ReadInt32();
            combatInst.AvatarInstNums[i] = num;
        }

        count = pkt.ReadInt32();
        combatInst.AvatarInstGrades = new int[count];
        for (int i = 0; i < count; i++)
        {
            int num = pkt.ReadInt32();
            combatInst.AvatarInstGrades[i] = num;
        }

        count = pkt.ReadInt32();
        // Reward IDs and reward numbers are likewise separate lists, each with its own count.
        combatInst.TargetRewardIDs = new int[count];
        for (int i = 0; i < count; i++)
        {
            int num = pkt.ReadInt32();
            combatInst.TargetRewardIDs[i] = num;
        }

        count = pkt.ReadInt32();
        combatInst.TargetRewardNums = new int[count];
        for (int i = 0; i < count; i++)
        {
            int num = pkt.ReadInt32();
            combatInst.TargetRewardNums[i] = num;
        }
        
        // Registers or refreshes the instance in CombatInfo before returning it to the handler.
        CombatInfo.Instance.UpdatgeCombatInst(combatInst);
        return combatInst;
    }
    #endregion

    #region common_action

    /// <summary>
    /// The layout is tribe ID, combat ID, actionTime as a float, the action type cast to Int32,
    /// target ID, target object ID and targetPosX as a float. It mirrors the field order
    /// ParseActionInstPackage reads after its fixed header.
    /// </summary>
    public void SubmitActionInstCreate(int tribe_instID, int combatInstID, float actionTime, ActionType act_type, int targetID, int targetObjID, float targetPosX)
    {
        if (!CheckGameServerConnect())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_ACTION_INST_CREATE);
        //-------------------------------------------------------------------
        pkt.Write(tribe_instID);
        pkt.Write(combatInstID);
        pkt.Write(actionTime);
        pkt.Write((int) act_type);
        pkt.Write(targetID);
        pkt.Write(targetObjID);
        pkt.Write(targetPosX);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    /// <summary>
    /// The create reply carries a full action record, parsed the same way as a fetch reply.
    /// </summary>
    void OnParseActionInstCreate(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        int inst_id = pkt.ReadInt32();
        ParseActionInstPackage(inst_id, pkt);
    }

    /// <summary>
    /// Called by ParseCombatInstPackage for each newly seen action ID, as well as by any outside
    /// caller. There is no tribe check.
    /// </summary>
    public void SubmitActionInstGet(int actionInstID)
    {
        if (!CheckGameServerConnect())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_ACTION_INST_GET);
        //-------------------------------------------------------------------
        pkt.Write(actionInstID);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseActionInstGet(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        int inst_id = pkt.ReadInt32();
        ParseActionInstPackage(inst_id, pkt);
    }

    /// <summary>
    /// Takes the packet without ref, unlike the other parse helpers. Both callers read nothing
    /// after it returns. The record is read as four Int32 header fields, the combat ID, a float
    /// time, three Int32 fields and a float position.
    /// </summary>
    private void ParseActionInstPackage(int inst_id, MxNwkPacket pkt)
    {
        // The false argument is passed to both GetActionInst and UpdatgeActionInst.
        ActionInst actionInst = ActionInfo.Instance.GetActionInst(inst_id, false);
        if (actionInst == null)
        {
            actionInst = new ActionInst();
            actionInst.ID = inst_id;
        }
        actionInst.IsLocal = false;
        actionInst.ProtoID = pkt.ReadInt32();
        actionInst.TribeInstID = pkt.ReadInt32();
        actionInst.Type = pkt.ReadInt32();
        actionInst.State = pkt.ReadInt32();
        actionInst.CombatInstID = pkt.ReadInt32();
        actionInst.ActionTime = pkt.ReadFloat();
        actionInst.ActionTypeValue = pkt.ReadInt32();
        actionInst.TargetID = pkt.ReadInt32();
        actionInst.TargetObjcetID = pkt.ReadInt32();
        actionInst.TargetPosX = pkt.ReadFloat();
        ActionInfo.Instance.UpdatgeActionInst(actionInst, false);
    }
    #endregion

    #region common_tribe
    /// <summary>
    /// Sends the tribe ID and then the name string.
    /// </summary>
    public void SubmitTribeNameChange(int tribeInstID, string name)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_TRIBE_NAME_CHANGE);
        //-------------------------------------------------------------------
        name = CommonManager.Instance.CheckStringValidate(name, 12);
        pkt.Write(tribeInstID);
        pkt.Write(name);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseTribeNameChange(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
    }

    void OnParseWarriorProduceCount(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {

    }
    #endregion

    #region common_combat_actionRes
    /// <summary>
    /// Writes each of the three arrays as its length followed by its elements. All three must be
    /// non-null. For example, ids [3,4], nums [10,5] and grades [1,2] produce combatInstID, 2, 3,
    /// 4, 2, 10, 5, 2, 1, 2.
    /// </summary>
    public void SubmitCombatSetDefaultWarriors(int combatInstID, int[] avatar_ids, int[] avatar_nums, int[] avatar_grades)
    {
        if (!CheckGameServerConnect())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_COMBAT_SET_DEFAULT_WARRIORS);
        //-------------------------------------------------------------------
        pkt.Write(combatInstID);
        // Each length prefix is written separately, so arrays of different lengths are sent as
        // they are, without any check.
        pkt.Write(avatar_ids.Length);
        for (int i = 0; i < avatar_ids.Length; i++)
        {
            pkt.Write(avatar_ids[i]);
        }
        pkt.Write(avatar_nums.Length);
        for (int i = 0; i < avatar_nums.Length; i++)
        {
            pkt.Write(avatar_nums[i]);
        }
        pkt.Write(avatar_grades.Length);
        for (int i = 0; i < avatar_grades.Length; i++)
        {
            pkt.Write(avatar_grades[i]);
        }
        
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseCombatSetDefaultWarriors(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {

    }

    #endregion

    #region common_task
    /// <summary>
    /// Sends tribe ID, task proto ID, star and Souls as four Int32 values. The reply is a full task
    /// record.
    /// </summary>
    public void SubmitTaskInstFin(int tribeInstID, int protoID, int star, int Souls)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_TASK_INST_FINISH);
        //-------------------------------------------------------------------
        pkt.Write(tribeInstID);
        pkt.Write(protoID);
        pkt.Write(star);
        pkt.Write(Souls);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    /// <summary>
    /// ParseTaskInstPackage always returns an instance, so OnFinshTaskInstData fires whenever
    /// something has subscribed, with no null check needed.
    /// </summary>
    void OnParseTaskInstFin(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        int inst_id = pkt.ReadInt32();
        TaskInst ti = ParseTaskInstPackage(inst_id, ref pkt);
        if (OnFinshTaskInstData != null)
            OnFinshTaskInstData(ti);
    }

    /// <summary>
    /// Reuses the cached TaskInst when present, then reads a mix of Int32 fields and five doubles
    /// for the OA times, in wire order. The record ends with a counted list of box records.
    /// </summary>
    private TaskInst ParseTaskInstPackage(int inst_id, ref MxNwkPacket pkt)
    {     
        TaskInst taskInst = TaskInfo.Instance.GetTaskInst(inst_id);
        if (taskInst == null)
        {
            taskInst = new TaskInst();
            taskInst.ID = inst_id;
        }
        taskInst.IsLocal = false;
        taskInst.ProtoID = pkt.ReadInt32();
        taskInst.TribeInstID = pkt.ReadInt32();
        taskInst.Type = pkt.ReadInt32();
        taskInst.State = pkt.ReadInt32();
        taskInst.FinishStars = pkt.ReadInt32();
        taskInst.FinishTimeOA = pkt.ReadDouble();
        taskInst.BindTribeInstID = pkt.ReadInt32();
        taskInst.BindTribeTimeOA = pkt.ReadDouble();
        taskInst.CurEnermyTribeID = pkt.ReadInt32();
        taskInst.LastUpdateEnermyTimeOA = pkt.ReadDouble();
        taskInst.StartBoatTimeOA = pkt.ReadDouble();
        taskInst.BoatCountToday = pkt.ReadInt32();
        taskInst.ResetCountToday= pkt.ReadInt32();
        taskInst.CurRootSpot = pkt.ReadInt32();
        taskInst.TotalFinishCount = pkt.ReadInt32();
        int count = pkt.ReadInt32();
        // The box list is cleared before refilling, so it reflects only this reply. The combat
        // action list, by contrast, only grows.
        taskInst.BoxInstList.Clear();
        if (count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                // ParseBoxPackage reads the whole box record, including its own ID, from the
                // packet. That is why no box ID is read here.
                BoxInst boxInst = ParseBoxPackage(ref pkt);
                // Contains uses BoxInst's equality, so a duplicate is skipped only when
                // ParseBoxPackage returns an object equal to one already added.
                if (!taskInst.BoxInstList.Contains(boxInst))
                {
                    taskInst.BoxInstList.Add(boxInst);
                }
            }
        }
        TaskInfo.Instance.UpdateTaskInst(taskInst);
        return taskInst;
    }

    /// <summary>
    /// The parameter is a tribe instance ID, written as the only field. The reply's leading
    /// instance ID is the task's own ID.
    /// </summary>
    public void SubmitGetTaskInstByID(int tribeInstID)
    {
        if (!CheckGameServerConnect())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_TASK_INST_GET_BY_ID);
        //-------------------------------------------------------------------
        pkt.Write(tribeInstID);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseGetTaskInstByID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        int inst_id = pkt.ReadInt32();
        // An ID of zero or less means the reply has no task. Nothing more is read and no event
        // fires.
        if (inst_id > 0)
        {
            TaskInst ti = ParseTaskInstPackage(inst_id, ref pkt);
            if (OnGetTaskInstData != null)
                OnGetTaskInstData(ti);
        }
    }
    #endregion

    #region common_mission
    /// <summary>
    /// Sends tribe ID and mission proto ID. The reply is a full mission record announced through
    /// OnCreateMissionInstData.
    /// </summary>
    public void SubmitMissionInstCreate(int tribeInstID, int protoID)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_MISSION_INST_CREATE);
        //-------------------------------------------------------------------
        pkt.Write(tribeInstID);
        pkt.Write(protoID);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseMissionInstCreate(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        int inst_id = pkt.ReadInt32();
        MissionInst mi = ParseMissionPackage(inst_id, ref pkt);
        if(mi != null)
        {
            if (OnCreateMissionInstData != null)
                OnCreateMissionInstData(mi);
        }
    }

    /// <summary>
    /// Same reuse-or-create pattern as the other helpers. Six Int32 fields are followed by two
    /// doubles for the create and cancel times.
    /// </summary>
    private MissionInst ParseMissionPackage(int inst_id, ref MxNwkPacket pkt)
    {
        MissionInst missionInst = MissionInfo.Instance.GetMissionInst(inst_id);
        if (missionInst == null)
        {
            missionInst = new MissionInst();
            missionInst.ID = inst_id;
        }
        // Marks the mission as server-sourced before its fields are overwritten.
        missionInst.IsLocal = false;
        missionInst.ProtoID = pkt.ReadInt32();
        missionInst.TribeInstID = pkt.ReadInt32();
        missionInst.Type = pkt.ReadInt32();
        missionInst.State = pkt.ReadInt32();
        missionInst.CurStepValue = pkt.ReadInt32();
        missionInst.FinishCount = pkt.ReadInt32();
        missionInst.CreateTimeOA = pkt.ReadDouble();
        missionInst.CancelTimeOA = pkt.ReadDouble();
        MissionInfo.Instance.UpdateMissionInst(missionInst);
        return missionInst;
    }

    public void SubmitGetMissionInstByID(int missionInstID)
    {
        if (!CheckGameServerConnect())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_MISSION_INST_GET_BY_ID);
        //-------------------------------------------------------------------
        pkt.Write(missionInstID);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    /// <summary>
    /// The result is discarded. The reply only refreshes MissionInfo.
    /// </summary>
    void OnParseGetMissionInstByID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        int inst_id = pkt.ReadInt32();
        ParseMissionPackage(inst_id, ref pkt);
    }

    /// <summary>
    /// Sends the mission ID and the count as two Int32 values.
    /// </summary>
    public void SubmitMissionAddFinCount(int missionInstID, int count)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_MISSION_ADD_FIN_COUNT);
        //-------------------------------------------------------------------
        pkt.Write(missionInstID);
        pkt.Write(count);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseMissionAddFinCount(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
    }

    /// <summary>
    /// The step is sent as its enum value cast to Int32.
    /// </summary>
    public void SubmitMissionChangeSteps(int missionInstID, MissionStep mstep)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_MISSION_CHANGE_STEPS);
        //-------------------------------------------------------------------
        pkt.Write(missionInstID);
        pkt.Write((int) mstep);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseMissionChangeSteps(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
    }

    public void SubmitMissionGetReward(int missionInstID)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_MISSION_GET_REWARD);
        //-------------------------------------------------------------------
        pkt.Write(missionInstID);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    /// <summary>
    /// The reply carries one byte. OnMissionGetRewardData fires only when that byte converts to
    /// true and something has subscribed, and it carries no data.
    /// </summary>
    void OnParseMissionGetReward(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        bool ret = B2bool(pkt.ReadUInt8());
        if (ret && OnMissionGetRewardData != null)
            OnMissionGetRewardData();
    }
    #endregion

    #region common_tool
    /// <summary>
    /// Sends the farm ID followed by useRes as one byte through bool2B.
    /// </summary>
    public void SubmitFarmInstWeeds(int farmInstID, bool useRes)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_FARM_INST_WEED);
        //-------------------------------------------------------------------
        pkt.Write(farmInstID);
        pkt.Write(bool2B(useRes));
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseFarmInstWeeds(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {

    }

    /// <summary>
    /// The layout is avatar ID, skill ID, then the useRes byte. The forget and reset-tree requests
    /// below send only the two IDs.
    /// </summary>
    public void SubmitAvatarStudySkill(int avatarInstID, int skillID, bool useRes)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_AVATAR_INST_STUDY_SKILL);
        //-------------------------------------------------------------------
        pkt.Write(avatarInstID);
        pkt.Write(skillID);
        pkt.Write(bool2B(useRes));
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseAvatarStudySkill(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {

    }

    public void SubmitAvatarForgetSkill(int avatarInstID, int skillID)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_AVATAR_INST_FORGET_SKILL);
        //-------------------------------------------------------------------
        pkt.Write(avatarInstID);
        pkt.Write(skillID);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseAvatarForgetSkill(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {

    }

    /// <summary>
    /// Same two-Int32 layout as SubmitAvatarForgetSkill, but under the reset-skill-tree packet ID.
    /// </summary>
    public void SubmitAvatarResetSkillTree(int avatarInstID, int skillID)
    {
        if (!CheckGameServerConnect())
            return;
        if (!Common.Instance.CheckCurrentMyTribe())
            return;
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)MxNwkPacket.SvrPacketIDs.ID_AVATAR_INST_RESET_SKILL_TREE);
        //-------------------------------------------------------------------
        pkt.Write(avatarInstID);
        pkt.Write(skillID);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    void OnParseAvatarResetSkillTree(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {

    }
    #endregion
}
