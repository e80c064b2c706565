/*
 * Lists the three play modes a battle client can run in, per the inline notes.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public enum BattlePlayMode
{
    Normal,             ///<***当前客户端正常UI显示，可以操作***
    AutoPilot,         ///<***当前客户端正常UI显示，只是不操作***
    Replay,        ///<***当前客户端显示简化的UI，回放当状态。***
}
