using UnityEngine;
using CroodsLibs;

/// <summary>
/// Base for farm plot states; every hook does nothing unless overridden. Execute runs once a second
/// from FarmBlock. Entering a state redraws the plot, and the states after the weeds mirror
/// themselves into the FarmInst (the inst's own actions usually have done so already).
/// </summary>
public class FarmState
{
	public virtual void Enter(FarmBlock block)
	{
	}

	public virtual void Execute(FarmBlock block, float deltatime)
	{
	}

	public virtual void Exit(FarmBlock block)
	{
	}
}

/// <summary>
/// Overgrown with weeds until cleared.
/// </summary>
public class FarmPreState : FarmState
{
	public static readonly FarmPreState Instance = new FarmPreState();

	public override void Enter(FarmBlock block)
	{
		block.UpdateFarmPlants();
	}
}

/// <summary>
/// Bare soil waiting for a seed. The soil just harvested shows for one tick, then plain soil.
/// </summary>
public class FarmWaitingState : FarmState
{
	public static readonly FarmWaitingState Instance = new FarmWaitingState();

	public override void Enter(FarmBlock block)
	{
		block.ChangeState(FarmBlockState.Waiting);
		block.CurGrowingStage = 0;
		block.UpdateFarmPlants();
	}

	public override void Execute(FarmBlock block, float deltatime)
	{
		block.UpdateFarmPlants();
	}
}

/// <summary>
/// Grows through stages 1..MaxGrowingStage over MaxGrowingTime of wall-clock time, then is grown up.
/// </summary>
public class FarmGrowingState : FarmState
{
	public static readonly FarmGrowingState Instance = new FarmGrowingState();

	public override void Enter(FarmBlock block)
	{
		block.ChangeState(FarmBlockState.Growing);
		block.CurGrowingStage = GetStage(block);
		block.UpdateFarmPlants();
	}

	public override void Execute(FarmBlock block, float deltatime)
	{
		if (block.CurGrowingTime >= block.MaxGrowingTime)
		{
			block.GrowUp();
			return;
		}

		int stage = GetStage(block);
		if (stage != block.CurGrowingStage)
		{
			block.CurGrowingStage = stage;
			block.UpdateFarmPlants();
		}
	}

	// Example: MaxGrowingStage 2 gives stage 1 in the first half of the time and 2 in the second.
	int GetStage(FarmBlock block)
	{
		int stage = 1 + Mathf.FloorToInt(block.CurGrowingTime / block.MaxGrowingTime * block.MaxGrowingStage);
		return (int)Mathf.Clamp(stage, 1, block.MaxGrowingStage);
	}
}

/// <summary>
/// Ripe and waiting to be gathered.
/// </summary>
public class FarmGrowUpState : FarmState
{
	public static readonly FarmGrowUpState Instance = new FarmGrowUpState();

	public override void Enter(FarmBlock block)
	{
		block.ChangeState(FarmBlockState.GrowUp);
		block.UpdateFarmPlants();
	}
}
