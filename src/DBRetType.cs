/// <summary>
/// 服务器返回结果类型
/// </summary>
public enum DBRetType
{
    #region login server

    UserNameExists = 0x65000007,
    /// <summary>
    /// Each member after this one takes the next value in turn, from 0x65000002 upward, so
    /// inserting a member here changes the number of every later one.
    /// </summary>
    UserNameNotExists = 0x65000001,
    PasswordNotRight,
    PhoneIdentifierNotExists,
    AccountNotGM,
    CDKeyExists,
    CDKeyExpired,
    UsedSameTypeCDKey,
    PayMD5NotValid,
    PayOrderSaveToDBError,
    CanNotFinishPurchaseByCode,
    PayOrderCanNotSendToGameServer,

    #endregion login server

    #region game server

    /// <summary>
    /// Game server codes start at 0x64000001 and likewise count up by one per member.
    /// </summary>
    OnlineUserNotExists = 0x64000001,
    UserTribeExists,
    NotExistsTribe,
    NotExistsBuilding,
    NotExistsBuildingInst,
    NotExistsBuildingType,
    TribeGradeNotStandard,
    TribeNotExistsBuildingID,
    MoneyOrDiamondNotEnough,
    ResourceNumNotEnough,
    NotSameTribe,
    NotExistsRoleInst,
    NotExistsRoleID,
    NotExistsBuildingUpGrade,
    NotExistsEquip,
    NotExistsEquipInst,
    NotExistsEquipUpGrade,
    RoleInstGradeNotEnough,
    BuildingInstGradeNotEnouth,
    RolePointNotEnough,
    NotExistsAttriType,
    NotExistsHorse,
    NotExistsHorseInst,
    ExistsFollowTribe,
    GPNotEnough,
    CPNotEnough,
    StarsReward,
    RoleReward,
    NoReward,
    /// <summary>
    /// Set explicitly: NoReward ends at 0x6400001D, so 0x6400001E is skipped and the members below
    /// count on from 0x6400001F.
    /// </summary>
    NotExistsFarmInst = 0x6400001F,
    NotExistsCombatInst,
    NotExistsActionInst,
    NotExistsTaskInst,
    NotExistsMISSIONInst,
    NotExistsOrderInst,
    NotExistsMemoInst,
    NotExistsBoxInst,
    NotExistsIslandInst,
    ExistsUesrPayOrderID,
    NotExistsGiftcard,
    CreateGiftcardFailed,
    /// <summary>
    /// The last value here is 0x6400002B.
    /// </summary>
    TribeUnderAttack,

    #endregion game server
}
