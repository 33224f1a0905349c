using System;
using System.IO;
using System.Linq;
using PlayerMithrix;
using R2API;
using RoR2;
using UnityEngine;
using Xunit;

// The plug-in keeps its state in statics, as the game does: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What BepInEx and the game do around the plug-in.
static class Host
{
	public static readonly string ConfigPath = Path.Combine("BepInEx", "config", "com.dalrivik.PlayableMithrix.cfg");

	// Loads the plug-in as BepInEx does, in a new folder holding the config file given, if any.
	public static SurvivorDef Load(string config = null)
	{
		// Each load gets a fresh folder, so a config file written by an earlier test never leaks
		// in; ConfigPath is relative and resolves here.
		Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("mithrix").FullName);
		if (config != null)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
			File.WriteAllText(ConfigPath, config);
		}
		new GameObject("BepInEx_Manager").AddComponent<MithrixPlugin>();
		return SurvivorAPI.SurvivorDefinitions.Last();
	}

	public static GameObject Spawn(GameObject prefab, Vector3 position, TeamIndex team)
	{
		var body = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
		body.GetComponent<TeamComponent>().teamIndex = team;
		return body;
	}

	public static GameObject SpawnMithrix() => Spawn(Load().bodyPrefab, Vector3.zero, TeamIndex.Player);

	// Steps the game until the machine is back in its main state.
	public static void RunToEnd(GameObject body, string machineName, Action eachStep = null)
	{
		var machine = EntityStateMachine.FindByCustomName(body, machineName);
		// Capped at 1000 steps so a state that never returns to the main state fails the test
		// instead of hanging it.
		for (int i = 0; i < 1000; i++)
		{
			GameLoop.FixedUpdate();
			eachStep?.Invoke();
			// Checked after the step and the callback, so at least one step always runs and
			// eachStep sees the last one.
			if (machine.state.GetType() == machine.mainStateType.stateType) return;
		}
		throw new Exception("the state never ended");
	}

	public static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
}
