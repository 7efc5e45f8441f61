using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Loads the local registry once (a new one when there is none) with the game config, and saves it.
/// </summary>
public static class LocalRegistryManager
{
	private const string RegistryFile = "LocalRegistry.json";

	private static LocalRegistry _registry;

	public static LocalRegistry GetLocalRegistry()
	{
		if (_registry == null)
		{
			_registry = FileManager.Instance.GetJSONObject<LocalRegistry>(RegistryFile);
			if (_registry == null)
			{
				_registry = new LocalRegistry();
			}

			TextAsset config = Resources.Load<TextAsset>("GameConfig");
			_registry.Config = config != null ? JsonConvert.DeserializeObject<GameConfig>(config.text) : new GameConfig();
		}
		return _registry;
	}

	public static void SaveLocalRegistry()
	{
		FileManager.Instance.SaveJSONObject(RegistryFile, GetLocalRegistry());
	}
}
