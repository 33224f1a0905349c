// Stand-in for Risk of Rain 2, the game (RoR2, RoR2.Skills, RoR2.Projectile, RoR2.UI, EntityStates), plain: its components hold
// their values as fields, and the prefabs that Resources.Load names are built here with the parts the plug-in touches.
// No physics, rendering, sound or networking: the world is flat ground at height 0, bodies stay at level 1,
// and a projectile is kept as it was fired.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using KinematicCharacterController;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;

namespace RoR2
{
	public class CharacterBody : MonoBehaviour
	{
		[Flags]
		public enum BodyFlags { None = 0, ImmuneToExecutes = 1 }

		public BodyFlags bodyFlags;
		public Texture portraitIcon;
		public Transform aimOriginTransform;
		public HullClassification hullClassification;
		public string baseNameToken, subtitleNameToken;
		public GameObject crosshairPrefab, preferredPodPrefab;
		public AnimationCurve spreadBloomCurve;
		public float spreadBloomDecayTime, baseJumpPower, baseMoveSpeed, levelMoveSpeed, sprintingSpeedMultiplier;
		public float baseMaxHealth, levelMaxHealth, baseRegen, levelRegen, baseDamage, levelDamage, baseArmor, levelArmor, baseAttackSpeed, baseCrit;
		readonly List<BuffIndex> buffs = new List<BuffIndex>();

		/// <summary>
		/// Only the base values are returned. The game adds the per-level values and the effects of
		/// items and buffs; here level, items and every buff but the armor one are left out.
		/// </summary>
		public float damage => baseDamage;
		public float attackSpeed => baseAttackSpeed;
		public float moveSpeed => baseMoveSpeed;
		public float armor => baseArmor + (HasBuff(BuffIndex.ArmorBoost) ? 200f : 0f);

		// Nothing aims here: the crosshair's bloom is not kept.
		public void SetSpreadBloom(float value, bool canOnlyIncreaseBloom) { }

		public void AddBuff(BuffIndex buffType) => buffs.Add(buffType);
		public void RemoveBuff(BuffIndex buffType) => buffs.Remove(buffType);
		public bool HasBuff(BuffIndex buffType) => buffs.Contains(buffType);
	}

	public enum BuffIndex { ArmorBoost, HiddenInvincibility }

	public enum HullClassification { Human, Golem }

	public enum TeamIndex { None, Player, Monster }

	public class TeamComponent : MonoBehaviour
	{
		internal static readonly List<TeamComponent> live = new List<TeamComponent>();
		public TeamIndex teamIndex;

		void Awake() => live.Add(this);
	}

	public class HealthComponent : MonoBehaviour
	{
		public float health;

		public CharacterBody body => GetComponent<CharacterBody>();

		void Awake() => health = body.baseMaxHealth;

		// Armor lowers the damage taken; the invincible take none.
		public void TakeDamage(DamageInfo damageInfo)
		{
			// Health can fall below zero here and nothing dies, whereas the game kills a body
			// whose health runs out.
			if (!body.HasBuff(BuffIndex.HiddenInvincibility)) health -= damageInfo.damage * 100f / (100f + body.armor);
		}
	}

	public class DamageInfo
	{
		public GameObject attacker;
		public float damage;
	}

	// Hits every body of another team within the radius.
	public class BlastAttack
	{
		public GameObject attacker;
		public TeamIndex teamIndex;
		public Vector3 position;
		public float radius, baseDamage;

		public void Fire()
		{
			// Each body of another team whose position lies within the radius takes the whole
			// baseDamage. The game looks for hurtbox colliders in the sphere instead.
			foreach (var team in TeamComponent.live.Where(t => t && t.teamIndex != teamIndex && (t.transform.position - position).magnitude <= radius).ToArray())
				team.GetComponent<HealthComponent>()?.TakeDamage(new DamageInfo { attacker = attacker, damage = baseDamage });
		}
	}

	public class InputBankTest : MonoBehaviour
	{
		public Vector3 aimDirection = Vector3.forward;
		public Vector3 moveVector;
	}

	public class CharacterMotor : MonoBehaviour
	{
		public float mass;
		public Vector3 velocity, rootMotion;

		// Moves its body, never below the ground.
		void FixedUpdate()
		{
			// No gravity acts on velocity here, unlike the game's motor. Only the clamp keeps the
			// body at or above height 0.
			var p = transform.position + velocity * Time.fixedDeltaTime + rootMotion;
			rootMotion = Vector3.zero;
			transform.position = new Vector3(p.x, Math.Max(p.y, 0f), p.z);
		}
	}

	public class CharacterDirection : MonoBehaviour
	{
		public float turnSpeed;
		public Vector3 forward = Vector3.forward;
	}

	public class ModelLocator : MonoBehaviour { public Transform modelTransform, modelBaseTransform; }

	public class SetStateOnHurt : MonoBehaviour { public bool canBeHitStunned, canBeStunned, canBeFrozen; }

	public class Interactor : MonoBehaviour { public float maxInteractionDistance; }

	public class CameraTargetParams : MonoBehaviour { public CharacterCameraParams cameraParams; }

	public class CharacterCameraParams : ScriptableObject { public float pivotVerticalOffset; }

	public class CharacterMaster : MonoBehaviour { public GameObject bodyPrefab; }

	public class ChildLocator : MonoBehaviour
	{
		/// <summary>
		/// This searches the hierarchy by object name. The game's ChildLocator looks the name up in
		/// the pairs of names and transforms it keeps.
		/// </summary>
		public Transform FindChild(string childName) => Find(transform, childName);

		static Transform Find(Transform t, string childName) =>
			t.name == childName ? t : t.children.Select(c => Find(c, childName)).FirstOrDefault(found => found);
	}

	public class CharacterModel : MonoBehaviour
	{
		public RendererInfo[] baseRendererInfos = new RendererInfo[0];
		[SerializeField] SkinnedMeshRenderer mainSkinnedMeshRenderer;

		public struct RendererInfo { }
	}

	public class ModelSkinController : MonoBehaviour { public SkinDef[] skins; }

	public class SkinDef : ScriptableObject
	{
		public string nameToken;
		public Sprite icon;
		public GameObject rootObject;

		public struct GameObjectActivation { }

		public struct MeshReplacement { }
	}

	public class SurvivorDef
	{
		public string name, unlockableName, descriptionToken;
		public Color primaryColor;
		public GameObject bodyPrefab, displayPrefab;
	}

	public class EntityStateMachine : MonoBehaviour
	{
		public string customName;
		public SerializableEntityStateType mainStateType;
		EntityState nextState;

		public EntityState state { get; private set; }

		public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
			gameObject.GetComponentsInChildren<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);

		/// <summary>
		/// The machine starts in mainStateType. The game's machine starts in its initialStateType,
		/// which this stub lacks.
		/// </summary>
		void Awake() => SetState(EntityStateCatalog.InstantiateState(mainStateType));

		public void SetNextState(EntityState newNextState) => nextState = newNextState;

		public void SetNextStateToMain() => nextState = EntityStateCatalog.InstantiateState(mainStateType);

		void FixedUpdate()
		{
			if (nextState != null)
			{
				var next = nextState;
				nextState = null;
				SetState(next);
			}
			state.FixedUpdate();
		}

		void SetState(EntityState newState)
		{
			state?.OnExit();
			state = newState;
			state.outer = this;
			state.OnEnter();
		}
	}

	// The entity states the game knows: its own, and those that R2API registered.
	public static class EntityStateCatalog
	{
		internal static readonly HashSet<Type> added = new HashSet<Type>();

		internal static EntityState InstantiateState(SerializableEntityStateType stateType)
		{
			var type = stateType.stateType;
			if (type.Assembly == typeof(EntityState).Assembly || added.Contains(type)) return (EntityState)Activator.CreateInstance(type);
			Debug.Log($"[Error: RoR2] {type} is not a registered entity state");
			return null;
		}
	}

	public class SkillLocator : MonoBehaviour { public GenericSkill primary, secondary, utility, special; }

	// Its stock is filled from its skill's def when it wakes; it does not recharge here.
	public class GenericSkill : MonoBehaviour
	{
		[SerializeField] SkillFamily _skillFamily;
		public int stock;

		public SkillFamily skillFamily => _skillFamily;
		public SkillDef skillDef { get; private set; }
		/// <summary>
		/// Bonus stocks from items, which the game adds, are not counted.
		/// </summary>
		public int maxStock => skillDef.baseMaxStock;

		void Awake()
		{
			// This always takes the first variant, whereas the game takes the variant the loadout
			// picks.
			skillDef = skillFamily.variants[0].skillDef;
			stock = maxStock;
		}

		// Starts the skill's state on the machine it names, when the stock allows.
		public bool ExecuteIfReady()
		{
			// Only stock is checked. The game also asks whether the machine already has a state
			// waiting and whether its state can be interrupted at the skill's interruptPriority.
			// Here, a second call before the next step replaces the queued state and takes stock
			// again.
			if (stock < skillDef.requiredStock) return false;
			var state = EntityStateCatalog.InstantiateState(skillDef.activationState);
			if (state == null) return false;
			stock -= skillDef.stockToConsume;
			EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName).SetNextState(state);
			return true;
		}
	}

	public static class ViewablesCatalog
	{
		public class Node
		{
			public Node(string name, bool isFolder, Node parent) { }
		}
	}

	public static class Language
	{
		internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

		public static string GetString(string token) => strings.TryGetValue(token, out var text) ? text : token;
	}

	public static class Util
	{
		// No sound here.
		public static uint PlayScaledSound(string soundString, GameObject gameObject, float rate) => 0u;
	}

	// The game builds its catalogs when it starts; here the host asks for it. Each yields the entries mods add.
	public static class BodyCatalog
	{
		public static event Action<List<GameObject>> getAdditionalEntries;

		public static List<GameObject> Init() => GamePrefabs.Entries(getAdditionalEntries);
	}

	public static class ProjectileCatalog
	{
		public static event Action<List<GameObject>> getAdditionalEntries;

		public static List<GameObject> Init() => GamePrefabs.Entries(getAdditionalEntries);
	}

	public static class MasterCatalog
	{
		public static event Action<List<GameObject>> getAdditionalEntries;

		public static List<GameObject> Init() => GamePrefabs.Entries(getAdditionalEntries);
	}

	// The game's prefabs, by the path Resources.Load names: each built once, and inactive, as a prefab is.
	internal static class GamePrefabs
	{
		static readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

		internal static List<GameObject> Entries(Action<List<GameObject>> getAdditionalEntries)
		{
			var list = new List<GameObject>();
			getAdditionalEntries?.Invoke(list);
			return list;
		}

		internal static GameObject Load(string path)
		{
			if (!loaded.TryGetValue(path, out var prefab)) loaded[path] = prefab = Build(path.Substring(path.LastIndexOf('/') + 1));
			return prefab;
		}

		internal static GameObject Prefab(string name) => new GameObject(name) { active = false };

		static GameObject Child(GameObject parent, string name)
		{
			var child = new GameObject(name);
			child.transform.parent = parent.transform;
			return child;
		}

		static GameObject With(GameObject prefab, params Type[] components)
		{
			foreach (var type in components) prefab.AddComponent(type);
			return prefab;
		}

		static CharacterBody Body(GameObject prefab, float health, float moveSpeed)
		{
			var body = prefab.AddComponent<CharacterBody>();
			(body.baseMaxHealth, body.baseMoveSpeed, body.baseDamage, body.baseAttackSpeed, body.baseJumpPower) = (health, moveSpeed, 12f, 1f, 15f);
			With(prefab, typeof(TeamComponent), typeof(HealthComponent), typeof(UnityEngine.Networking.NetworkIdentity));
			prefab.AddComponent<CameraTargetParams>().cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
			return body;
		}

		static GameObject Build(string name)
		{
			var prefab = Prefab(name);
			switch (name)
			{
				case "BrotherBody": Brother(prefab); break;
				case "LoaderBody": Body(prefab, 160f, 7f).sprintingSpeedMultiplier = 1.45f; break;
				case "CrocoBody": Body(prefab, 160f, 7f).preferredPodPrefab = Prefab("CrocoPod"); break;
				case "CommandoBody": Body(prefab, 110f, 7f).spreadBloomCurve = new AnimationCurve(); break;
				case "BrotherMaster": prefab.AddComponent<CharacterMaster>().bodyPrefab = Load("Prefabs/CharacterBodies/BrotherBody"); break;
				case "LoaderCrosshair": prefab.AddComponent<LoaderHookCrosshairController>(); break;
				case "LunarShardProjectile": With(prefab, typeof(ProjectileController), typeof(ProjectileImpactExplosion)); break;
				case "BrotherSunderWave": With(prefab, typeof(ProjectileController), typeof(ProjectileOverlapAttack)); break;
				case "GravekeeperTrackingFireball": prefab.AddComponent<ProjectileController>(); break;
				case "Sawmerang":
					Child(prefab, "SawmerangGhostAnchor");
					With(prefab, typeof(BoxCollider), typeof(ProjectileDotZone), typeof(ProjectileController), typeof(ProjectileOverlapAttack), typeof(BoomerangProjectile));
					break;
				case "GravekeeperTrackingFireballGhost":
					Child(prefab, "Flames").AddComponent<ParticleSystem>();
					Child(prefab, "Light").AddComponent<Light>();
					break;
				case "OmniImpactVFXLightning": break;
				default: return null;
			}
			return prefab;
		}

		// The final boss: a large body with its model (a ChildLocator's Root, an Animator), two state machines and its own skills.
		static void Brother(GameObject prefab)
		{
			var body = Body(prefab, 1000f, 15f);
			body.hullClassification = HullClassification.Golem;
			body.aimOriginTransform = Child(prefab, "AimOrigin").transform;
			body.aimOriginTransform.localPosition = new Vector3(0f, 5f, 0f);
			var modelBase = Child(prefab, "ModelBase");
			var model = With(Child(modelBase, "mdlBrother"), typeof(CharacterModel), typeof(ChildLocator));
			Child(model, "Root");
			var animator = model.AddComponent<Animator>();
			animator.layers = new[] { "Body", "Gesture" };
			animator.stateLengths["ThroneToIdle"] = 3f;
			var modelLocator = prefab.AddComponent<ModelLocator>();
			(modelLocator.modelBaseTransform, modelLocator.modelTransform) = (modelBase.transform, model.transform);
			With(prefab, typeof(InputBankTest), typeof(SetStateOnHurt), typeof(Interactor), typeof(CharacterDirection), typeof(CharacterMotor));
			var capsule = prefab.AddComponent<CapsuleCollider>();
			(capsule.radius, capsule.height) = (2f, 8f);
			prefab.AddComponent<KinematicCharacterMotor>().Capsule = capsule;
			foreach (var machine in new[] { "Body", "Weapon" })
			{
				var stateMachine = prefab.AddComponent<EntityStateMachine>();
				(stateMachine.customName, stateMachine.mainStateType) = (machine, new SerializableEntityStateType(typeof(Idle)));
			}
			With(prefab, typeof(SkillLocator), typeof(GenericSkill), typeof(GenericSkill), typeof(GenericSkill), typeof(GenericSkill));
		}
	}
}

namespace RoR2.Skills
{
	public class SkillDef : ScriptableObject
	{
		public SerializableEntityStateType activationState;
		public string activationStateMachineName;
		public int baseMaxStock, rechargeStock, requiredStock, stockToConsume;
		public float baseRechargeInterval, shootDelay;
		public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, fullRestockOnAssign, isBullets, isCombatSkill, mustKeyPress, noSprint, forceSprintDuringState;
		public InterruptPriority interruptPriority;
		public Sprite icon;
		public string skillDescriptionToken, skillName, skillNameToken;
	}

	public class SkillFamily : ScriptableObject
	{
		public Variant[] variants;

		public struct Variant
		{
			public SkillDef skillDef;
			public string unlockableName;
			public ViewablesCatalog.Node viewableNode;
		}
	}
}

namespace RoR2.Projectile
{
	public class ProjectileController : MonoBehaviour
	{
		public float procCoefficient;
		public string startSound;
		public GameObject ghostPrefab;
	}

	public class ProjectileOverlapAttack : MonoBehaviour
	{
		public float damageCoefficient;
		public GameObject impactEffect;
	}

	public class ProjectileImpactExplosion : MonoBehaviour { public float blastDamageCoefficient; }

	public class ProjectileHealOwnerOnDamageInflicted : MonoBehaviour { public float fractionOfDamage; }

	public class ProjectileDotZone : MonoBehaviour { }

	public class BoomerangProjectile : MonoBehaviour
	{
		public bool canHitWorld;
		public GameObject impactSpark;
		public float travelSpeed;
	}

	public struct FireProjectileInfo
	{
		public GameObject projectilePrefab, owner;
		public Vector3 position;
		public Quaternion rotation;
		public float damage;
	}

	public class ProjectileManager
	{
		public static readonly ProjectileManager instance = new ProjectileManager();

		// Not the game's: each projectile is kept as it was fired, and flies no farther.
		public readonly List<FireProjectileInfo> fired = new List<FireProjectileInfo>();

		public void FireProjectile(FireProjectileInfo fireProjectileInfo) => fired.Add(fireProjectileInfo);
	}
}

namespace RoR2.UI
{
	public class LoaderHookCrosshairController : MonoBehaviour { }
}

namespace EntityStates
{
	public class EntityState
	{
		public EntityStateMachine outer;
		protected float fixedAge;

		protected GameObject gameObject => outer.gameObject;
		protected Transform transform => outer.transform;
		protected CharacterBody characterBody => GetComponent<CharacterBody>();
		protected CharacterMotor characterMotor => GetComponent<CharacterMotor>();
		protected CharacterDirection characterDirection => GetComponent<CharacterDirection>();
		protected InputBankTest inputBank => GetComponent<InputBankTest>();
		protected SkillLocator skillLocator => GetComponent<SkillLocator>();

		protected bool isAuthority => GetComponent<UnityEngine.Networking.NetworkIdentity>().hasAuthority;

		protected T GetComponent<T>() => outer.GetComponent<T>();

		public virtual void OnEnter() { }

		public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;

		public virtual void OnExit() { }

		protected Ray GetAimRay() => new Ray(characterBody.aimOriginTransform.position, inputBank.aimDirection);

		protected TeamIndex GetTeam() => GetComponent<TeamComponent>().teamIndex;
	}

	// Reads the body's stats as it enters.
	public class BaseState : EntityState
	{
		protected float damageStat, attackSpeedStat, moveSpeedStat;

		public override void OnEnter()
		{
			base.OnEnter();
			damageStat = characterBody.damage;
			attackSpeedStat = characterBody.attackSpeed;
			moveSpeedStat = characterBody.moveSpeed;
		}
	}

	public class GenericCharacterMain : BaseState { }

	public class Idle : EntityState { }

	public struct SerializableEntityStateType
	{
		public SerializableEntityStateType(Type stateType) => this.stateType = stateType;

		public Type stateType { get; }
	}

	public enum InterruptPriority { Any, Skill, PrioritySkill }
}

namespace EntityStates.BrotherMonster
{
	public class ThroneSpawnState : BaseState
	{
		public static GameObject spawnEffectPrefab = RoR2.GamePrefabs.Prefab("BrotherThroneSpawnEffect");
		public static string muzzleString = "ThroneSpawnSound";
		public static float duration = 4f;
	}
}

// Namespaces the plug-in names in `using` and nothing else: a namespace reaches another assembly only through a type.
namespace RoR2.CharacterAI { internal static class Namespace { } }
namespace RoR2.Audio { internal static class Namespace { } }
namespace RoR2.Orbs { internal static class Namespace { } }
namespace EntityStates.Engi.EngiWeapon { internal static class Namespace { } }
