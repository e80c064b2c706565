using UnityEngine;

/// <summary>
/// 单个小地块的坐标结构
/// </summary>
public struct BlockPos
{
    /// <summary>
    /// Integer block-grid indices, not world units.
    /// </summary>
    public int x;
    public int y;

}
