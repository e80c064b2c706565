/*
 * Declares a buff type that adds nothing to the base Buff behaviour.
 */
using UnityEngine;

public class BuffHeal : Buff
{	
	#region heal

	#endregion
}
