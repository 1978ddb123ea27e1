// The start program: the host's part (what the Unity scene and Resources would hold)
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

/// <summary>
/// Builds the scene and runs the frames; typed commands from stdin run between frames.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		if (Application.platform == RuntimePlatform.WebGLPlayer)
		{
			GamePage.Page.Attach();
		}
		Scene.Build();
		if (args.Length > 0 && args[0] == "integration-tests")
		{
			foreach (var result in IntegrationTests.Run())
			{
				Console.WriteLine(result);
			}
			Host.Quit();
			Environment.Exit(0);
		}

		var lines = new ConcurrentQueue<string>();
		var reader = new Thread(() =>
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				lines.Enqueue(line);
			}
			lines.Enqueue("quit");
		});
		reader.IsBackground = true;
		reader.Start();

		while (!Commands.Quit)
		{
			Host.Frame();
			while (!Commands.Quit && lines.TryDequeue(out var line))
			{
				Console.Write(Commands.Run(line));
			}
			Thread.Sleep(15);
		}
		Environment.Exit(0);
	}
}
