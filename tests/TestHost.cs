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

	public virtual void Dispose()
	{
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
