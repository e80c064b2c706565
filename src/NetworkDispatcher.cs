/*
 * Routes server replies to handler methods by protocol event ID. Start fills m_dct_parsers with
 * one handler per event ID and subscribes OnErrorLog to OnError. Judging by
 * OnParseForceToDisconnect, each handler takes two packets. Incoming events are appended to
 * m_list_events by PushEvent under m_lock_list_events, and Update calls DispatchEvent once per
 * frame to process them. Because Unity calls Start before a component's first Update, the handler
 * table is filled before the first dispatch pass. SubmitDisconnectFromGameServer is the outgoing
 * counterpart: it sends a bare offline notice on the stored game-server channel.
 */
using UnityEngine;
using MxNetwork;

public partial class NetworkDispatcher : MonoBehaviour
{
    /// <summary>
    /// NetworkDefine.Init runs before any handler is registered, so whatever mode it sets is in
    /// place before the first event can be dispatched. The group labels below are only for reading.
    /// Each entry pairs one protocol constant with one handler, and one handler may serve several
    /// IDs.
    /// </summary>
    private void Start()
    {
        //设置数据加载模式
        NetworkDefine.Init();
        //data
        m_dct_parsers.Add(NetProtocol.EVENT_MLS_CREATE_ACCOUNT, OnParseCreateAccount);
        // Entries with EVENT_MLS_ and EVENT_MGS_ prefixes share this one table, so both kinds of
        // reply are looked up through the same m_dct_parsers.
        m_dct_parsers.Add(NetProtocol.EVENT_MLS_VALIDATE_NAME_AND_PASSWORD, OnParseValidateNameAndPassword);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_VALIDATE_LOGIN_TOKEN, OnParseValidateLoginToken);
        m_dct_parsers.Add(NetProtocol.EVENT_MLS_VALIDATE_PHONEIDENTIFIER, OnParseValidatePhoneIdentifier);
        m_dct_parsers.Add(NetProtocol.EVENT_MLS_UPDATE_NAME_AND_PASSWOR, OnParseUpdateNameAndPassword);
        // OnParseGetServerVersion is registered here for EVENT_MLS_GET_CURRENT_VERSION and again
        // further down for EVENT_MGS_GET_CURRENT_VERSION. A change to that handler affects replies
        // to both events.
        m_dct_parsers.Add(NetProtocol.EVENT_MLS_GET_CURRENT_VERSION, OnParseGetServerVersion);
        // From here on, most entity kinds come as a create event and a get-by-instance-ID event,
        // and each event has its own handler rather than a shared one.
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CREATE_TRIBE, OnParseCreateTribe);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_TRIBE_BY_TRIBEID, OnParseGetTribeByID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CREATE_BUILDINGINST, OnParseCreateBuilding);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_BUILDINGINST_BY_INSTID, OnParseGetBuildingByID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CREATE_FARMINST, OnParseCreateFarm);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_FARMINST_BY_INSTID, OnParseGetFarmByID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CREATE_ROLEINST, OnParseCreateRole);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_ROLEINST_BY_INSTID, OnParseGetRoleByID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CREATE_EQUIPINST, OnParseCreateEquip);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_EQUIPINST_BY_INSTID, OnParseGetEquipByID);
        //common api
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_ADD_NEWCHILDTRIBE, OnParseCreateChildTribe);
        // Each building action (cancel, finish now, swap position, upgrade, finish upgrade, change
        // makeup) has its own event ID and handler, so adding a new action means adding both a
        // constant and an entry here.
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CANCEL_BUILDING, OnParseCancelBuilding);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_FINISH_BUILDINGIMMEDIATELY, OnParseBuildingFinishNow);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_EXCHANGE_BUILDINGPOSITION, OnParseBuildingSwap);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_START_BUILDINGUPGRADE, OnParseBuildingUpgrade);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_FINISH_BUILDINGUPGRADING, OnParseBuildingUpgradeFinNow);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CHANGE_BUILDINGMAKEUP, OnParseBuildingChangeMakeup);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_START_AVATARUPGRADINGBYTIME, OnParseAvatarStartUp);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_FINISH_AVATARUPGRADINGIMMEDIATELY, OnParseAvatarUpFinNow);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_START_EQUIPUPGRADE, OnParseEquipUp);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_START_EQUIPEVOLUTION, OnParseEquipEvolution);
        // A single event ID covers adding tribe experience, stars, soul and diamonds together. The
        // separate storage, money and wood additions that follow each have their own IDs.
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_ADD_TRIBEEXP_OR_STAR_HUNPO_DIAMOND, OnParseAddEXPStarSoulDiamond);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_ADD_TRIBESTORAGE, OnParseTribeAddStorage);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_ADD_TRIBEMONEY, OnParseTribeAddMoney);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_ADD_TRIBEWOODS, OnParseTribeAddWoods);
        //building api
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_ADD_BUILDINGINSTSTORAGE, OnParseBuildingAddStorage);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CHANGE_BUILDINGINSTSTATE, OnParseBuildingChangeState);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CHANGE_BUILDINGINST_BINDFIGHTERID, OnParseBuildingChangeFrighter);
        //farm api
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_SEEDING_FARMINST, OnParseFarmSeeding);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CHANGE_FARMINSTSTATE, OnParseFarmChangeState);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_FINISH_FARMINST_GROWNUPIMMEDIATELY, OnParseFarmGrowUpNow);
        //produce api
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CHANGE_BUILDINGINST_PRODUCTID, OnParseBuildingChangeProductID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_ADD_BUILDINGINST_PRODUCTSLOT, OnParseBuildingAddProductSlot);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_ADD_BUILDINGINST_WARRIORSLOT, OnParseBuildingAddWarriorSlot);
        // Starting and finishing production are separate events with separate handlers. The
        // all-at-once finish further down, EVENT_MGS_FINISH_BUILDINGINST_FINISHPRODUCEALL, has its
        // own handler as well.
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_START_BUILDINGINST_PRODUCE, OnParseBuildingStartWorking);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_FINISH_BUILDINGINST_PRODUCE, OnParseBuildingFinishWork);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_TRY_BUILDINGINST_PRODUCEWITHMINE, OnParseBuildingTryMine);
        //warehouse api
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_STORAGEINST_BY_INSTID, OnParseGetStorageInstByID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_GATHERSTORAGE_TO_TRIBE, OnParseGatherStorage2Tribe);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_ALLGATHERSTORAGE_TO_TRIBE, OnParseGatherAllStorage2Tribe);
        //purchase api
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_FINISH_GOODS_PURCHASE, OnParseBuyGoods);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_FINISH_GOODS_PURCHASEWITHDIAMOND, OnParseBuyGoodsWithDiamond);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_USE_TRIBE_STORAGEWITHDIAMOND, OnParseUseStorageAndDiamond);
        //pk
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_TRIBE_TO_PK, OnParsePkGetOtherTribe);
        //use building storage
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_USE_BUILDINGINST_STORAGE, OnParseUseBuildingStorage);
        //remove
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_REMOVE_REDUCEITEMPRODUCEQUEUE, OnParseRemoveProductQueue);
        //combat info create
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CREATE_COMBATINST, OnParseCombatInstCreate);
        // Combat instances have create, finish and get events. Finishing a PK combat uses yet
        // other IDs in the memo and task-based entries below.
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_FINISH_COMBATINST, OnParseCombatInstFin);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_COMBATINST, OnParseCombatInstGet);
        //action info
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CREATE_ACTIONINST, OnParseActionInstCreate);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_ACTIONINST, OnParseActionInstGet);
        //tribe name change
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CHANGE_TRIBEINSTNAME, OnParseTribeNameChange);
        //warrior produce count change
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_ADD_AVATARINSTPRODUCEDCOUNT, OnParseWarriorProduceCount);
        //task info
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_FINISH_TASKINST, OnParseTaskInstFin);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_TASKINST, OnParseGetTaskInstByID);
        //mission
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_UPDATE_COMBAT_AVATARINSTS, OnParseCombatSetDefaultWarriors);
        // The mission entries cover creation, lookup, finish-count increases, step changes and
        // reward collection. Clearing the finish count is registered separately below as
        // EVENT_MGS_CLEAR_MISSIONINST_FINISHCOUNT.
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CREATE_MISSIONINST, OnParseMissionInstCreate);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_MISSIONINST, OnParseGetMissionInstByID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_ADD_MISSIONINST_FINISHCOUNT, OnParseMissionAddFinCount);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CHANGE_MISSIONINSTSTEP, OnParseMissionChangeSteps);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_MISSIONINSTREWARD, OnParseMissionGetReward);
        //others
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_DO_FARMINSTWEEDS, OnParseFarmInstWeeds);
        //skill
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_STUDY_AVATARINSTSKILL, OnParseAvatarStudySkill);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_FORGET_AVATARINSTSKILL, OnParseAvatarForgetSkill);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_RESET_AVATARINSTSKILLTREE, OnParseAvatarResetSkillTree);
        //order inst
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CREATE_ORDERINST, OnParseCreateOrderInst);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_ORDERINST_BY_INSTID, OnParseGetOrderByID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_REMOVE_ORDERINST_BY_INSTID, OnParseRemoveOrderByID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CHANGE_ORDERINST_BY_INSTID, OnParseChangeOrderByID);
        //root packet
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_BOXINST_BY_TRIBEINSTID, OnParseGetMyBoxInst);
        // From here the entries are no longer grouped under labels. Box, memo, PK, horse, island,
        // power, rank and order events are mixed together, and each still maps to exactly one
        // handler.
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_BOXINST_BY_BOXINSTID, OnParseGetBoxByID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_BOXINSTREWARD_BY_BOXINSTID, OnParseGetBoxRewardByID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_BOXINSTREWARD_BY_MEMOINFO, OnParseGetBoxRewardByMome);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_LOSTTRIBEIDS_BY_MEMOINFO, OnParseGetLostTribeByMemo);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_OCCUPYTRIBEIDS_BY_MEMOINFO, OnParseGetOccupyTribeByMemo);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_PKTRIBEINST_BY_MEMOINFO, OnParseGetPkTribeInstByMemo);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_CURPKREWARDS_BY_MEMOINFO, OnParseGetCurPkRewardsByMemo);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_FINISH_COMBATPKTRIBE_BY_MEMOINFO, OnParseFinishConbatPkTribeByMemo);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_REFRESHPKTRIBEINST_BY_TASKINSTID, OnParseGetPKTribeInstByTaskID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_FINISH_COMBATPKTRIBE_BY_TASKID_COMBATID, OnParseFinishCombatPkTribeByCombatID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_MEMOINST_BY_MEMOINSTID, OnParseGetMemoInstByID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_CURROOTSPOT_BY_MEMOINSTID, OnParseGetCurRootSpotByID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GO_MEMOINST_FORWARDROOT, OnParseGoMemoInstForward);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_REMOVE_BOXINST_BY_BOXINSTID, OnParseRemoveBoxInstByID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_BOXINST_REFRESHPKTRIBE_BY_BOXINSTID, OnParseGetPkTribeByBoxInstID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_BUY_HORSE_BY_TRIBEINSTID_HORSEID, OnParseBuyHorseByTH);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CHANGE_HORSE_BY_AVATARINSTID_HORSEID, OnParseSetCurHorse);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GATHER_FARMINST_BY_FARMINSTID, OnParseGatherFarmByID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CLEAR_MISSIONINST_FINISHCOUNT, OnParseCleanMissionFinishCount);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CHANGE_TRIBEINST_LORDTRIBE, OnParseChangeTribeInstLordTribe);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GATHER_TRIBEINST_TRIBUTE, OnParseGatherTribeRes);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_FINISH_ORDERINST_ORDER, OnParseFinishOrder);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_DO_TRIBEINST_POPGRADEUP, OnParsePopUpGrade);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_REFRESH_TASKINST_ENERMYTRIBE, OnParseRefreshBindNpcTribe);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_FINISH_TASKINST_COMBATTASKNPC, OnParseFinishNpcTask);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_ADD_MEMOINST_ROOTBOXINSTS, OnParseRebuildAllWayPoint);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_TRIBEINST_POPGRADEREWARDS, OnParseGetPopGradeRewards);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_UP_AVATARINST_UPGRADESKILL, OnParseUpAvatarInstUpgradeSkill);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_FINISH_BUILDINGINST_FINISHPRODUCEALL, OnParseFinishBuildingAllProduce);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_USE_TRIBEINST_WARRIORSTORAGE, OnParseUseWarriorStorage);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_RESET_TASKINST_BOATCOUNT, OnParseResetTaskInstBoatCount);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_START_TASKINST_BOATMODE, OnParseStartTaskInstBoatMode);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GO_TASKINST_FOWARDBOAT, OnParseTaskInstForwardBoat);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_ISLANDINST_BY_INSTID, OnParseGetIslandInstByInstID);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_SUBMIT_ISLANDINST_PRODUCTS, OnParseSubmitIslandProducts);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_ISLANDINST_REWARDS, OnParseGetIslandRewards);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_SEARCH_ISLANDINST_PKTRIBE, OnParseSearchIslandInstPkTribe);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_REFRESH_TRIBEINST_TASKBATTLES, OnParseRefreshTribeInstTaskBattles);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_ADD_TRIBEINST_POWER, OnParseAddTribeInstPower);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_USER_TRIBEINST_POWER_BY_BATTLEAVATAR, OnParseUseTribeInstPowerByBattle);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_COMBATINST_DEFENCEREWARDS, OnParseGetCombatInstDefenceRewards);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_ADD_TRIBEINST_EXPBYTYPE, OnParseAddTribeExpByType);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_RECRUIT_BUILDINGINST_BOSSTOBIND, OnParseRecruitBuingdingBossToBind);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_RECYCLE_BUILDINGINST_BINDBOSS, OnParseRecyleBuldingBindBoss);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_TRIBEINST_IDLISTBYRANK, OnParseGetTribeInstIdListByRank);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_TRIBEINST_CURRANKBYSTAR, OnParseGetTribeInstCurRankByStar);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_DO_BUILDINGINST_UPGRADEBYDIAMOND, OnParseBuildingInstUpgradeByDiamond);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_DO_AVATARINST_EVOLUTIONSKILL, OnParseAvatarInstEvolutionSkill);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_DO_TASKINST_VALIDBOATROOT, OnParseTaskInstValidBoatRoot);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_ISLANDSINST_BYTRIBEINST, OnParseGetIslandInstByTribeInst);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_DO_TASKINST_VALIDBOATPORT, OnParseTaskInstValidBoatPort);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_TASKINST_BYTRIBEINSTANDPROTO, OnParseTaskInstByTribeInstandProto);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_SUBMIT_BOXINST_PRODUCTS, OnParseSubmitBoxInstProducts);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_BOXINST_REWARDS, OnParseGetBoxInstRewards);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_ISLANDINST_BYTRIBEANDPOSITION, OnParseGetIslandInstByTribeAndPos);
        // EVENT_MLS_GET_SERVERLIST_BY_TOKEN sits among EVENT_MGS_ entries. The plain
        // EVENT_MLS_GET_SERVERLIST registered later goes to a different handler,
        // OnParseGetGameServerList.
        m_dct_parsers.Add(NetProtocol.EVENT_MLS_GET_SERVERLIST_BY_TOKEN, OnParseGetServerListByToken);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_RERESH_TRIBEINST_POWERBYTIME, OnParseRefreshTribeInstPowerByTime);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_RERESH_TRIBEINST_CHILDTRIBEPOWERTIME, OnParseRefreshTribeInstChildTribePowerTime);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_SEND_ORDERCOMPLETE, OnParseSendPurchaseOrdercomplete);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CREATE_TRIBEINST_NEWBUILDING, OnParseCreateTribeInstNewBuilding);
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_DO_CHECK_COMBAT_INFO, OnParseCheckCombatInfo);

        // Registers the server's offline notice, so an unrequested disconnect message from the
        // server is handled like any other reply: it shows a warning and resets the connection
        // state.
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_SEND_CLIENTOFFLINE, OnParseForceToDisconnect);

        m_dct_parsers.Add(NetProtocol.EVENT_MGS_TRIBE_USE_GIFTCARD, OnParseTribeUseGiftCard);

        m_dct_parsers.Add(NetProtocol.EVENT_MLS_GET_SERVERLIST, OnParseGetGameServerList);

        m_dct_parsers.Add(NetProtocol.EVENT_MLS_GET_BOARDCAST_MESSAGE_LIST, OnParseGetBoardCastMsgList);

        // This is the second registration that routes to OnParseGetServerVersion, this time under
        // the EVENT_MGS_ constant.
        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_CURRENT_VERSION, OnParseGetServerVersion);

        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_RANK_REWARD, OnParseGetRankReward);

        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_TRIBEINST_INTEGRATED, OnParseGetTribeInstIntegrated);

        m_dct_parsers.Add(NetProtocol.EVENT_MGS_GET_CURRENT_MISSIONINST_LIST, OnParseGetCurrentMissionInstList);

        m_dct_parsers.Add(NetProtocol.EVENT_MGS_TRIBE_FINISH_PK, OnParseTribeFinishPK);

        m_dct_parsers.Add(NetProtocol.EVENT_MGS_CHECK_TRIBE_PK_VALIBLE, OnParseCheckTribePKValiable);

        // Subscribing last means OnErrorLog is attached only after the whole table has been
        // filled. OnDestroy removes this subscription, so it does not outlive the component.
        OnError += OnErrorLog;
    }

    /// <summary>
    /// Neither packet is read. The handler shows the localized text for the "ForceToDisconnect" key
    /// as a warning, then moves CommonNetwork's connection state back to Prepare.
    /// </summary>
    private void OnParseForceToDisconnect(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        // The warning is raised before the state change, so it is started while the connection
        // state still holds its previous value.
        CommonNetwork.Instance.BeginWarning(Localization.Get("ForceToDisconnect"));
        // Setting CurConnectState to Prepare is this handler's only change to connection state. It
        // does not touch m_connect_game_server_info.
        CommonNetwork.Instance.CurConnectState = CommonNetwork.ConnectState.Prepare;
    }

    /// <summary>
    /// 主动提交断开连接协议
    /// </summary>
    public void SubmitDisconnectFromGameServer()
    {
        // m_connect_game_server_info supplies the channel to send on. When it is null the method
        // returns without building a packet, so calling it before any game-server connection is
        // recorded does nothing.
        if (m_connect_game_server_info == null)
        {
            return;
        }
        // The request carries only a packet ID and no body. The event ID alone tells the game
        // server that the client is going offline.
        MxNwkPacket req = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_MESSAGE);
        req.SetPacketID((uint)NetProtocol.EVENT_MGS_OFFLINE_CLIENTSEND_TO_GAMESERVEROFFLINE);
        // The notice is sent on HandleChannel of the stored connection. Nothing here clears
        // m_connect_game_server_info or changes the connection state, so two calls send two
        // notices.
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, req);
    }

	/// <summary>
	/// Unity calls OnDestroy when the component or its GameObject is destroyed. Removing the
	/// handler here balances the subscription made at the end of Start.
	/// </summary>
	void OnDestroy()
    {
        // Removing OnErrorLog keeps OnError from calling back into a destroyed dispatcher.
        OnError -= OnErrorLog;
    }

    /// <summary>
    /// Unity calls Update once per frame. Queued events are therefore handled in frame-sized
    /// batches, and an event pushed during a frame waits for a DispatchEvent call.
    /// </summary>
    void Update()
    {
        // DispatchEvent is the only processing step, so events that PushEvent adds are acted on
        // here and not at push time.
        DispatchEvent();
    }

    /// <summary>
    /// Only appends to the queue; no handler runs inside this method. Any code that reads or clears
    /// m_list_events has to take m_lock_list_events as well, or a push could land while the list is
    /// being walked.
    /// </summary>
    void PushEvent(NetworkEvent evt)
    {
        // The write lock is exclusive, so only one caller at a time can add to the list, and no
        // reader holding the lock can see a half-finished Add.
        m_lock_list_events.EnterWriteLock();
        // Events are appended at the end, so the list keeps the order in which they were pushed.
        m_list_events.Add(evt);
        // The lock is released as soon as the single Add is done, which keeps the time other
        // threads wait on m_lock_list_events short.
        m_lock_list_events.ExitWriteLock();
    }
}
