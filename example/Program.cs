// The host's part, as BepInEx and the game do it, so that the plug-in runs as a player uses it:
//   dotnet run --project example -- primary secondary utility special
// The config file is BepInEx/config/com.dalrivik.PlayableMithrix.cfg under the current folder.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Object = UnityEngine.Object;

// BepInEx: the class with [BepInPlugin] in the plug-in's assembly, added to a GameObject, which wakes it.
var pluginType = Assembly.Load("PlayerMithrix").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
var plugin = pluginType.GetCustomAttribute<BepInPlugin>();
Console.WriteLine($"[BepInEx] Loading {plugin.Name} {plugin.Version} ({plugin.GUID})");
new GameObject("BepInEx_Manager").AddComponent(pluginType);

// The game starting: its catalogs and survivors.
Console.WriteLine($"\nBody catalog gained: {string.Join(", ", BodyCatalog.Init().Select(g => g.name))}");
Console.WriteLine($"Projectile catalog gained: {string.Join(", ", ProjectileCatalog.Init().Select(g => g.name))}");
Console.WriteLine($"Master catalog gained: {string.Join(", ", MasterCatalog.Init().Select(g => g.name))}");
foreach (var survivor in SurvivorAPI.SurvivorDefinitions)
{
	var b = survivor.bodyPrefab.GetComponent<CharacterBody>();
	Console.WriteLine($"\nSurvivor: {Language.GetString(b.baseNameToken)}, {Language.GetString(b.subtitleNameToken)}");
	Console.WriteLine($"  health {b.baseMaxHealth} (+{b.levelMaxHealth}/level), regen {b.baseRegen} (+{b.levelRegen}/level), damage {b.baseDamage} (+{b.levelDamage}/level), armor {b.baseArmor}, attack speed {b.baseAttackSpeed}, size {survivor.bodyPrefab.GetComponent<ModelLocator>().modelBaseTransform.localScale.x}");
	var s = survivor.bodyPrefab.GetComponent<SkillLocator>();
	foreach (var def in new[] { s.primary, s.secondary, s.utility, s.special }.Select(slot => slot.skillFamily.variants[0].skillDef))
		Console.WriteLine($"  {Language.GetString(def.skillNameToken)}: {Language.GetString(def.skillDescriptionToken)}");
}

// Character select: the survivor's display on its pad.
var mithrix = SurvivorAPI.SurvivorDefinitions[0];
var pad = new GameObject("CharacterPad");
var animator = Object.Instantiate(mithrix.displayPrefab, pad.transform.position, Quaternion.identity, pad.transform).GetComponentInChildren<Animator>();
var played = animator.GetCurrentAnimatorStateInfo(animator.GetLayerIndex("Body")).IsName("ThroneToIdle") ? "ThroneToIdle" : "nothing";
Console.WriteLine($"\nOn the CharacterPad: {played} at playback rate {animator.GetFloat("ThroneToIdle.playbackrate"):0.###}");

// A run: the survivor and an enemy in front of it. Each skill named is used as the player's key does,
// aiming at a point on the ground ahead, and the game is stepped until the skill's state ends.
var player = Object.Instantiate(mithrix.bodyPrefab, Vector3.zero, Quaternion.identity);
player.GetComponent<TeamComponent>().teamIndex = TeamIndex.Player;
var enemy = Object.Instantiate(Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), new Vector3(0f, 0f, 3f), Quaternion.identity);
enemy.GetComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
var body = player.GetComponent<CharacterBody>();
var skills = player.GetComponent<SkillLocator>();
var fired = ProjectileManager.instance.fired;
Console.WriteLine($"\nRun: Mithrix at {player.transform.position}, an enemy at {enemy.transform.position} with {enemy.GetComponent<HealthComponent>().health} health");
foreach (var key in args)
{
	var slot = key switch { "primary" => skills.primary, "secondary" => skills.secondary, "utility" => skills.utility, "special" => skills.special, _ => null };
	if (slot == null || !slot.ExecuteIfReady())
	{
		Console.WriteLine($"{key}: {(slot == null ? "no such skill" : "not ready")}");
		continue;
	}
	var machine = EntityStateMachine.FindByCustomName(player, slot.skillDef.activationStateMachineName);
	int firedBefore = fired.Count;
	var buffs = Enum.GetValues<BuffIndex>().ToDictionary(buff => buff, buff => false);
	do
	{
		player.GetComponent<InputBankTest>().aimDirection = new Vector3(0f, 0f, 15f) - body.aimOriginTransform.position;
		GameLoop.FixedUpdate();
		foreach (var buff in buffs.Keys.ToList()) buffs[buff] |= body.HasBuff(buff);
	}
	while (machine.state.GetType() != machine.mainStateType.stateType);
	Console.WriteLine($"{key} ({Language.GetString(slot.skillDef.skillNameToken)}): enemy health {enemy.GetComponent<HealthComponent>().health}, shards left {skills.secondary.stock}, Mithrix at {player.transform.position}, buffs on the way: {string.Join(", ", buffs.Where(p => p.Value).Select(p => p.Key.ToString()).DefaultIfEmpty("none"))}");
	foreach (var p in fired.Skip(firedBefore))
		Console.WriteLine($"  fired {p.projectilePrefab.name} from {p.position} toward {p.rotation * Vector3.forward} for {p.damage} damage");
}
