/*
 * Declares a tab content type that adds no members to UITabContentBase.
 */
using UnityEngine;

public class UIHomeFuncBase : UITabContentBase {

}
