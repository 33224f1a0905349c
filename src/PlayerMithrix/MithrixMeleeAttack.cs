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
    public class MithrixMeleeAttack : BaseState
    {
    }
}
