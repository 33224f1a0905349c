using PlayerMithrix;
using RoR2;
using System;

namespace EntityStates.Mithrix
{
	// The primary: Mithrix's melee attack, whose blow also restores Lunar Shards.
	public class LunarSledge : MithrixMeleeAttack
	{
		public static float damageCoefficient = 3f;
		public static int shardsToCharge = 3;

		public LunarSledge()
		{
			coefficient = damageCoefficient;
		}

		protected override void OnHit()
		{
			base.OnHit();
			GenericSkill shards = skillLocator.secondary;
			shards.stock = Math.Min(shards.stock + shardsToCharge, shards.maxStock);
		}
	}
}
