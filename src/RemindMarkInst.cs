/*
 * Data record holding an ID, a RemindMarkType and a second ID.
 */
using UnityEngine;

public class RemindMarkInst {
  public int ID;
  public RemindMarkType MyType;
  public int TheID;
}
