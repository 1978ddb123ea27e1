// The start program: the integration-test runner's part (what the Unity test runner does with the game's tests)
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Runs the game's integration tests, the behaviours with a [Timeout], one after another in the running scene:
/// each on its own GameObject, the frames run until it calls IntegrationTest.Pass() or its timeout ends.
/// </summary>
public static class IntegrationTests
{
	/// <summary>One line per test as it ends: "PASS name" or "FAIL name (timeout N s)".</summary>
	public static IEnumerable<string> Run()
	{
		// The start (config, dictionary, the map load that drops temporary handlers) is over first.
		Host.RunUntil(() => Root.I.ServerConfig.Ready, 10);
		foreach (var type in typeof(Root).Assembly.GetTypes().Where(t => t.IsDefined(typeof(TimeoutAttribute))).OrderBy(t => t.Name))
		{
			float timeout = type.GetCustomAttribute<TimeoutAttribute>().Seconds;
			lock (IntegrationTest.Passed) IntegrationTest.Passed.Remove(type.Name);
			var test = new GameObject(type.Name);
			test.AddComponent(type);
			bool passed = Host.RunUntil(() => { lock (IntegrationTest.Passed) return IntegrationTest.Passed.Contains(type.Name); }, timeout);
			Object.Destroy(test);
			yield return passed ? "PASS " + type.Name : "FAIL " + type.Name + " (timeout " + timeout + " s)";
		}
	}
}
