using PlayerMithrix;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace EntityStates.Mithrix
{
	// The special: rise with armor, hang invulnerable while the player aims, then crash down on the point aimed at
	// and send a ring of ground quakes out from it.
	public class CrushingLeap : BaseState
	{
		public static float projectileDamageCoefficient = 2f;
		public static float riseDuration = 0.6f;
		public static float riseSpeed = 30f;
		public static float aimDuration = 1f;
		public static float crashSpeed = 80f;
		public static float maxAimDistance = 300f;
		public static int quakeCount = 8;
		private bool aiming;
		private bool crashing;
		private Vector3 target;

		public override void OnEnter()
		{
			base.OnEnter();
			characterBody.AddBuff(BuffIndex.ArmorBoost);
			// The body rises at 30 units a second for 0.6 s, under the armor buff.
			characterMotor.velocity = Vector3.up * riseSpeed;
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// At 0.6 s the body stops, and the armor buff gives way to invincibility while the
			// player aims.
			if (!aiming && fixedAge >= riseDuration)
			{
				aiming = true;
				characterBody.RemoveBuff(BuffIndex.ArmorBoost);
				characterBody.AddBuff(BuffIndex.HiddenInvincibility);
				characterMotor.velocity = Vector3.zero;
			}
			if (aiming && !crashing && fixedAge >= riseDuration + aimDuration)
			{
				crashing = true;
				// At 1.6 s the target is fixed: where the aim ray hits within 300 units, else the
				// point at height 0 straight below.
				Vector3 below = new Vector3(transform.position.x, 0f, transform.position.z);
				target = Physics.Raycast(GetAimRay(), out RaycastHit hit, maxAimDistance) ? hit.point : below;
			}
			if (crashing)
			{
				Crash();
			}
		}

		private void Crash()
		{
			Vector3 toTarget = target - transform.position;
			// At 80 units a second and a 0.02 s step, the body moves 1.6 units a tick. The last
			// move lands exactly on the target.
			float step = crashSpeed * Time.fixedDeltaTime;
			if (toTarget.magnitude > step)
			{
				characterMotor.rootMotion += toTarget.normalized * step;
				return;
			}
			characterMotor.rootMotion += toTarget;
			crashing = false;
			if (isAuthority)
			{
				for (int i = 0; i < quakeCount; i++)
				{
					// Eight quakes go out 45° apart, starting from the facing direction.
					Vector3 direction = Quaternion.AngleAxis(360f / quakeCount * i, Vector3.up) * characterDirection.forward;
					ProjectileManager.instance.FireProjectile(new FireProjectileInfo
					{
						projectilePrefab = MithrixPlugin.quakePrefab,
						position = target,
						rotation = Quaternion.LookRotation(direction),
						owner = gameObject,
						damage = damageStat * projectileDamageCoefficient
					});
				}
			}
			outer.SetNextStateToMain();
		}

		public override void OnExit()
		{
			// If the state ends early, any buff still on the body is removed here.
			if (characterBody.HasBuff(BuffIndex.ArmorBoost))
			{
				characterBody.RemoveBuff(BuffIndex.ArmorBoost);
			}
			if (characterBody.HasBuff(BuffIndex.HiddenInvincibility))
			{
				characterBody.RemoveBuff(BuffIndex.HiddenInvincibility);
			}
			base.OnExit();
		}
	}
}
