using PlayerMithrix;
using RoR2.Projectile;
using UnityEngine;

namespace EntityStates.Mithrix
{
	// A spread of the tracking wisps the plug-in prepares, fanned out around the aim.
	public class FireShotgun : BaseState
	{
		public static float damageCoefficient = 1f;
		public static int pelletCount = 5;
		public static float spreadAngle = 10f;
		public static float baseDuration = 0.5f;
		private float duration;

		public override void OnEnter()
		{
			base.OnEnter();
			// Attack speed shortens the state: 0.5 s at attack speed 1, 0.25 s at 2.
			duration = baseDuration / attackSpeedStat;
			Ray aimRay = GetAimRay();
			if (isAuthority)
			{
				for (int i = 0; i < pelletCount; i++)
				{
					// Pellet i turns (i − 2) × 10° about world up, so the five span −20° to +20°
					// around the aim.
					Vector3 direction = Quaternion.AngleAxis((i - (pelletCount - 1) / 2f) * spreadAngle, Vector3.up) * aimRay.direction;
					ProjectileManager.instance.FireProjectile(new FireProjectileInfo
					{
						projectilePrefab = MithrixPlugin.wispPrefab,
						position = aimRay.origin,
						rotation = Quaternion.LookRotation(direction),
						owner = gameObject,
						damage = damageStat * damageCoefficient
					});
				}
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
