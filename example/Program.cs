using UnityEngine;

/// <summary>The host's part: builds the scene the engine would load, runs frames, reads commands.</summary>
public static class Program
{
	public static int Main(string[] args)
	{
		EngineHost.GameAssembly = typeof(HyperCubeSettings).Assembly;
		EngineHost.Reset("playerdata");
		return 0;
	}
}
