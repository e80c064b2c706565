/// <summary>
/// 飞行方式
/// </summary>
public enum FlyingStyle
{
    /// <summary>
    /// Values are pinned explicitly, 0 to 2.
    /// </summary>
    Direct = 0,
    Curve = 1,
    Gravity = 2,
}

/// <summary>
/// 地图类型
/// </summary>
public enum MapType
{
    /// <summary>
    /// None is 0, the default of an unset field.
    /// </summary>
    None = 0,
    Task = 1,
    Boat = 2,
    Island = 3,
}

/// <summary>
/// 提醒标记类型
/// </summary>
public enum RemindMarkType
{
    /// <summary>
    /// None is 0, the default of an unset field.
    /// </summary>
    None = 0,
    Avatar = 1,
    Product = 2,
}

/// <summary>
/// 剧情步骤
/// </summary>
public enum StoryStep
{
    /// <summary>
    /// Steps are numbered in progression order from None to Finished.
    /// </summary>
    None = 0,
    Triggered = 1,
    Task = 2,
    Finished = 3,
}

/// <summary>
/// 目标类型
/// </summary>
public enum TargetType
{
    /// <summary>
    /// MySelf is 4, not 3, so the values are distinct bits, but without [Flags] combinations such
    /// as Friend | MySelf have no named member.
    /// </summary>
    None = 0,
    Friend = 1,
    Enemy = 2,
    MySelf = 4,
}

/// <summary>
/// 属性显示数据
/// </summary>
public struct PropertyData
{
    public string Title;
    public string Icon;
    /// <summary>
    /// ShowMax decides whether MaxValue is shown; IsTime marks values that are shown as durations.
    /// </summary>
    public int CurValue;
    public int MaxValue;
    public int UpValue;
    public bool ShowMax;
    public bool IsTime;
}

/// <summary>
/// 商店分类
/// </summary>
public struct StoreCatelog
{
    /// <summary>
    /// Pairs a store type with one integer argument; both default to zero when unset.
    /// </summary>
    public CroodsLibs.LocalData.StoreType MyStoreType;
    public int MyArg;
}
