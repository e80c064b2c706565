/*
 * Ignores clicks at home; otherwise behaves like its base mine.
 */
using UnityEngine;
using CroodsLibs;

public class BuildingMineWoods : BuildingMine
{
    #region Overrides
    protected override void OnClickInHome()
    {
    }
    #endregion
}
