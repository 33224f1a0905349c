/*
 * A timed melee state whose length shrinks with attack speed. FixedUpdate fires OnHit once,
 * partway through the state, and returns the state machine to its main state when the duration
 * ends. Subclasses can override OnHit.
 */
using EntityStates;
using EntityStates.Engi.EngiWeapon;
using R2API;
using RoR2;
using RoR2.Audio;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;

namespace PlayerMithrix
{
    // A slow swing: at its hit, a blow lands in front of Mithrix and strikes every enemy within reach of it.
    public class MithrixMeleeAttack : BaseState
    {
        protected float baseDuration = 1.5f;
        protected float hitFraction = 0.5f;
        protected float reach = 4f;
        protected float coefficient = 1f;
        private float duration;
        private bool hasHit;

        public override void OnEnter()
        {
            base.OnEnter();
            // For example, the 1.5 s base at attack speed 1.5 gives 1 s, so the hit comes at 0.5
            // s.
            duration = baseDuration / attackSpeedStat;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!hasHit && fixedAge >= duration * hitFraction)
            {
                // The flag is set before OnHit so the blow fires only once per entry.
                hasHit = true;
                OnHit();
            }
            if (fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        protected virtual void OnHit()
        {
            if (isAuthority)
            {
                // The sphere is centred reach ahead with radius reach, so it covers from the body
                // out to twice reach.
                new BlastAttack
                {
                    attacker = gameObject,
                    teamIndex = GetTeam(),
                    position = transform.position + characterDirection.forward * reach,
                    radius = reach,
                    baseDamage = damageStat * coefficient
                }.Fire();
            }
        }
    }
}
