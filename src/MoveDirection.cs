/// <summary>
/// 方块/角色的移动方向
/// </summary>
public enum MoveDirection
{
    /// <summary>
    /// Each direction is its own bit, so a diagonal is a combination such as Left | Up, which is
    /// 0x5.
    /// </summary>
    None = 0, 
    Left = 0x1, 
    Right = 0x2,
    Up = 0x4,
    Down = 0x8,
}
