using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Helpers of the platform.
/// </summary>
public static class HypercubeUtils
{
	/// <summary>
	/// Lists and objects read from JSON replace the defaults instead of adding to them.
	/// </summary>
	public static JsonSerializer GetSerializer()
	{
		return JsonSerializer.Create(new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace, Formatting = Formatting.Indented });
	}

	/// <summary>
	/// The component of the object, or of its descendant, that has that name.
	/// </summary>
	public static T FindComponent<T>(GameObject go, string childName)
	{
		foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
		{
			if (t.gameObject.name == childName)
			{
				return t.GetComponent<T>();
			}
		}
		return default(T);
	}

	public static float RandomFloat(float min, float max)
	{
		return Random.Range(min, max);
	}

	public static string RGBToHex(Color color)
	{
		return string.Format("#{0:X2}{1:X2}{2:X2}", Mathf.RoundToInt(color.r * 255), Mathf.RoundToInt(color.g * 255), Mathf.RoundToInt(color.b * 255));
	}

	public static string GetCurrentPlateform()
	{
		switch (Application.platform)
		{
			case RuntimePlatform.Android:
				return "android";
			case RuntimePlatform.IPhonePlayer:
				return "ios";
			default:
				return "editor";
		}
	}

	/// <summary>
	/// SHA-256 of the data with the secret hash code, in lowercase hex.
	/// </summary>
	public static string HashData(string data)
	{
		using (SHA256 sha = SHA256.Create())
		{
			byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(data + HyperCubeSettings.SecretHashCode));
			StringBuilder hex = new StringBuilder();
			foreach (byte b in hash)
			{
				hex.Append(b.ToString("x2"));
			}
			return hex.ToString();
		}
	}

	public static Texture2D ScreenShotCamera(int width, int height, Camera camera)
	{
		RenderTexture rt = new RenderTexture(width, height, 24);
		camera.targetTexture = rt;
		camera.Render();
		camera.targetTexture = null;
		return ScreenShotRenderer(width, height, rt);
	}

	public static Texture2D ScreenShotRenderer(int width, int height, RenderTexture rt)
	{
		RenderTexture.active = rt;
		Texture2D screen = new Texture2D(width, height, TextureFormat.RGB24, false);
		screen.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		screen.Apply();
		RenderTexture.active = null;
		return screen;
	}
}
