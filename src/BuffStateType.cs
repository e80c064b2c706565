using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public enum BuffStateType
{
    /// <summary>
    /// None is the default value, meaning no buff is active.
    /// </summary>
    None,       ///无
    Dizzy,  ///眩晕
    Ghost,      ///鬼
    Hard,       ///强化
    Stone,      ///石化
    Thief,          ///小偷
    Shake,///闪躲
}
