/*
 * Holds three inspector values; ExecuteInEditMode also runs it in the editor.
 */
using System;
using UnityEngine;
using static CroodsLibs.LocalData;

[ExecuteInEditMode]
public class CDKeyManager : MonoBehaviour {
  public int CurLines = 0;
  public String FirstChar = "a";
  public int Type = 0;
}
