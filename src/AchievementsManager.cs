/*
 * Loads the achievement definitions from a Resources text asset named Achievements and makes them
 * available through a scene singleton. A caller invokes the public LoadAchievementsDefinition with
 * an optional callback; the callback is stored and a coroutine is started on CallbackInvoker. That
 * coroutine waits for the asynchronous load, parses the JSON into the Achievements list, then
 * fires and clears the callback. Awake must run first so that Instance is set and the list is not
 * null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using CloudOnce;
using SocialPlatforms;

public class AchievementsManager : MonoBehaviour {

	static AchievementsManager _instance;
	public List<Achievement> Achievements;
    /// <summary>
    /// Holds the callback of the latest load request; the coroutine invokes it once with a null
    /// argument and then clears it.
    /// </summary>
    private CallbackInvoker.EventCallback _loadingComplete;
    public static AchievementsManager Instance
	{
		get { return _instance; }
	}
			
	void Awake()
	{
		_instance = this;
		if (Achievements == null)
		{
			Achievements = new List<Achievement>();
		}		
	}

    /// <summary>
    /// Loads the achievements definition
    /// </summary>
    /// <returns></returns>
    private IEnumerator LoadAchievementsAsync()
    {
        ResourceRequest request = Resources.LoadAsync<TextAsset>("Achievements");

        yield return request;

        // A missing asset still reaches the callback below, so the caller is told loading finished
        // even though the list stays as it was.
        if (request == null || request.asset == null)
        {
            Debug.LogWarning("Achievements file not found");
        }
        else
        {
            LoadAchievementsDefinition((request.asset as TextAsset).text);
        }

        if (_loadingComplete != null)
        {
            Debug.Log("calling load complete for achievement manager");
            _loadingComplete.Invoke(null);
            _loadingComplete = null;
        }
        else
        {
            Debug.Log("callback is null on achievement manager");
        }
    }

    public void LoadAchievementsDefinition(CallbackInvoker.EventCallback loadingCallback = null)
    {
        _loadingComplete = loadingCallback;
        // Runs on CallbackInvoker's coroutine host, not on this component.
        CallbackInvoker.Instance.StartCoroutine(LoadAchievementsAsync());
    }

	void LoadAchievementsDefinition(string achievementsData)
	{
		if (!string.IsNullOrEmpty(achievementsData) )
		{
					var serializer = HypercubeUtils.GetSerializer();
					StringReader reader = new StringReader(achievementsData);
					// Replaces the whole list. If the text does not deserialize into a list, the
					// as-cast yields null, and the check below turns that into an empty list.
					Achievements = serializer.Deserialize(reader, typeof(List<Achievement>)) as List<Achievement>;
		}
		else
		{
            Debug.LogWarning("Achievements definition not found");
        }

		if (Achievements == null)
		{
			Achievements = new List<Achievement>();
		}
	}

	/// <summary>
	/// Linear search that returns the first definition with a matching Id. An unknown id or an
	/// empty list gives null, and with duplicate ids only the first entry is ever returned.
	/// </summary>
	public Achievement GetAchievementByID(string id)
	{
		if (Achievements == null || Achievements.Count == 0)
		{
			return null;
		}
		Achievement achievement = null;
		foreach (Achievement ach in Achievements)
		{
			if (ach.Id == id)
			{
				achievement = ach;
				break;
			}
		}
		return achievement;
	}
}
