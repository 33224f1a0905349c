using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using EntityStates.Mithrix;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// Each skill as the game starts it: its ExecuteIfReady on a body spawned from the registered survivor, stepped to its end.
public class SkillTests
{
	/// <summary>
	/// ProjectileManager keeps one list for every test; xUnit builds this class anew per test, so
	/// each test gets a fresh Mithrix and the constructor empties the list.
	/// </summary>
	readonly List<FireProjectileInfo> fired = ProjectileManager.instance.fired;
	readonly GameObject mithrix = Host.SpawnMithrix();

	public SkillTests() => fired.Clear();

	float Damage => mithrix.GetComponent<CharacterBody>().damage;

	// Every projectile fired is the prefab named, owned by Mithrix, for the damage given.
	void AssertFired(int count, string prefab, float damage)
	{
		Assert.Equal(count, fired.Count);
		Assert.All(fired, p => Assert.Equal((prefab, mithrix, damage), (p.projectilePrefab.name, p.owner, p.damage)));
	}

	[Fact]
	public void LunarSledgeHitsEnemiesInReachAndRestoresShards()
	{
		var skills = mithrix.GetComponent<SkillLocator>();
		var commando = Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
		var near = Host.Spawn(commando, new Vector3(0f, 0f, 3f), TeamIndex.Monster).GetComponent<HealthComponent>();
		var far = Host.Spawn(commando, new Vector3(0f, 0f, 20f), TeamIndex.Monster).GetComponent<HealthComponent>();
		float full = near.health;
		// Two stocks to start, so the restore shows as a rise rather than a refill.
		skills.secondary.stock = 2;

		Assert.True(skills.primary.ExecuteIfReady());
		Host.RunToEnd(mithrix, "Weapon");

		Assert.Equal(full - Damage * LunarSledge.damageCoefficient, near.health, 3);
		Assert.Equal(full, far.health);
		Assert.Equal(2 + LunarSledge.shardsToCharge, skills.secondary.stock);

		skills.primary.stock = 1; // the stand-in does not recharge
		// One short of full: the restore must stop at maxStock, not go past it.
		skills.secondary.stock = skills.secondary.maxStock - 1;
		Assert.True(skills.primary.ExecuteIfReady());
		Host.RunToEnd(mithrix, "Weapon");
		Assert.Equal(skills.secondary.maxStock, skills.secondary.stock);
	}

	[Fact]
	public void LunarShardsFiresOneShardFromTheStock()
	{
		var shards = mithrix.GetComponent<SkillLocator>().secondary;

		Assert.True(shards.ExecuteIfReady());
		Host.RunToEnd(mithrix, "Weapon");

		AssertFired(1, "LunarShard", Damage * LunarShards.damageCoefficient);
		Host.Near(mithrix.GetComponent<InputBankTest>().aimDirection, fired[0].rotation * Vector3.forward);
		Assert.Equal(shards.maxStock - 1, shards.stock);

		fired.Clear();
		// With no stock the skill refuses to start, and a whole step fires nothing.
		shards.stock = 0;
		Assert.False(shards.ExecuteIfReady());
		GameLoop.FixedUpdate();
		Assert.Empty(fired);
	}

	[Theory]
	[InlineData(1f, 0f, 1f, 0f)]
	[InlineData(0f, 0f, 0f, -1f)]
	public void LunarAgilityShiftsAlongTheMovementInputElseTheFacing(float moveX, float moveZ, float expectedX, float expectedZ)
	{
		// Facing -z: with no movement input, the second case must shift along the facing instead.
		mithrix.GetComponent<CharacterDirection>().forward = new Vector3(0f, 0f, -1f);
		mithrix.GetComponent<InputBankTest>().moveVector = new Vector3(moveX, 0f, moveZ);

		Assert.True(mithrix.GetComponent<SkillLocator>().utility.ExecuteIfReady());
		Host.RunToEnd(mithrix, "Body");

		var moved = mithrix.transform.position;
		// More than 5 units, so a nudge cannot pass on its direction alone.
		Assert.True(moved.magnitude > 5f);
		Host.Near(new Vector3(expectedX, 0f, expectedZ), moved.normalized);
	}

	[Fact]
	public void CrushingLeapRisesArmoredHangsInvulnerableAndCrashesOnTheAimedPoint()
	{
		var body = mithrix.GetComponent<CharacterBody>();
		var target = new Vector3(10f, 0f, 20f);
		var steps = new List<(bool armor, bool invulnerable, float height)>();

		Assert.True(mithrix.GetComponent<SkillLocator>().special.ExecuteIfReady());
		Host.RunToEnd(mithrix, "Body", () =>
		{
			// Re-aimed every step, since the aim origin moves with the body during the leap.
			mithrix.GetComponent<InputBankTest>().aimDirection = target - body.aimOriginTransform.position;
			steps.Add((body.HasBuff(BuffIndex.ArmorBoost), body.HasBuff(BuffIndex.HiddenInvincibility), mithrix.transform.position.y));
		});

		int hang = steps.FindIndex(s => s.invulnerable);
		// The rise is every step before the hang, all armored; the hang then starts above 10 units
		// without armor.
		Assert.True(hang > 0 && steps.Take(hang).All(s => s.armor));
		Assert.True(steps[hang].height > 10f && !steps[hang].armor);
		Host.Near(target, mithrix.transform.position);
		AssertFired(CrushingLeap.quakeCount, "CrushQuake", Damage * CrushingLeap.projectileDamageCoefficient);
		Assert.All(fired, quake => Host.Near(target, quake.position));
		Assert.False(body.HasBuff(BuffIndex.ArmorBoost) || body.HasBuff(BuffIndex.HiddenInvincibility));
	}

	[Fact]
	public void FireShotgunFiresASpreadOfTrackingWisps()
	{
		EntityStateMachine.FindByCustomName(mithrix, "Weapon").SetNextState(new FireShotgun());
		Host.RunToEnd(mithrix, "Weapon");

		AssertFired(FireShotgun.pelletCount, "TrackingWisp", Damage * FireShotgun.damageCoefficient);
		// Distinct x components show that every wisp leaves in its own direction.
		Assert.Equal(FireShotgun.pelletCount, fired.Select(w => (w.rotation * Vector3.forward).x).Distinct().Count());
	}

	// Every machine in a multiplayer game runs Mithrix's states: only the one with authority over him strikes.
	[Theory]
	[InlineData(typeof(LunarSledge), "Weapon")]
	[InlineData(typeof(LunarShards), "Weapon")]
	[InlineData(typeof(FireShotgun), "Weapon")]
	[InlineData(typeof(CrushingLeap), "Body")]
	public void SkillsStrikeOnlyFromTheMachineWithAuthority(Type state, string machineName)
	{
		var near = Host.Spawn(Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), new Vector3(0f, 0f, 3f), TeamIndex.Monster).GetComponent<HealthComponent>();
		float full = near.health;
		// This machine plays a peer without authority over Mithrix.
		mithrix.GetComponent<NetworkIdentity>().hasAuthority = false;

		EntityStateMachine.FindByCustomName(mithrix, machineName).SetNextState((EntityState)Activator.CreateInstance(state));
		Host.RunToEnd(mithrix, machineName);

		Assert.Equal(full, near.health);
		Assert.Empty(fired);
	}
}
