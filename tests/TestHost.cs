using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts on an empty scene with its own data folder.</summary>
public abstract class EngineTest : IDisposable
{
	protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "hypercube-tests", Guid.NewGuid().ToString("N"));
	protected readonly StringWriter Log = new StringWriter();

	protected EngineTest()
	{
		EngineHost.GameAssembly = typeof(PoolManager).Assembly;
		EngineHost.Log = Log;
		EngineHost.Reset(DataPath, 1);
	}

	Backend.BackendServer _server;

	/// <summary>The game's server stand-in on a free port, with the settings pointed at it.</summary>
	protected Backend.BackendServer Server
	{
		get
		{
			if (_server == null) _server = Backend.BackendServer.OnFreePort();
			HyperCubeSettings.Instance.BackendURL = _server.Url;
			return _server;
		}
	}

	/// <summary>The platform object built as the scene has it, initialized, with its frames run.</summary>
	protected void StartPlatform()
	{
		Backend.BackendServer server = Server;
		SceneBuilder.BuildPlatform();
		bool done = false;
		HyperCubePlatform.Instance.InitPlatform(p => done = true);
		RunUntil(() => done && server.Saves.Count > 0);
		EngineHost.Run(0.5f);
	}

	protected static void RunUntil(Func<bool> condition, int maxFrames = 1200)
	{
		for (int i = 0; i < maxFrames && !condition(); i++) EngineHost.Step(1f / 60f);
		Assert.True(condition(), "condition not met in " + maxFrames + " frames");
	}

	public virtual void Dispose()
	{
		if (_server != null) _server.Dispose();
		EngineHost.Log = Console.Out;
		Directory.Delete(DataPath, true);
	}

	/// <summary>Writes a file under Resources/ beside the program for the test's length; restores what was there.</summary>
	protected IDisposable ResourceFile(string relativePath, byte[] content)
	{
		string path = Path.Combine(AppContext.BaseDirectory, "Resources", relativePath);
		byte[] before = File.Exists(path) ? File.ReadAllBytes(path) : null;
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		if (content == null) File.Delete(path); else File.WriteAllBytes(path, content);
		return new Restore(() => { if (before == null) File.Delete(path); else File.WriteAllBytes(path, before); });
	}

	class Restore : IDisposable
	{
		readonly Action _action;
		public Restore(Action action) { _action = action; }
		public void Dispose() { _action(); }
	}
}
