/*
 * Builds a playable survivor from the game's boss body and registers it with R2API. Awake runs the
 * steps in a fixed order. Config values are bound first so that RegisterCharacter can read them.
 * Assets are loaded before the portrait and skill icons are used. Skill state types are registered
 * before the skill definitions that name them. CreateMaster runs last because it points the new
 * master at the body prefab built earlier. All prefabs live in static fields, which the catalog
 * delegates read back later when the game builds its catalogs.
 */
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using RoR2.Skills;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace PlayerMithrix
{
	[BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
	[R2APISubmoduleDependency(new string[]
	{
		"PrefabAPI",
		"SurvivorAPI",
		"LoadoutAPI",
		"LanguageAPI",
		"BuffAPI",
		"EffectAPI"
	})]
	[BepInPlugin(MODUID, "Playable Mithrix", "0.0.1")]
	public class MithrixPlugin : BaseUnityPlugin
	{
		// Plugin GUID passed to BepInPlugin; other plugins can refer to this mod by this string.
		public const string MODUID = "com.dalrivik.PlayableMithrix";

		// Set in Awake so other code in the mod can reach the running plugin.
		internal static MithrixPlugin instance;

		// Primary color shown for the survivor in the character select screen, via the SurvivorDef
		// below.
		private static readonly Color CHAR_COLOR = new Color(0.5f, 1f, 1f);

		// Tint applied to every particle system and light on the healing wisp ghost.
		private static readonly Color HEAL_COLOR = new Color(0.27f, 1f, 0.32f);

		// Body prefab cloned from the boss body; the display, master, skills and catalog entries
		// all refer to it.
		public static GameObject myCharacter;

		public static GameObject characterDisplay;

		// Master prefab created in CreateMaster; it stays null until that step runs.
		public static GameObject doppelganger;

		public static GameObject wispPrefab;

		public static GameObject healWispPrefab;

		public static GameObject healWispGhost;

		public static GameObject shardPrefab;

		public static GameObject quakePrefab;

		public static GameObject mithrixCrosshair;
		// Config entries bound in ReadConfig; RegisterCharacter reads their values once, so an
		// edit only takes effect on the next load.
		private static ConfigEntry<bool> originalSize;
		private static ConfigEntry<float> baseHealth;
		private static ConfigEntry<float> healthGrowth;
		private static ConfigEntry<float> baseArmor;
		private static ConfigEntry<float> baseDamage;
		private static ConfigEntry<float> baseAttackSpeed;
		private static ConfigEntry<float> damageGrowth;
		private static ConfigEntry<float> baseRegen;
		private static ConfigEntry<float> regenGrowth;

		public void Awake()
		{
			instance = this;
			ReadConfig();
			Assets.PopulateAssets();
			RegisterStates();
			RegisterCharacter();
			Skins.RegisterSkins();
			RegisterProjectiles();
			CreateMaster();
		}

		// Config.Bind reads the saved value from the config file, or writes the default given here
		// when the entry is absent. Section names carry numeric prefixes, which sort the sections
		// in the file.
		private void ReadConfig()
        {
			originalSize = Config.Bind(new ConfigDefinition("10 - Misc", "Original Size"), false, new ConfigDescription("Keeps the original size of Mithrix"));
			baseHealth = Config.Bind(new ConfigDefinition("01 - General Settings", "Health"), 110f, new ConfigDescription("Base health"));
			healthGrowth = Config.Bind(new ConfigDefinition("01 - General Settings", "Health growth"), 33f, new ConfigDescription("Health per level"));
			baseArmor = Config.Bind(new ConfigDefinition("01 - General Settings", "Armor"), 20f, new ConfigDescription("Base armor"));
			baseDamage = Config.Bind(new ConfigDefinition("01 - General Settings", "Damage"), 15f, new ConfigDescription("Base damage"));
			baseAttackSpeed = Config.Bind(new ConfigDefinition("01 - General Settings", "Attack Speed"), 1f, new ConfigDescription("Base attack speed"));
			damageGrowth = Config.Bind(new ConfigDefinition("01 - General Settings", "Damage growth"), 3f, new ConfigDescription("Damage per level"));
			baseRegen = Config.Bind(new ConfigDefinition("01 - General Settings", "Regen"), 2.5f, new ConfigDescription("Base HP regen"));
			regenGrowth = Config.Bind(new ConfigDefinition("01 - General Settings", "Regen growth"), 0.5f, new ConfigDescription("HP regen per level"));
		}

		private void RegisterCharacter()
		{
			// The third argument registers the clone for networking; the clone is a copy, so the
			// base game's boss body itself is not changed by the edits below.
			myCharacter = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/CharacterBodies/BrotherBody"), "Prefabs/CharacterBodies/BrotherBody", true);
			// The menu display is cloned from the model part of the body rather than from the
			// whole body, so it carries no gameplay components.
			characterDisplay = PrefabAPI.InstantiateClone(myCharacter.GetComponent<ModelLocator>().modelBaseTransform.gameObject, "BrotherDisplay", true);
			characterDisplay.AddComponent<MenuAnim>();
			// Hit stun is turned off while stun and freeze stay on, so ordinary hits never
			// interrupt the character but stun and freeze effects still can.
			SetStateOnHurt setStateOnHurt = myCharacter.GetComponent<SetStateOnHurt>();
			setStateOnHurt.canBeHitStunned = false;
			setStateOnHurt.canBeStunned = true;
			setStateOnHurt.canBeFrozen = true;
			Debug.Log("Added hit states to SetStateOnHurt component");
			CharacterBody characterBody = myCharacter.GetComponent<CharacterBody>();
			// Plain assignment replaces every flag the cloned body had with this single flag.
			characterBody.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;
			Debug.Log("Made CharacterBody immune to executes");
			// The entity state machine's main state is replaced with the generic player main
			// state.
			myCharacter.GetComponent<EntityStateMachine>().mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
			Debug.Log("Swapped to generic mainstate to fix controls");
			myCharacter.GetComponentInChildren<Interactor>().maxInteractionDistance = 5f;
			Debug.Log("Set max interaction distance");
			characterBody.portraitIcon = Assets.charPortrait.texture;
			Debug.Log("Set portrait");
			// Everything in this branch runs only when the "Original Size" option is false, which
			// is its default.
			if (!originalSize.Value)
			{
				// Halves the model, then lifts it by 3.5 units and lowers the aim origin by 2.5 so
				// the smaller model and its aim point line up with the body.
				myCharacter.GetComponent<ModelLocator>().modelBaseTransform.gameObject.transform.localScale = Vector3.one * 0.5f;
				myCharacter.GetComponent<ModelLocator>().modelBaseTransform.gameObject.transform.Translate(new Vector3(0f, 3.5f, 0f));
				characterBody.aimOriginTransform.Translate(new Vector3(0f, -2.5f, 0f));
				Debug.Log("Shrank model");
				// Jump power, move speed, its per-level gain and sprint multiplier are all copied
				// from the Loader body, so movement matches that survivor.
				characterBody.baseJumpPower = Resources.Load<GameObject>("Prefabs/CharacterBodies/LoaderBody").GetComponent<CharacterBody>().baseJumpPower;
				characterBody.baseMoveSpeed = Resources.Load<GameObject>("Prefabs/CharacterBodies/LoaderBody").GetComponent<CharacterBody>().baseMoveSpeed;
				characterBody.levelMoveSpeed = Resources.Load<GameObject>("Prefabs/CharacterBodies/LoaderBody").GetComponent<CharacterBody>().levelMoveSpeed;
				characterBody.GetComponent<CharacterDirection>().turnSpeed = 500f;
				characterBody.sprintingSpeedMultiplier = Resources.Load<GameObject>("Prefabs/CharacterBodies/LoaderBody").GetComponent<CharacterBody>().sprintingSpeedMultiplier;
				Debug.Log("Set movement values");
				myCharacter.GetComponentInChildren<CharacterMotor>().mass = 300f;
				Debug.Log("Set mass");
				// Camera settings come from the Acrid body with the pivot raised by one unit.
				CharacterCameraParams cameraParams = Resources.Load<GameObject>("Prefabs/CharacterBodies/CrocoBody").GetComponent<CameraTargetParams>().cameraParams;
				cameraParams.pivotVerticalOffset += 1f;
				myCharacter.GetComponent<CameraTargetParams>().cameraParams = cameraParams;
				Debug.Log("Set camera params");
				foreach (KinematicCharacterController.KinematicCharacterMotor motor in myCharacter.GetComponentsInChildren<KinematicCharacterController.KinematicCharacterMotor>())
				{
					// Both capsule radius and height shrink to a quarter; for example, a radius of
					// 4 becomes 1. The offset is reset to 0.
					motor.SetCapsuleDimensions(motor.Capsule.radius * 0.25f, motor.Capsule.height * 0.25f, yOffset: 0f);
				}
				Debug.Log("Set capsule dimensions for character motors");
			}
			// Spread bloom is reset to zero, and its curve and decay are taken from Commando, so
			// the crosshair spread behaves like Commando's.
			characterBody.SetSpreadBloom(0f, false);
			characterBody.spreadBloomCurve = Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponent<CharacterBody>().spreadBloomCurve;
			characterBody.spreadBloomDecayTime = Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponent<CharacterBody>().spreadBloomDecayTime;
			Debug.Log("Set crosshair values");
			characterBody.hullClassification = HullClassification.Human;
			Debug.Log("Set hull class");
			characterDisplay.transform.localScale = Vector3.one * 0.3f;
			characterDisplay.AddComponent<NetworkIdentity>();
			// The crosshair is a clone of Loader's crosshair; the next line strips its
			// hook-specific controller and leaves the rest of the visuals.
			mithrixCrosshair = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/Crosshair/LoaderCrosshair"), "GrovetenderCrosshair", true);
			mithrixCrosshair.AddComponent<NetworkIdentity>();
			Destroy(mithrixCrosshair.GetComponent<RoR2.UI.LoaderHookCrosshairController>());
			Debug.Log("Registered crosshair");
			// Each prefab is registered for networking only if it exists; a null field is skipped
			// rather than passed in.
			if (myCharacter)
			{
				PrefabAPI.RegisterNetworkPrefab(myCharacter);
			}
			if (characterDisplay)
			{
				PrefabAPI.RegisterNetworkPrefab(characterDisplay);
			}
			if (doppelganger)
			{
				PrefabAPI.RegisterNetworkPrefab(doppelganger);
			}
			if (mithrixCrosshair)
			{
				PrefabAPI.RegisterNetworkPrefab(mithrixCrosshair);
			}
			Debug.Log("Registered network items");
			// The tips are wrapped in one color tag, opened after the lore line and closed after
			// the last tip. Blank lines separate the tips.
			string description = "The King of Nothing descends from his lunar throne to test himself against the creatures of the planet." + "<color=#CCD3E0>" + Environment.NewLine + Environment.NewLine;
			description += "< ! > The slow, steady swings of the Lunar Sledge do consistent damage and recharge your Lunar Shards faster." + Environment.NewLine + Environment.NewLine;
			description += "< ! > Lunar Shard stacks recharge quickly, but only one by one. Alternate between Shard volleys and Sledge swings to keep your offense up." + Environment.NewLine + Environment.NewLine;
			description += "< ! > Lunar Agility shifts Mithrix in the direction of movement for fast, accurate positioning." + Environment.NewLine + Environment.NewLine;
			description += "< ! > Crushing Leap can be used for movement, getting out of a tight spot and destroying large groups of creatures all at once." + "</color>" + Environment.NewLine;
			LanguageAPI.Add("MITHRIX_NAME", "Mithrix");
			LanguageAPI.Add("MITHRIX_DESCRIPTION", description);
			LanguageAPI.Add("MITHRIX_SUBTITLE", "King of Nothing");
			// Setting a component's name renames its GameObject, so the body prefab itself is now
			// called by the token.
			characterBody.name = "MITHRIX_NAME";
			characterBody.baseNameToken = "MITHRIX_NAME";
			characterBody.subtitleNameToken = "MITHRIX_SUBTITLE";
			characterBody.crosshairPrefab = mithrixCrosshair;
			// Stats come from the config entries; armor growth and base crit are fixed at 1 and
			// cannot be configured.
			characterBody.baseMaxHealth = baseHealth.Value;
			characterBody.levelMaxHealth = healthGrowth.Value;
			characterBody.baseRegen = baseRegen.Value;
			characterBody.levelRegen = regenGrowth.Value;
			characterBody.baseDamage = baseDamage.Value;
			characterBody.levelDamage = damageGrowth.Value;
			characterBody.baseArmor = baseArmor.Value;
			characterBody.baseAttackSpeed = baseAttackSpeed.Value;
			characterBody.levelArmor = 1f;
			characterBody.baseCrit = 1f;
			// The drop pod is borrowed from Acrid's body.
			characterBody.preferredPodPrefab = Resources.Load<GameObject>("Prefabs/CharacterBodies/CrocoBody").GetComponent<CharacterBody>().preferredPodPrefab;
			Debug.Log("Registered char info");
			SurvivorAPI.AddSurvivor(new SurvivorDef
			{
				name = "MITHRIX_NAME",
				unlockableName = "",
				descriptionToken = "MITHRIX_DESCRIPTION",
				primaryColor = CHAR_COLOR,
				bodyPrefab = myCharacter,
				displayPrefab = characterDisplay
			});
			Debug.Log("Added survivor definition");
			// Skills are rebuilt only after the body and survivor are registered; SkillSetup works
			// on myCharacter, so it must not run before the clone exists.
			SkillSetup();
			Debug.Log("Set up skills");
			// The delegate runs later, when the body catalog is built, and adds the body prefab
			// held in the static field at that time.
			BodyCatalog.getAdditionalEntries += delegate (List<GameObject> list)
			{
				list.Add(myCharacter);
			};
			Debug.Log("Added to body catalogue");
		}

		// Each entity state a skill can start is registered with LoadoutAPI; SkillSetup later
		// creates SkillDefs that name these types.
		private void RegisterStates()
		{
			LoadoutAPI.AddSkill(typeof(EntityStates.Mithrix.LunarSledge));
			LoadoutAPI.AddSkill(typeof(EntityStates.Mithrix.LunarShards));
			LoadoutAPI.AddSkill(typeof(EntityStates.Mithrix.LunarAgility));
			LoadoutAPI.AddSkill(typeof(EntityStates.Mithrix.CrushingLeap));
			LoadoutAPI.AddSkill(typeof(EntityStates.Mithrix.FireShotgun));
		}

		private void SkillSetup()
		{
			// DestroyImmediate removes the inherited skill components at once. A deferred Destroy
			// would leave them on the prefab while the new GenericSkill components are added and
			// wired into the SkillLocator.
			foreach (GenericSkill obj in myCharacter.GetComponentsInChildren<GenericSkill>())
			{
				DestroyImmediate(obj);
			}
			// Each setup method adds one GenericSkill and assigns it to the matching SkillLocator
			// slot.
			PrimarySetup();
			SecondarySetup();
			UtilitySetup();
			SpecialSetup();
		}

		private void PrimarySetup()
		{
			SkillLocator skillLocator = myCharacter.GetComponent<SkillLocator>();
			// The damage percentage is built from the state's coefficient, so the text follows any
			// change to it. For example, a coefficient of 2 shows as "200% damage".
			string description = "<style=cIsUtility>Agile</style>. Swing the great Lunar Sledge down, dealing <style=cIsDamage>" + EntityStates.Mithrix.LunarSledge.damageCoefficient * 100f + "% damage</style> and restoring <style=cIsUtility> " + EntityStates.Mithrix.LunarSledge.shardsToCharge + " Lunar Shards</style>.";
			LanguageAPI.Add("MITHRIX_PRIMARY_SLEDGE_NAME", "Lunar Sledge");
			LanguageAPI.Add("MITHRIX_PRIMARY_SLEDGE_DESCRIPTION", description);
			SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
			skillDef.activationState = new SerializableEntityStateType(typeof(EntityStates.Mithrix.LunarSledge));
			skillDef.activationStateMachineName = "Weapon";
			skillDef.baseMaxStock = 1;
			// With a zero recharge interval and cooldown starting when the skill ends, the single
			// stock is ready again as soon as the swing state finishes.
			skillDef.baseRechargeInterval = 0f;
			skillDef.beginSkillCooldownOnSkillEnd = true;
			skillDef.canceledFromSprinting = false;
			skillDef.fullRestockOnAssign = true;
			// Priority Any lets every other state interrupt the swing.
			skillDef.interruptPriority = InterruptPriority.Any;
			skillDef.isBullets = false;
			skillDef.isCombatSkill = true;
			skillDef.mustKeyPress = false;
			skillDef.noSprint = false;
			skillDef.rechargeStock = 1;
			skillDef.requiredStock = 1;
			skillDef.shootDelay = 0f;
			skillDef.stockToConsume = 1;
			skillDef.icon = Assets.icon1;
			skillDef.skillDescriptionToken = "MITHRIX_PRIMARY_SLEDGE_DESCRIPTION";
			skillDef.skillName = "MITHRIX_PRIMARY_SLEDGE_NAME";
			skillDef.skillNameToken = "MITHRIX_PRIMARY_SLEDGE_NAME";
			LoadoutAPI.AddSkillDef(skillDef);
			// The GenericSkill goes on the body prefab itself, and the SkillLocator slot points at
			// it.
			skillLocator.primary = myCharacter.AddComponent<GenericSkill>();
			SkillFamily skillFamily = ScriptableObject.CreateInstance<SkillFamily>();
			// A one-slot variant array is created empty; the family is registered, then handed to
			// the skill.
			skillFamily.variants = new SkillFamily.Variant[1];
			LoadoutAPI.AddSkillFamily(skillFamily);
			// The skill's family is set through its private field by reflection; the variant
			// written through skillLocator.primary.skillFamily lands in the same family object
			// that LoadoutAPI registered.
			skillLocator.primary.SetFieldValue("_skillFamily", skillFamily);
			skillLocator.primary.skillFamily.variants[0] = new SkillFamily.Variant
			{
				skillDef = skillDef,
				unlockableName = "",
				viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
			};
		}

		private void SecondarySetup()
		{
			SkillLocator skillLocator = myCharacter.GetComponent<SkillLocator>();
			string description = "<style=cIsUtility>Agile</style>. Fire from a stock of <style=cIsUtility>homing Lunar Shards</style> that deal <style=cIsDamage>" + EntityStates.Mithrix.LunarShards.damageCoefficient * 100f + "% damage</style>.";
			LanguageAPI.Add("MITHRIX_SECONDARY_SHARDS_NAME", "Lunar Shards");
			LanguageAPI.Add("MITHRIX_SECONDARY_SHARDS_DESCRIPTION", description);
			SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
			skillDef.activationState = new SerializableEntityStateType(typeof(EntityStates.Mithrix.LunarShards));
			skillDef.activationStateMachineName = "Weapon";
			// Ten stocks with one stock restored per second means an empty stack refills in ten
			// seconds, one shard at a time.
			skillDef.baseMaxStock = 10;
			skillDef.baseRechargeInterval = 1f;
			// The cooldown keeps running while the skill is still firing, so stocks come back even
			// during long volleys.
			skillDef.beginSkillCooldownOnSkillEnd = false;
			skillDef.canceledFromSprinting = false;
			skillDef.fullRestockOnAssign = true;
			skillDef.interruptPriority = InterruptPriority.Skill;
			skillDef.isBullets = false;
			skillDef.isCombatSkill = true;
			skillDef.mustKeyPress = false;
			skillDef.noSprint = false;
			skillDef.rechargeStock = 1;
			skillDef.requiredStock = 1;
			skillDef.shootDelay = 0.05f;
			skillDef.stockToConsume = 1;
			skillDef.icon = Assets.icon2;
			skillDef.skillDescriptionToken = "MITHRIX_SECONDARY_SHARDS_DESCRIPTION";
			skillDef.skillName = "MITHRIX_SECONDARY_SHARDS_NAME";
			skillDef.skillNameToken = "MITHRIX_SECONDARY_SHARDS_NAME";
			LoadoutAPI.AddSkillDef(skillDef);
			skillLocator.secondary = myCharacter.AddComponent<GenericSkill>();
			SkillFamily skillFamily = ScriptableObject.CreateInstance<SkillFamily>();
			skillFamily.variants = new SkillFamily.Variant[1];
			LoadoutAPI.AddSkillFamily(skillFamily);
			skillLocator.secondary.SetFieldValue("_skillFamily", skillFamily);
			skillLocator.secondary.skillFamily.variants[0] = new SkillFamily.Variant
			{
				skillDef = skillDef,
				unlockableName = "",
				viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
			};
		}

		private void UtilitySetup()
		{
			SkillLocator skillLocator = myCharacter.GetComponent<SkillLocator>();
			string description = "Using the low gravity of the moon, <style=cIsUtility>shift</style> a moderate distance. Hold up to <style=cIsUtility>3</style> charges.";
			LanguageAPI.Add("MITHRIX_UTILITY_AGILITY_NAME", "Lunar Agility");
			LanguageAPI.Add("MITHRIX_UTILITY_AGILITY_DESCRIPTION", description);
			SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
			skillDef.activationState = new SerializableEntityStateType(typeof(EntityStates.Mithrix.LunarAgility));
			// It runs on the Body state machine rather than Weapon, so the dash can run alongside
			// a primary or secondary state.
			skillDef.activationStateMachineName = "Body";
			skillDef.baseRechargeInterval = 4f;
			// Three stocks, each taking four seconds to restore. Because mustKeyPress is true,
			// each dash needs a fresh key press instead of a held key.
			skillDef.baseMaxStock = 3;
			skillDef.beginSkillCooldownOnSkillEnd = true;
			skillDef.canceledFromSprinting = false;
			skillDef.fullRestockOnAssign = true;
			skillDef.interruptPriority = InterruptPriority.Skill;
			skillDef.isBullets = false;
			skillDef.isCombatSkill = false;
			skillDef.mustKeyPress = true;
			skillDef.noSprint = false;
			// The character is kept sprinting for as long as the dash state lasts.
			skillDef.forceSprintDuringState = true;
			skillDef.rechargeStock = 1;
			skillDef.requiredStock = 1;
			skillDef.shootDelay = 30f;
			skillDef.stockToConsume = 1;
			skillDef.icon = Assets.icon3;
			skillDef.skillDescriptionToken = "MITHRIX_UTILITY_AGILITY_DESCRIPTION";
			skillDef.skillName = "MITHRIX_UTILITY_AGILITY_NAME";
			skillDef.skillNameToken = "MITHRIX_UTILITY_AGILITY_NAME";
			LoadoutAPI.AddSkillDef(skillDef);
			skillLocator.utility = myCharacter.AddComponent<GenericSkill>();
			SkillFamily skillFamily = ScriptableObject.CreateInstance<SkillFamily>();
			skillFamily.variants = new SkillFamily.Variant[1];
			LoadoutAPI.AddSkillFamily(skillFamily);
			skillLocator.utility.SetFieldValue("_skillFamily", skillFamily);
			skillLocator.utility.skillFamily.variants[0] = new SkillFamily.Variant
			{
				skillDef = skillDef,
				unlockableName = "",
				viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
			};
		}

		private void SpecialSetup()
		{
			SkillLocator skillLocator = myCharacter.GetComponent<SkillLocator>();
			string description = "<style=cIsUtility>Leap</style> high into the air, gaining <style=cIsUtility>massive armor</style> followed by <style=cIsUtility>invulnerability</style>. Choose a point to land and crash down, releasing <style=cIsUtility>ground quakes</style> for <style=cIsDamage>" + EntityStates.Mithrix.CrushingLeap.projectileDamageCoefficient * 100f + "% damage each</style>.";
			LanguageAPI.Add("MITHRIX_SPECIAL_CRUSH_NAME", "Crushing Leap");
			LanguageAPI.Add("MITHRIX_SPECIAL_CRUSH_DESCRIPTION", description);
			SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
			skillDef.activationState = new SerializableEntityStateType(typeof(EntityStates.Mithrix.CrushingLeap));
			// Like the utility, this uses the Body state machine; noSprint stops sprinting when
			// the leap starts.
			skillDef.activationStateMachineName = "Body";
			skillDef.baseMaxStock = 1;
			skillDef.baseRechargeInterval = 15f;
			skillDef.beginSkillCooldownOnSkillEnd = true;
			skillDef.canceledFromSprinting = false;
			skillDef.fullRestockOnAssign = true;
			// The higher PrioritySkill priority keeps ordinary skill states from interrupting the
			// leap once it has begun.
			skillDef.interruptPriority = InterruptPriority.PrioritySkill;
			skillDef.isBullets = false;
			skillDef.isCombatSkill = true;
			skillDef.mustKeyPress = true;
			skillDef.noSprint = true;
			skillDef.rechargeStock = 1;
			skillDef.requiredStock = 1;
			skillDef.shootDelay = 0f;
			skillDef.stockToConsume = 1;
			skillDef.icon = Assets.icon4;
			skillDef.skillDescriptionToken = "MITHRIX_SPECIAL_CRUSH_DESCRIPTION";
			skillDef.skillName = "MITHRIX_SPECIAL_CRUSH_NAME";
			skillDef.skillNameToken = "MITHRIX_SPECIAL_CRUSH_NAME";
			LoadoutAPI.AddSkillDef(skillDef);
			skillLocator.special = myCharacter.AddComponent<GenericSkill>();
			SkillFamily skillFamily = ScriptableObject.CreateInstance<SkillFamily>();
			skillFamily.variants = new SkillFamily.Variant[1];
			LoadoutAPI.AddSkillFamily(skillFamily);
			skillLocator.special.SetFieldValue("_skillFamily", skillFamily);
			skillLocator.special.skillFamily.variants[0] = new SkillFamily.Variant
			{
				skillDef = skillDef,
				unlockableName = "",
				viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
			};
		}

		private void RegisterProjectiles()
		{
			// The shard clone is edited only when each component is present; any component it
			// lacks is left out instead of added.
			shardPrefab = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/Projectiles/LunarShardProjectile"), "LunarShard", true);
			ProjectileController shardController = shardPrefab.GetComponent<ProjectileController>();
			if (shardController)
			{
				shardController.procCoefficient = 1f;
			}
			ProjectileOverlapAttack shardOverlapAttack = shardPrefab.GetComponent<ProjectileOverlapAttack>();
			if (shardOverlapAttack)
			{
				shardOverlapAttack.damageCoefficient = 1f;
			}
			ProjectileImpactExplosion shardImpactExplosion = shardPrefab.GetComponent<ProjectileImpactExplosion>();
			if (shardImpactExplosion)
			{
				shardImpactExplosion.blastDamageCoefficient = 1f;
			}
			// The quake is an unmodified clone of the boss's wave projectile, registered under its
			// own name.
			quakePrefab = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/Projectiles/BrotherSunderWave"), "CrushQuake", true);
			wispPrefab = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/Projectiles/GravekeeperTrackingFireball"), "TrackingWisp", true);
			// The tracking wisp heals its owner for 40% of the damage it deals.
			wispPrefab.AddComponent<ProjectileHealOwnerOnDamageInflicted>().fractionOfDamage = .4f;
			healWispPrefab = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/Projectiles/Sawmerang"), "HealingWisp", true);
			// The root shrinks to a sixth while the first child grows fourfold. Because a child's
			// scale multiplies its parent's, that child ends up at 4/6, about two thirds of its
			// original size.
			healWispPrefab.transform.localScale /= 6f;
			healWispPrefab.transform.GetChild(0).localScale *= 4;
			// The box collider and damage-over-time zone of the boomerang are removed, leaving the
			// overlap attack as its damage source.
			Destroy(healWispPrefab.GetComponent<BoxCollider>());
			Destroy(healWispPrefab.GetComponent<ProjectileDotZone>());
			// 1 - .2 gives 0.8, so this projectile heals its owner for 80% of the damage it deals.
			healWispPrefab.AddComponent<ProjectileHealOwnerOnDamageInflicted>().fractionOfDamage = 1 - .2f;
			ProjectileController projectileController = healWispPrefab.GetComponent<ProjectileController>();
			projectileController.startSound = "";
			projectileController.procCoefficient = 1f;
			ProjectileOverlapAttack projectileAttack = healWispPrefab.GetComponent<ProjectileOverlapAttack>();
			projectileAttack.damageCoefficient = 1f;
			projectileAttack.impactEffect = Resources.Load<GameObject>("Prefabs/Effects/OmniEffect/OmniImpactVFXLightning");
			BoomerangProjectile boomerangProjectile = healWispPrefab.GetComponent<BoomerangProjectile>();
			// The boomerang passes through terrain instead of stopping on it, and travels at 60.
			boomerangProjectile.canHitWorld = false;
			boomerangProjectile.impactSpark = null;
			boomerangProjectile.travelSpeed = 60f;
			// The ghost is the visual shown in place of the projectile; it is cloned from the
			// gravekeeper fireball ghost and recolored below.
			healWispGhost = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/ProjectileGhosts/GravekeeperTrackingFireballGhost"), "HealingWispGhost", true);
			healWispGhost.AddComponent<NetworkIdentity>();
			ParticleSystem[] particleSystems = healWispGhost.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < particleSystems.Length; i++)
			{
				if (particleSystems[i])
				{
					// MainModule is a handle to the particle system, so writing startColor here
					// changes the system without assigning the module back.
					ParticleSystem.MainModule main = particleSystems[i].main;
					main.startColor = HEAL_COLOR;
				}
			}
			Light[] lights = healWispGhost.GetComponentsInChildren<Light>();
			for (int i = 0; i < lights.Length; i++)
			{
				if (lights[i])
				{
					lights[i].color = HEAL_COLOR;
				}
			}
			// The new ghost is attached to the heal wisp's controller, so clients see the green
			// fireball rather than the boomerang model.
			projectileController.ghostPrefab = healWispGhost;
			// When the projectile catalog is built, all four projectile prefabs are added from
			// their static fields.
			ProjectileCatalog.getAdditionalEntries += delegate (List<GameObject> list)
			{
				list.Add(shardPrefab);
				list.Add(quakePrefab);
				list.Add(wispPrefab);
				list.Add(healWispPrefab);
			};
		}

		private void CreateMaster()
		{
			// The master is cloned from the boss master and added to the master catalog through a
			// delegate that runs later.
			doppelganger = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/CharacterMasters/BrotherMaster"), "MithrixMaster", true);
			MasterCatalog.getAdditionalEntries += delegate (List<GameObject> list)
			{
				list.Add(doppelganger);
			};
			// The master spawns the new body rather than the boss body; this needs myCharacter,
			// which RegisterCharacter set earlier in Awake.
			doppelganger.GetComponent<CharacterMaster>().bodyPrefab = myCharacter;
		}

		// Added to the display prefab so the menu model plays the throne-rise animation when
		// shown.
		public class MenuAnim : MonoBehaviour
		{
			internal void OnEnable()
			{
				// The animation starts only when the display's parent is named "CharacterPad";
				// anywhere else nothing plays.
				if (gameObject.transform.parent.gameObject.name == "CharacterPad")
				{
					StartCoroutine(SpawnAnim());
				}
			}
			private IEnumerator SpawnAnim()
			{
				// The coroutine does all its work on its first step and then ends at the yield
				// break.
				Animator animator = GetComponentInChildren<Animator>();
				Transform effectOrigin = gameObject.transform;
				ChildLocator childLocator = gameObject.GetComponentInChildren<ChildLocator>();
				if (childLocator)
				{
					effectOrigin = childLocator.FindChild("Root");
				}
				Instantiate<GameObject>(EntityStates.BrotherMonster.ThroneSpawnState.spawnEffectPrefab, effectOrigin.position, Quaternion.identity);
				Util.PlayScaledSound(EntityStates.BrotherMonster.ThroneSpawnState.muzzleString, gameObject, 1.5f);
				// The throne-to-idle clip is stretched to the throne spawn state's duration by
				// PlayAnimation.
				PlayAnimation("Body", "ThroneToIdle", "ThroneToIdle.playbackrate", EntityStates.BrotherMonster.ThroneSpawnState.duration, animator);
				yield break;
			}
			private void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, Animator animator)
			{
				int layerIndex = animator.GetLayerIndex(layerName);
				// The rate is set to 1 and the animator is updated by zero time so the state
				// becomes current and its real length can be read. The rate is then set to length
				// / duration. For example, a 3 second clip with a 1.5 second duration plays at
				// rate 2 and ends on time.
				animator.SetFloat(playbackRateParam, 1f);
				animator.PlayInFixedTime(animationStateName, layerIndex, 0f);
				animator.Update(0f);
				float length = animator.GetCurrentAnimatorStateInfo(layerIndex).length;
				animator.SetFloat(playbackRateParam, length / duration);
			}
		}
	}
}
