using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Loads the texts of a language from Resources/Localization/[code].json and localizes keys with them.
/// </summary>
public class LocalizationManager
{
	private const string DefaultLanguage = "en";

	private static LocalizationManager _instance = new LocalizationManager();
	public static LocalizationManager Instance
	{
		get { return _instance; }
	}

	private Dictionary<string, string> _texts = new Dictionary<string, string>();

	/// <summary>
	/// Code of the loaded language; null until one is loaded.
	/// </summary>
	public string LanguageCodeSuffix { get; private set; }

	/// <summary>
	/// Loads the language kept in the save, else the device's, then calls back.
	/// </summary>
	public void LoadLocalization(CallbackInvoker.EventCallback loadingComplete)
	{
		string languageCode = HyperCubeSaveManager.Instance.GameSaveContainer.LanguageCode;
		if (string.IsNullOrEmpty(languageCode))
		{
			languageCode = NativeFeaturesManager.Instance.GetDeviceLanguageCode();
		}
		LoadTexts(languageCode);

		if (loadingComplete != null)
		{
			loadingComplete(null);
		}
	}

	/// <summary>
	/// Switches to a language and keeps the choice in the save.
	/// </summary>
	public void LoadLocalization(string languageCode)
	{
		LoadTexts(languageCode);
		HyperCubeSaveManager.Instance.GameSaveContainer.LanguageCode = LanguageCodeSuffix;
		HyperCubeSaveManager.Instance.SaveToDisk();
	}

	/// <summary>
	/// The text of the key in the loaded language, or the key itself when it has none.
	/// </summary>
	public string Localize(string key)
	{
		string text;
		if (key != null && _texts.TryGetValue(key, out text))
		{
			return text;
		}
		return key;
	}

	private void LoadTexts(string languageCode)
	{
		TextAsset file = Resources.Load<TextAsset>("Localization/" + languageCode);
		if (file == null)
		{
			Debug.LogWarning("No localization for " + languageCode + ", using " + DefaultLanguage);
			languageCode = DefaultLanguage;
			file = Resources.Load<TextAsset>("Localization/" + languageCode);
		}
		_texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(file.text);
		LanguageCodeSuffix = languageCode;
	}
}
