using PlayerMithrix;
using RoR2.Projectile;
using UnityEngine;

namespace EntityStates.Mithrix
{
	// The secondary: one homing Lunar Shard along the aim, from the stock.
	public class LunarShards : BaseState
	{
		public static float damageCoefficient = 1f;
		public static float baseDuration = 0.2f;
		private float duration;

		public override void OnEnter()
		{
			base.OnEnter();
			// The state lasts 0.2 s at attack speed 1 and 0.1 s at 2.
			duration = baseDuration / attackSpeedStat;
			Ray aimRay = GetAimRay();
			// Only the authority fires; other peers just run the timer.
			if (isAuthority)
			{
				ProjectileManager.instance.FireProjectile(new FireProjectileInfo
				{
					projectilePrefab = MithrixPlugin.shardPrefab,
					position = aimRay.origin,
					rotation = Quaternion.LookRotation(aimRay.direction),
					owner = gameObject,
					damage = damageStat * damageCoefficient
				});
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (fixedAge >= duration)
			{
				outer.SetNextStateToMain();
			}
		}
	}
}
