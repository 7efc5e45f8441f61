using System.IO;
using UnityEngine;

/// <summary>
/// Keeps JSON objects in the persistent data folder: "X.json" is the file X.wtf.
/// </summary>
public class FileManager
{
	private static FileManager _instance = new FileManager();
	public static FileManager Instance
	{
		get { return _instance; }
	}

	private string GetPath(string fileName)
	{
		return Path.Combine(Application.persistentDataPath, Path.GetFileNameWithoutExtension(fileName) + ".wtf");
	}

	/// <summary>
	/// Reads an object; null when the file is missing or unreadable.
	/// </summary>
	public T GetJSONObject<T>(string fileName) where T : class
	{
		try
		{
			using (StreamReader reader = new StreamReader(GetPath(fileName)))
			{
				return HypercubeUtils.GetSerializer().Deserialize(reader, typeof(T)) as T;
			}
		}
		catch (System.Exception ex)
		{
			Debug.Log("Could not read " + fileName + " : " + ex.Message);
			return null;
		}
	}

	public void SaveJSONObject<T>(string fileName, T obj)
	{
		using (StreamWriter writer = new StreamWriter(GetPath(fileName)))
		{
			HypercubeUtils.GetSerializer().Serialize(writer, obj);
		}
	}
}
