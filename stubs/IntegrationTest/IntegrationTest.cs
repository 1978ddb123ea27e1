// Stand-in for the integration-test tools: the test attributes and Pass(), which records the passing test behaviour's type.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

public static class IntegrationTest
{
	// Names of the test types that called Pass(); a test runner reads them.
	public static readonly HashSet<string> Passed = new HashSet<string>();

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void Pass()
	{
		var type = new StackTrace().GetFrame(1).GetMethod().DeclaringType;
		// A lambda's method sits in a compiler-made nested class; the test is the outer type.
		while (type.DeclaringType != null && type.Name.Contains("<")) type = type.DeclaringType;
		lock (Passed) Passed.Add(type.Name);
	}
}

[AttributeUsage(AttributeTargets.Class)]
public class TimeoutAttribute : Attribute
{
	public readonly float Seconds;
	public TimeoutAttribute(float seconds) { Seconds = seconds; }
}

[AttributeUsage(AttributeTargets.Class)]
public class DynamicTestAttribute : Attribute
{
	public readonly string SceneName;
	public DynamicTestAttribute(string sceneName) { SceneName = sceneName; }
}

[AttributeUsage(AttributeTargets.Class)]
public class SucceedWithAssertionsAttribute : Attribute { }
