/*
 * Healing variant: it adds the caster to the explosion candidates and sorts them by CurHP/MaxHP
 * ascending before the base cap, so the most injured are chosen first.
 */
using UnityEngine;
using System.Collections.Generic;

// 命中的可能不是敌人
public class BulletHeal : Bullet 
{
	protected override List<GameBehaviour> TryCanHitTargets(List<GameBehaviour> target_list )
	{
		if( OwnerSkill != null && OwnerSkill.OwnerAvatar != null )
		{
			target_list.Add( OwnerSkill.OwnerAvatar ); // 施放者自身也在目标中
		}
		
		// 优先命中血量比例低的
		target_list.Sort( CompareHPASC );
		return base.TryCanHitTargets( target_list );
	}
	
	private int CompareHPASC( GameBehaviour target0, GameBehaviour target1 )
	{
		// Example: 30/100 (0.3) sorts before 80/100 (0.8).
		float x = target0.CurHP / target0.MaxHP;
		float y = target1.CurHP / target1.MaxHP;
		
		return x.CompareTo( y );
	}
	
}
