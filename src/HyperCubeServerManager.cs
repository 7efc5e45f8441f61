using System;
using System.Collections;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Talks to the game's backend at HyperCubeSettings.BackendURL: logs the device in and keeps the save
/// there. Requests wait in a coroutine, so callbacks come in the frame loop.
/// </summary>
public class HyperCubeServerManager
{
	private static HyperCubeServerManager _instance = new HyperCubeServerManager();
	public static HyperCubeServerManager Instance
	{
		get { return _instance; }
	}

	private static HttpClient _client = new HttpClient();

	/// <summary>
	/// Logs the device in and keeps its user id; calls back also when the backend cannot be reached.
	/// </summary>
	public void InitializeBackend(CallbackInvoker.EventCallback callback)
	{
		JObject request = new JObject { ["deviceId"] = NativeFeaturesManager.Instance.GetDeviceUID() };
		CallbackInvoker.Instance.StartCoroutine(Post("login", request, answer =>
		{
			if (answer != null)
			{
				LocalRegistryManager.GetLocalRegistry().Account.UserId = (string)answer["userId"];
				LocalRegistryManager.SaveLocalRegistry();
			}
			if (callback != null)
			{
				callback(answer != null);
			}
		}));
	}

	/// <summary>
	/// Sends the save, stamped one higher; the backend keeps the one with the higher stamp, and a newer
	/// one from the backend replaces the local save.
	/// </summary>
	public void SaveGameToBackend(CallbackInvoker.EventCallback callback)
	{
		HyperCubeGameSaveContainer save = HyperCubeSaveManager.Instance.GameSaveContainer;
		save.Stamp = save.Stamp + 1;
		HyperCubeSaveManager.Instance.SaveToDisk();

		JObject request = new JObject
		{
			["userId"] = LocalRegistryManager.GetLocalRegistry().Account.UserId,
			["save"] = JObject.FromObject(save, HypercubeUtils.GetSerializer())
		};
		CallbackInvoker.Instance.StartCoroutine(Post("save", request, answer =>
		{
			if (answer != null)
			{
				HyperCubeGameSaveContainer kept = answer["save"].ToObject<HyperCubeGameSaveContainer>(HypercubeUtils.GetSerializer());
				if (kept.Stamp > HyperCubeSaveManager.Instance.GameSaveContainer.Stamp)
				{
					Debug.Log("A newer save came from the backend");
					HyperCubeSaveManager.Instance.UpdateGameSave(kept);
				}
			}
			if (callback != null)
			{
				callback(answer != null);
			}
		}));
	}

	/// <summary>
	/// Answers null when the backend fails or does not answer within Config.BackendRequestTimeout. The wait
	/// starts a frame after the request and blocks, so the answer always comes in the same frame.
	/// </summary>
	private IEnumerator Post(string call, JObject request, Action<JObject> answered)
	{
		StringContent content = new StringContent(request.ToString(Formatting.None), Encoding.UTF8, "application/json");
		Task<HttpResponseMessage> post = _client.PostAsync(HyperCubeSettings.Instance.BackendURL + call, content);
		yield return null;

		JObject answer = null;
		try
		{
			if (post.Wait(TimeSpan.FromSeconds(LocalRegistryManager.GetLocalRegistry().Config.BackendRequestTimeout)))
			{
				string body = post.Result.Content.ReadAsStringAsync().Result;
				if (post.Result.IsSuccessStatusCode)
				{
					answer = JObject.Parse(body);
				}
				else
				{
					Debug.LogWarning("Backend refused " + call + " : " + body);
				}
			}
			else
			{
				Debug.LogWarning("Backend timed out on " + call);
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Backend unreachable on " + call + " : " + ex.GetBaseException().Message);
		}
		answered(answer);
	}
}
