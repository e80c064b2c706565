/*
 * Declares a Building subtype whose constructor only forwards to the base constructor.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class BuildSlot : Building
{
	public BuildSlot() : base()
	{
	}
}
