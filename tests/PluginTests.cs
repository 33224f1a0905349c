using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EntityStates.BrotherMonster;
using KinematicCharacterController;
using PlayerMithrix;
using RoR2;
using UnityEngine;
using Xunit;

public class PluginTests
{
	[Fact]
	public void LoadsMithrixAsASurvivor()
	{
		var survivor = Host.Load();

		var config = File.ReadAllText(Host.ConfigPath);
		// The first load writes every setting with its default: nine uncommented "key = value"
		// lines.
		Assert.Equal(9, Regex.Matches(config, "^[^#].* = ", RegexOptions.Multiline).Count);
		Assert.Contains("Health = 110\n", config);
		var prefab = survivor.bodyPrefab;
		var body = prefab.GetComponent<CharacterBody>();
		Assert.Equal(("MITHRIX_NAME", 110f), (survivor.name, body.baseMaxHealth));
		Assert.Equal(("Mithrix", "King of Nothing"), (Language.GetString(body.baseNameToken), Language.GetString(body.subtitleNameToken)));
		Assert.Same(MithrixPlugin.mithrixCrosshair, body.crosshairPrefab);
		var model = prefab.GetComponent<ModelLocator>();
		Assert.Equal(0.5f, model.modelBaseTransform.localScale.x);
		var capsule = Resources.Load<GameObject>("Prefabs/CharacterBodies/BrotherBody").GetComponent<KinematicCharacterMotor>().Capsule;
		// The collision capsule is cut to a quarter of BrotherBody's height, while the model is
		// only halved.
		Assert.Equal(capsule.height / 4f, prefab.GetComponent<KinematicCharacterMotor>().Capsule.height);

		var skills = prefab.GetComponent<SkillLocator>();
		var defs = new[] { skills.primary, skills.secondary, skills.utility, skills.special }.Select(s => Assert.Single(s.skillFamily.variants).skillDef);
		Assert.Equal(new[] { "Lunar Sledge", "Lunar Shards", "Lunar Agility", "Crushing Leap" }, defs.Select(d => Language.GetString(d.skillNameToken)));
		Assert.Equal(new[] { "LunarSledgeIcon", "LunarShardsIcon", "LunarAgilityIcon", "CrushingLeapIcon" }, defs.Select(d => d.icon.name));

		// Each catalog lists the plug-in's entries after the game's own, so they are taken from
		// the end.
		Assert.Same(prefab, BodyCatalog.Init().Last());
		Assert.Equal(new[] { "LunarShard", "CrushQuake", "TrackingWisp", "HealingWisp" }, ProjectileCatalog.Init().TakeLast(4).Select(p => p.name));
		var master = MasterCatalog.Init().Last();
		Assert.Equal("MithrixMaster", master.name);
		Assert.Same(prefab, master.GetComponent<CharacterMaster>().bodyPrefab);
		Assert.Same(model.modelTransform.gameObject, Assert.Single(model.modelTransform.GetComponent<ModelSkinController>().skins).rootObject);
	}

	[Theory]
	[InlineData("[01 - General Settings]\nHealth = 200\n[10 - Misc]\nOriginal Size = true\n", 200f, 1f)]
	[InlineData("[01 - General Settings]\nHealth = lots\n", 110f, 0.5f)]
	public void TakesItsStatsFromTheConfigFile(string config, float health, float modelScale)
	{
		var prefab = Host.Load(config).bodyPrefab;

		Assert.Equal(health, prefab.GetComponent<CharacterBody>().baseMaxHealth);
		Assert.Equal(modelScale, prefab.GetComponent<ModelLocator>().modelBaseTransform.localScale.x);
	}

	[Fact]
	public void RegisteringSkinsAgainLeavesOneController()
	{
		Host.Load();

		// A second registration must still leave exactly one skin controller, holding the one
		// skin.
		Skins.RegisterSkins();

		var model = MithrixPlugin.myCharacter.GetComponent<ModelLocator>().modelTransform.gameObject;
		Assert.Same(model, Assert.Single(Assert.Single(model.GetComponentsInChildren<ModelSkinController>()).skins).rootObject);
	}

	[Theory]
	[InlineData("CharacterPad", true)]
	[InlineData("OtherPad", false)]
	public void DisplayPlaysTheThroneAnimationOnACharacterPad(string padName, bool plays)
	{
		var pad = new GameObject(padName);

		var display = Object.Instantiate(Host.Load().displayPrefab, pad.transform.position, Quaternion.identity, pad.transform);

		var animator = display.GetComponentInChildren<Animator>();
		var state = animator.GetCurrentAnimatorStateInfo(animator.GetLayerIndex("Body"));
		// Only a parent named CharacterPad starts the throne animation.
		Assert.Equal(plays, state.IsName("ThroneToIdle"));
		// The rate stretches the clip over the spawn state on any pad: a 2 s clip over a 4 s
		// duration plays at 0.5.
		Assert.Equal(state.length / ThroneSpawnState.duration, animator.GetFloat("ThroneToIdle.playbackrate"), 4);
	}
}
