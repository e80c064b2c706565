/*
 * Sends home-management requests to the game server and decodes its replies into cached role and
 * equipment instances. Each Submit method first checks the game-server connection and, for most
 * state-changing calls, that the current tribe is the player's own. It then builds a request
 * packet with a protocol ID, writes its arguments in a fixed order and sends it on the game-server
 * channel. Each OnParse method gets the server's response together with the original request. The
 * role and equipment handlers pass the response to ParseRolePackage or ParseEquipPackage, which
 * update the shared AvatarInfo and EquipInfo singletons and raise events. Every read advances the
 * same packet, so the parsers must read fields in exactly the order the server wrote them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class NetworkDispatcher : MonoBehaviour{

    /// <summary>
    /// Handles the reply to a role-creation request. The first int is the instance ID and the rest
    /// is a full role record decoded by ParseRolePackage. The resulting instance goes to
    /// OnCreateAvatarInstData subscribers, if there are any.
    /// </summary>
    void OnParseCreateRole (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
        int instID = pkt.ReadInt32();

        CroodsLibs.AvatarInst inst = ParseRolePackage(instID, ref pkt);

        if (OnCreateAvatarInstData != null)
            OnCreateAvatarInstData(inst);
    }
    
    /// <summary>
    /// Asks the server for one role record by instance ID. Unlike the state-changing requests
    /// below, it does not require the current tribe to be the player's own.
    /// </summary>
    public void SubmitGetRoleByID (int roleID){
        // Returns without sending when there is no game-server connection, so the caller gets no
        // reply and no event.
        if (!CheckGameServerConnect())
            return ;
         
        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_GET_ROLEINST_BY_INSTID ); //要求遞IDL
        // The role ID is the only payload.
        pkt_rq.Write (roleID);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }

    /// <summary>
    /// Decodes the reply exactly as OnParseCreateRole does, but delivers the instance through
    /// OnGetAvatarInstData, so listeners can tell a fetch from a creation.
    /// </summary>
    void OnParseGetRoleByID (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
        int instID = pkt.ReadInt32 ();

        CroodsLibs.AvatarInst inst = ParseRolePackage(instID, ref pkt);

        if (OnGetAvatarInstData != null)
            OnGetAvatarInstData(inst);
    }

    /// <summary>
    /// Decodes one role record from pkt into the AvatarInst that AvatarInfo holds for inst_id,
    /// creating a new one when there is none, and returns it. pkt is shared with the caller and
    /// with ParseEquipPackage, and every read advances its cursor. Adding, removing or reordering a
    /// read therefore shifts every later field and all data the caller reads afterwards.
    /// </summary>
    CroodsLibs.AvatarInst ParseRolePackage(int inst_id, ref MxNetwork.MxNwkPacket pkt){
        
        CroodsLibs.AvatarInst inst = CroodsLibs.AvatarInfo.Instance.GetAvatarInst(inst_id);

        // A new instance gets only its ID here; every other field comes from the packet below.
        if(inst == null){
            inst = new CroodsLibs.AvatarInst();
            inst.ID = inst_id;
        }
		// Set on every record decoded here, whether it was cached or newly created.
		inst.IsLocal = false;
        inst.ProtoID = pkt.ReadInt32();      
        inst.TribeInstID = pkt.ReadInt32();
        inst.Type = pkt.ReadInt32();		
        inst.State = pkt.ReadInt32();
        inst.Name = pkt.ReadString();
        inst.Age = pkt.ReadInt32();
        // Flags travel as one byte each and are turned into bool by B2bool.
        inst.PermenantMember = B2bool(pkt.ReadUInt8());

        // Grade is read into a local first so a change can be detected. For example, a cached
        // grade of 3 and a packet grade of 4 clears CurGradeAttribsData and stores 4, while a
        // packet grade of 3 keeps the cached attribute data.
        int Grade = pkt.ReadInt32();
        if( inst.Grade != Grade){
            inst.CurGradeAttribsData = null;
            inst.Grade = Grade;
        }

        inst.Exp = pkt.ReadInt32();
        inst.AttType = pkt.ReadInt32();
        inst.Friendship = pkt.ReadFloat();
        inst.SkillID1 = pkt.ReadInt32();
        inst.SkillID2 = pkt.ReadInt32();
        inst.SkillID3 = pkt.ReadInt32();
        inst.SkillID4 = pkt.ReadInt32();
        inst.SkillID5 = pkt.ReadInt32();
        inst.HorseInstID = pkt.ReadInt32();
        inst.HouseInstID = pkt.ReadInt32();
        inst.CurBuildingInstID = pkt.ReadInt32();

        // The two time values are 8-byte doubles read in creation, then work-start order.
        inst.CreateTimeOA = pkt.ReadDouble();
        inst.StartWorkTimeOA = pkt.ReadDouble();
		
        // Each progress flag is followed directly by its own start time: first upgrading, then
        // evolving.
        inst.IsUpgrading = B2bool(pkt.ReadUInt8());
        inst.StartUpgradeTimeOA = pkt.ReadDouble();
        inst.IsEvoluting = B2bool(pkt.ReadUInt8());
        inst.StartEvoTimeOA = pkt.ReadDouble();

        inst.GrowthExpAttrib0 = pkt.ReadFloat();
        inst.Point = pkt.ReadInt32();
        inst.ProducedCount = pkt.ReadInt32();

        // The three arrays are filled in place, so each must already exist on the instance with at
        // least four slots, or the indexing throws. Twelve floats are read in total, one array at
        // a time and index 0 to 3 within each.
        inst.PointGrowthAttribs [0] = pkt.ReadFloat();
        inst.PointGrowthAttribs [1] = pkt.ReadFloat();
        inst.PointGrowthAttribs [2] = pkt.ReadFloat();
        inst.PointGrowthAttribs [3] = pkt.ReadFloat();

        inst.AttribGrowthExps [0] = pkt.ReadFloat();
        inst.AttribGrowthExps [1] = pkt.ReadFloat();
        inst.AttribGrowthExps [2] = pkt.ReadFloat();
        inst.AttribGrowthExps [3] = pkt.ReadFloat();

        inst.AttribGrowthPoint [0] = pkt.ReadFloat();
        inst.AttribGrowthPoint [1] = pkt.ReadFloat();
        inst.AttribGrowthPoint [2] = pkt.ReadFloat();
        inst.AttribGrowthPoint [3] = pkt.ReadFloat();

		// The instance is handed to AvatarInfo before the equipment and skill lists are read, so
		// the skill arrays below are assigned to the object after this call.
		CroodsLibs.AvatarInfo.Instance.UpdatgeAvatarInst(inst);

        // Equipment list: a count followed by that many entries, each an ID plus a six-int equip
        // record that ParseEquipPackage parses in place. ParseEquipPackage also raises
        // OnGetEquipInstData for each entry. With a count of 2 this consumes 2 × (1 + 6) = 14
        // ints; a count of 0 or less reads nothing more here.
        int count = pkt.ReadInt32();
        for (int i = 0; i < count; i++){
            int equipID = pkt.ReadInt32();
            ParseEquipPackage(equipID, ref pkt);
        }

        // MySkillIDs is always replaced and becomes an empty array when the count is 0 or
        // negative.
        count = pkt.ReadInt32();
        List<int> skillIDs = new List<int>();
        for (int i = 0; i < count; i++)
        {
            int instID = pkt.ReadInt32();
            skillIDs.Add(instID);
        }
        inst.MySkillIDs = skillIDs.ToArray();

        // Skill grades are replaced only when the count is positive. A count of 0 leaves the
        // instance's existing SkillGrades array as it was instead of clearing it.
        count = pkt.ReadInt32();
        if (count > 0)
        {
            inst.SkillGrades = new int[count];
            for (int i = 0; i < count; i++)
            {
                int skillGrade = pkt.ReadInt32();
                inst.SkillGrades[i] = skillGrade;
            }
        }

        // Same rule as SkillGrades: a count that is not positive keeps the existing SkillClasses.
        count = pkt.ReadInt32();
        if (count > 0)
        {
            inst.SkillClasses = new int[count];
            for (int i = 0; i < count; i++)
            {
                int Class = pkt.ReadInt32();
                inst.SkillClasses[i] = Class;
            }
        }
        return inst;
    }

    /// <summary>
    /// Requests a new equipment instance, sending three ints in equipID, tribeID, roleInstID order.
    /// Like the other state-changing requests here, it returns without sending if either the
    /// connection check or the own-tribe check fails.
    /// </summary>
    public void SubmitCreateEquip (int equipID, int tribeID, int roleInstID){
        if (!CheckGameServerConnect())
            return ;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_CREATE_EQUIPINST ); //要求遞IDL
        pkt_rq.Write (equipID);
	    pkt_rq.Write (tribeID);
	    pkt_rq.Write (roleInstID);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }

    /// <summary>
    /// The reply carries the new instance ID and then one equip record, which ParseEquipPackage
    /// caches and announces. This handler raises no event of its own.
    /// </summary>
    void OnParseCreateEquip (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
        int instID = pkt.ReadInt32();

        ParseEquipPackage(instID, ref pkt);      
    }

    /// <summary>
    /// Fetches one equipment record by ID; there is no own-tribe check.
    /// </summary>
    public void SubmitGetEquipbyID (int equipID){
        if (!CheckGameServerConnect())
            return ;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_GET_EQUIPINST_BY_INSTID ); //要求遞IDL
        pkt_rq.Write (equipID);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }

    void OnParseGetEquipByID (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
        int instID = pkt.ReadInt32();

        ParseEquipPackage(instID, ref pkt); 
    }

    /// <summary>
    /// Decodes six ints in a fixed order (proto, tribe, type, state, grade, owning role) into the
    /// cached EquipInst for inst_id, or into a new one. It then passes the instance to EquipInfo
    /// and raises OnGetEquipInstData. It is called both for standalone equip replies and for each
    /// nested entry of a role record, so it must keep reading exactly six ints or ParseRolePackage
    /// falls out of step with the packet.
    /// </summary>
    void ParseEquipPackage (int inst_id, ref MxNetwork.MxNwkPacket pkt){
        CroodsLibs.EquipInst inst = CroodsLibs.EquipInfo.Instance.GetEquipInst(inst_id);
        if(inst == null){
            inst = new CroodsLibs.EquipInst();
            inst.ID = inst_id;
        }
		
        inst.IsLocal = false;	
        inst.ProtoID = pkt.ReadInt32();
        inst.TribeInstID = pkt.ReadInt32();
        inst.Type = pkt.ReadInt32();
        inst.State = pkt.ReadInt32();
        inst.Grade = pkt.ReadInt32();
        inst.RoleInstID = pkt.ReadInt32();

        // The cache update runs before subscribers are notified.
        CroodsLibs.EquipInfo.Instance.UpdateEquipInst(inst);
        if(OnGetEquipInstData != null)
            OnGetEquipInstData(inst);
    }

    /// <summary>
    /// Asks the server to add a child tribe, writing tribeID first and then childID.
    /// OnParseCreateChildTribe relies on that order.
    /// </summary>
    public void SubmitCreateChildTribe (int tribeID, int childID){
        if (!CheckGameServerConnect())
            return ;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_ADD_NEWCHILDTRIBE ); //要求遞IDL
        pkt_rq.Write (tribeID);
	    pkt_rq.Write (childID);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }

    /// <summary>
    /// A positive instance ID means a tribe record follows, which ParseTribePackage decodes. Zero
    /// or a negative ID ends handling with no further reads and no event.
    /// </summary>
    void OnParseCreateChildTribe (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
        int instID = pkt.ReadInt32();

        if(instID > 0) {
            CroodsLibs.TribeInst inst = ParseTribePackage(instID, ref pkt);
            // Reads the first int of the original request, which SubmitCreateChildTribe wrote as
            // tribeID, so the event pairs that ID with the decoded instance.
            int tribeInstID = pkt_rq.ReadInt32();
            if (OnAddNewTribeData != null)
                OnAddNewTribeData(tribeInstID, inst);        
        }  
    }

    /// <summary>
    /// Cancels a building by instance ID. The requests from here on share the same guard order
    /// (connection first, then own tribe) and the same send on HandleChannel.
    /// </summary>
    public void SubmitCancelBuilding (int buildingInst){
        if (!CheckGameServerConnect())
            return ;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_CANCEL_BUILDING ); //要求遞IDL
        pkt_rq.Write (buildingInst);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }

    void OnParseCancelBuilding (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
        // The reply is a single flag byte; nothing else is read, stored or raised.
        bool instID = B2bool( pkt.ReadUInt8());
    }

    /// <summary>
    /// Asks for a building to finish at once; its instance ID is the only payload.
    /// </summary>
    public void SubmitBuildingFinishNow (int buildingInst){
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_FINISH_BUILDINGIMMEDIATELY ); //要求遞IDL
        pkt_rq.Write (buildingInst);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }

    void OnParseBuildingFinishNow (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
    }

    /// <summary>
    /// Swaps the positions of two buildings, sending both IDs in argument order.
    /// </summary>
    public void SubmitBuildingSwap (int buildingInst1, int buildingInst2){
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_EXCHANGE_BUILDINGPOSITION ); //要求遞IDL
        pkt_rq.Write (buildingInst1);
	    pkt_rq.Write (buildingInst2);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }

    void OnParseBuildingSwap (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
    }

    /// <summary>
    /// Starts a building upgrade. isUseResource goes through bool2B before it is written, matching
    /// the one-byte flags that B2bool reads from replies.
    /// </summary>
    public void SubmitBuildingUpgrade (int buildingInst, bool isUseResource){
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_START_BUILDINGUPGRADE ); //要求遞IDL
        pkt_rq.Write (buildingInst);
	    pkt_rq.Write (bool2B(isUseResource));

        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }

    void OnParseBuildingUpgrade (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
    }

    /// <summary>
    /// Finishes a building upgrade at once; only the building ID is sent.
    /// </summary>
    public void SubmitBuildingUpgradeFinNow (int buildingInst){

        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_FINISH_BUILDINGUPGRADING ); //要求遞IDL
        pkt_rq.Write (buildingInst);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }

    void OnParseBuildingUpgradeFinNow (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
    }

    /// <summary>
    /// Changes a building's makeup, sending two ints: building ID, then makeupID.
    /// </summary>
    public void SubmitBuildingChangeMakeup (int buildingInst, int makeupID){
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_CHANGE_BUILDINGMAKEUP ); //要求遞IDL
        pkt_rq.Write (buildingInst);
	    pkt_rq.Write (makeupID);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }

    void OnParseBuildingChangeMakeup (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
    }

    /// <summary>
    /// Starts an avatar upgrade using the same layout as SubmitBuildingUpgrade: an ID, then a flag
    /// converted by bool2B.
    /// </summary>
    public void SubmitAvatarStartUp (int avaInstID, bool isUseResource){
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_START_AVATARUPGRADINGBYTIME ); //要求遞IDL
        pkt_rq.Write (avaInstID);
	    pkt_rq.Write (bool2B(isUseResource));
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }

    void OnParseAvatarStartUp (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
    }

    /// <summary>
    /// Sends the avatar ID, then the skill ID, then the resource flag converted by bool2B.
    /// </summary>
    public void SubmitAvatarInstEvolutionSkill(int AvatarInstID, int SkillID, bool UseRes)
    {
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket pkt_rq = new MxNetwork.MxNwkPacket(MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID((uint)NetProtocol.EVENT_MGS_DO_AVATARINST_EVOLUTIONSKILL); //要求遞IDL
        pkt_rq.Write(AvatarInstID);
        pkt_rq.Write(SkillID);
        pkt_rq.Write(bool2B(UseRes));
        MxNetwork.MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt_rq);
    }

    void OnParseAvatarInstEvolutionSkill(MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq)
    {
    }



    /// <summary>
    /// Finishes an avatar upgrade at once; the request carries only the avatar instance ID.
    /// </summary>
    public void SubmitAvatarUpFinNow (int avaInstID){
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_FINISH_AVATARUPGRADINGIMMEDIATELY ); //要求遞IDL
        pkt_rq.Write (avaInstID);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }

    void OnParseAvatarUpFinNow (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
        // The reply is one flag byte, read through B2bool.
        bool instID = B2bool(pkt.ReadUInt8());
    }

	//=========================================================================================
    //equip
    public void SubmitEquipUp (int equipID, bool isUseResource){
        // Starts an equipment upgrade, sending equipID and then the resource flag. Its handler
        // reads back a single flag byte.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_START_EQUIPUPGRADE ); //要求遞IDL
        pkt_rq.Write (equipID);
	    pkt_rq.Write (bool2B(isUseResource));
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }

    void OnParseEquipUp (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
        bool instID = B2bool( pkt.ReadUInt8());
    }

    /// <summary>
    /// Same layout as SubmitEquipUp, with the evolution protocol ID.
    /// </summary>
    public void SubmitEquipEvolution (int equipID, bool isUseResource){
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_START_EQUIPEVOLUTION ); //要求遞IDL
        pkt_rq.Write (equipID);
	    pkt_rq.Write (bool2B(isUseResource));
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }

    void OnParseEquipEvolution (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
        bool instID = B2bool( pkt.ReadUInt8());
    }

	//=========================================================================================
	//production
    public void SubmitAddEXPStarSoulDiamond (int tribeInstID, int count, CroodsLibs.LocalData.ProductType type){
        // Adds count of the product chosen by type to a tribe. type is narrowed to a single byte,
        // so a ProductType value above 255 would be cut short by the cast.
        // OnParseAddEXPStarSoulDiamond reads it back with ReadUInt8.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_ADD_TRIBEEXP_OR_STAR_HUNPO_DIAMOND ); //要求遞IDL
        pkt_rq.Write (tribeInstID);
	    pkt_rq.Write (count);
        pkt_rq.Write ((byte)type);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    /// <summary>
    /// Re-reads the original request in the order it was written (tribe, count, one-byte type)
    /// because the reply's layout depends on type. For TribeExp the reply is read as a flag byte
    /// plus an avatar instance ID; for any other type it is read as the flag byte only.
    /// </summary>
    void OnParseAddEXPStarSoulDiamond (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
        int tribeInstID = pkt_rq.ReadInt32();
	    int count = pkt_rq.ReadInt32();
        int type  = pkt_rq.ReadUInt8();
		bool ret;

		// Stays -1 unless the type is TribeExp, because only that branch reads an avatar ID.
		int avaInsID = -1;
		if(type == (int)CroodsLibs.LocalData.ProductType.TribeExp) {
            ret = B2bool( pkt.ReadUInt8());
			avaInsID = pkt.ReadInt32();
        } else {
        	ret = B2bool( pkt.ReadUInt8());
		}
    }

	//=========================================================================================
	//added for harvest
    public void SubmitTribeAddStorage(int tribeInstID, int productID, int count)
    {
        // Adds count units of productID to a tribe's storage, sending three ints in tribe,
        // product, count order.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_ADD_TRIBESTORAGE ); //要求遞IDL
        pkt_rq.Write (tribeInstID);
	    pkt_rq.Write (productID);
		pkt_rq.Write (count);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    void OnParseTribeAddStorage (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
        // The reply is one int, read into storageID.
        int storageID = pkt.ReadInt32();
    }

	//=========================================================================================
    public void SubmitTribeAddMoney (int tribeInstID, int count)
    {
        // Adds money to a tribe: the tribe ID, then the amount.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_ADD_TRIBEMONEY ); //要求遞IDL
        pkt_rq.Write (tribeInstID);
	    pkt_rq.Write (count);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    void OnParseTribeAddMoney (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
        // The reply is read as a single int.
        int ret = pkt.ReadInt32();
    }

	//=========================================================================================
    public void SubmitTribeAddWoods (int tribeInstID, int count)
    {
        // Same layout as SubmitTribeAddMoney, with the wood protocol ID.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_ADD_TRIBEWOODS ); //要求遞IDL
        pkt_rq.Write (tribeInstID);
	    pkt_rq.Write (count);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    void OnParseTribeAddWoods (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
        int ret = pkt.ReadInt32();
    }

    //=========================================================================================
    public void SubmitBuildingInstUpgradeByDiamond(int BuildingInstID)
    {
        // Upgrades a building using diamonds. Unlike SubmitBuildingUpgrade, only the building ID
        // is sent and there is no resource flag.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket pkt_rq = new MxNetwork.MxNwkPacket(MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID((uint)NetProtocol.EVENT_MGS_DO_BUILDINGINST_UPGRADEBYDIAMOND); //要求遞IDL
        pkt_rq.Write(BuildingInstID);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    void OnParseBuildingInstUpgradeByDiamond(MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq)
    {
        bool instID = B2bool(pkt.ReadUInt8());
    }

    //=========================================================================================
    public void SubmitBuildingAddStorage (int BuildingInstID, int productID, int count)
    {
        // Adds count units of productID to one building's storage, sending three ints in building,
        // product, count order.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_ADD_BUILDINGINSTSTORAGE ); //要求遞IDL
        pkt_rq.Write (BuildingInstID);
	    pkt_rq.Write (productID);
	    pkt_rq.Write (count);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    void OnParseBuildingAddStorage (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
        int instID = pkt.ReadInt32();
    }

    //=========================================================================================
    public void SubmitBuildingChangeState (int BuildingInstID, CroodsLibs.BuildingInstState bstate)
    {
        // The BuildingInstState value goes out as an int, unlike ProductType in
        // SubmitAddEXPStarSoulDiamond, which is narrowed to a byte.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_CHANGE_BUILDINGINSTSTATE ); //要求遞IDL
        pkt_rq.Write (BuildingInstID);
	    pkt_rq.Write ((int)bstate);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    void OnParseBuildingChangeState (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
        bool instID = B2bool(pkt.ReadUInt8());
    }

    //=========================================================================================
    public void SubmitBuildingChangeFrighter (int BuildingInstID, int avatarInstID)
    {
        // Sends the building ID first, then the avatar instance ID to bind to it.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_CHANGE_BUILDINGINST_BINDFIGHTERID ); //要求遞IDL
        pkt_rq.Write (BuildingInstID);
	    pkt_rq.Write (avatarInstID);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    void OnParseBuildingChangeFrighter (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
        bool instID = B2bool(pkt.ReadUInt8());
    }

	//=========================================================================================
    public void SubmitFarmSeeding (int BuildingInstID, int productID)
    {
        // Seeds a farm building with productID, sending the building ID first.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_SEEDING_FARMINST ); //要求遞IDL
        pkt_rq.Write (BuildingInstID);
	    pkt_rq.Write (productID);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    void OnParseFarmSeeding (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
    }

	//=========================================================================================
    public void SubmitFarmChangeState (int BuildingInstID, CroodsLibs.FarmBlockState stateValue)
    {
        // The FarmBlockState value is written as an int after the building ID.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_CHANGE_FARMINSTSTATE ); //要求遞IDL
        pkt_rq.Write (BuildingInstID);
	    pkt_rq.Write ((int)stateValue);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    void OnParseFarmChangeState (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
    }

	//=========================================================================================
    public void SubmitFarmGrowUpNow (int FarmInstID)
    {
        // Finishes a farm's growth at once; only the farm instance ID is sent.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_FINISH_FARMINST_GROWNUPIMMEDIATELY ); //要求遞IDL
        pkt_rq.Write (FarmInstID);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    void OnParseFarmGrowUpNow (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
    }

	//=========================================================================================
    public void SubmitBuildingChangeProductID (int buildingInstID, int productID)
    {
        // Switches a building's product, sending the building ID and then productID.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_CHANGE_BUILDINGINST_PRODUCTID ); //要求遞IDL
        pkt_rq.Write (buildingInstID);
	    pkt_rq.Write (productID);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    void OnParseBuildingChangeProductID (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
    }

	//=========================================================================================
    public void SubmitBuildingAddProductSlot (int buildingInstID, int productID, bool UseRes)
    {
        // Adds a product slot, sending the building ID, the product ID and a flag converted by
        // bool2B.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_ADD_BUILDINGINST_PRODUCTSLOT ); //要求遞IDL
        pkt_rq.Write (buildingInstID);
	    pkt_rq.Write (productID);
        pkt_rq.Write (bool2B(UseRes));
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    void OnParseBuildingAddProductSlot (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
    }

	//=========================================================================================
    public void SubmitBuildingAddWarriorSlot (int buildingInstID, int avatarInstID, int Count, bool UseRes)
    {
        // Sends four fields in order: building ID, avatar ID, Count, then the resource flag.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_ADD_BUILDINGINST_WARRIORSLOT ); //要求遞IDL
        pkt_rq.Write (buildingInstID);
	    pkt_rq.Write (avatarInstID);
        pkt_rq.Write (Count);
        pkt_rq.Write (bool2B(UseRes));
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    void OnParseBuildingAddWarriorSlot (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
    }

	//=========================================================================================
    public void SubmitBuildingStartWorking (int buildingInstID, bool isContinous)
    {
        // Starts production, sending the building ID and then isContinous as a flag converted by
        // bool2B.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_START_BUILDINGINST_PRODUCE ); //要求遞IDL
        pkt_rq.Write (buildingInstID);
	    pkt_rq.Write (bool2B(isContinous));
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    void OnParseBuildingStartWorking (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
    }

	//=========================================================================================
    public void SubmitBuildingFinishWork (int buildingInstID, bool useDiamond)
    {
        // Finishes production, sending the building ID and then the useDiamond flag converted by
        // bool2B.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_FINISH_BUILDINGINST_PRODUCE ); //要求遞IDL
        pkt_rq.Write (buildingInstID);
	    pkt_rq.Write (bool2B(useDiamond));
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    void OnParseBuildingFinishWork (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
    }

	//=========================================================================================
    public void SubmitBuildingTryMine (int buildingInstID)
    {
        // Sends only the building ID with the mine-production request.
        if (!CheckGameServerConnect())
            return;

        if (!Common.Instance.CheckCurrentMyTribe())
            return;

        MxNetwork.MxNwkPacket        pkt_rq = new MxNetwork.MxNwkPacket (MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID ( (uint)NetProtocol.EVENT_MGS_TRY_BUILDINGINST_PRODUCEWITHMINE ); //要求遞IDL
        pkt_rq.Write (buildingInstID);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest (m_connect_game_server_info.HandleChannel, pkt_rq);
    }
    void OnParseBuildingTryMine (MxNetwork.MxNwkPacket pkt, MxNetwork.MxNwkPacket pkt_rq){
    }

    /// <summary>
    /// Fetches one storage instance by ID. Like the other fetch requests, it checks only the
    /// connection and not the own-tribe rule.
    /// </summary>
    public void SubmitGetStorageInstByID(int StoreInstID)
    {
        if (!CheckGameServerConnect())
            return;
        MxNetwork.MxNwkPacket pkt_rq = new MxNetwork.MxNwkPacket(MxNetwork.MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt_rq.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_STORAGEINST_BY_INSTID); //要求遞IDL
        pkt_rq.Write(StoreInstID);
        MxNetwork.MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt_rq);
    }
}
