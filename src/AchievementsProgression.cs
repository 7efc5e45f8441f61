/*
 * Tracks one player's achievement state as JSON-serializable data: named counters, the ids of
 * completed achievements, and a start time. UpdateAchievement is the main entry point. It creates
 * a counter on first use, then either adds to it or sets it. It then checks every definition from
 * AchievementsManager whose Signal equals the counter id. Reaching the goal reports 100 to
 * SocialPlatformsManager; an absolute update that drops below the goal reports 0 and un-completes
 * the achievement. AchievementsManager's definitions must be loaded for anything to complete.
 */
using UnityEngine;
using System.Collections.Generic;
using CloudOnce;
using Newtonsoft.Json;
using SocialPlatforms;

public class AchievementsProgressionModel
{

	/// <summary>
	/// Completed achievements.
	/// </summary>
	[JsonProperty("completedAchievements")]
	public List<string> CompletedAchievements = new List<string>();

	/// <summary>
	/// Start time.
	/// </summary>
	[JsonProperty("startTime")]
	public System.DateTime StartTime =  System.DateTime.MinValue;
	
	//this allow to save achievement progression
	[JsonProperty("achievementCounters")]
	public List<AchievementCounter> AchievementCounters = new List<AchievementCounter>();
		
	/// <summary>
	/// Sets StartTime to today's date at midnight and clears completions, but every counter keeps
	/// its value.
	/// </summary>
	public void ResetChallenges()
	{
		StartTime = System.DateTime.Today;
		CompletedAchievements.Clear();
	}

	public bool IsInAchievementCounters(string id)
	{
		foreach (var achievementCounter in AchievementCounters)
		{
			if (achievementCounter.Id == id)
			{
				return true;
			}
		}
		return false;
	}

	public AchievementCounter GetAchievementCounter(string id)
	{
		foreach (var achievementCounter in AchievementCounters)
		{
			if (achievementCounter.Id == id)
			{
				return achievementCounter;
			}
		}
		return null;
	}

	/// <summary>
	/// Removes only the first counter with the id and reports whether one was found.
	/// </summary>
	public bool RemoveAchievementCounter(string id)
	{
		for (int nIter = 0; nIter < AchievementCounters.Count; nIter++)
		{
			if(AchievementCounters[nIter].Id == id)
			{
				AchievementCounters.RemoveAt(nIter);
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Example: counter "kills" at 3 and a definition with Signal "kills" and Goal 5. Calling
    /// UpdateAchievement("kills", 2) makes 5, and 5 &gt;= 5 completes it. A later call with val 4,
    /// absolute true and allowLower true sets 4, and since 4 &lt; 5 and the achievement is
    /// completed, it is reset.
    /// </summary>
    public void UpdateAchievement(string counter, int val = 1, bool absolute = false, bool allowLower = false)
    {
        bool achievementIsInCounter = IsInAchievementCounters(counter);
        if (!achievementIsInCounter)
        {
            AchievementCounter newAchCounter = new AchievementCounter();
            newAchCounter.Id = counter;
            newAchCounter.Value = 0L;
            AchievementCounters.Add(newAchCounter);
        }
        foreach (AchievementCounter ach in AchievementCounters)
        {
            if (ach.Id == counter)
            {
                if (absolute)
                {
                    // Without allowLower an absolute update can only raise the value: with value 7
                    // and val 3 it stays 7.
                    if (allowLower || val > ach.Value)
                    {
                        ach.Value = val;
                    }
                }
                else
                {
                    ach.Value = ach.Value + val;
                }
                foreach (Achievement achievement in AchievementsManager.Instance.Achievements)
                {
                    // The CompletedAchievements check keeps an achievement from being reported
                    // again on each later increment past its goal.
                    if (ach.Id == achievement.Signal && ach.Value >= achievement.Goal && !CompletedAchievements.Contains(achievement.Id))
                    {
                        CompleteAchievement(achievement);
                    }
                    else if (allowLower && absolute)
                    {
                        if (ach.Id == achievement.Signal && ach.Value < achievement.Goal && CompletedAchievements.Contains(achievement.Id))
                        {
                            ResetAchievement(achievement);
                        }
                    }
                }
                // Only the first counter with this id is updated.
                break;
            }
        }
    }

	public long GetValueOfAchievementCounter(string achivementId)
	{		
		foreach (var achievementCounter in AchievementCounters)
		{
			if (achievementCounter.Id == achivementId)
			{
				return achievementCounter.Value;
			}
		}		
		// An unknown counter reads as 0, the same value a newly created counter starts with.
		return 0;
	}

	private void ResetAchievement(Achievement achievement)
	{
        CompletedAchievements.Remove(achievement.Id);
		// Reports 0 progress, using the iOS id on iPhone and the Android id on every other
		// platform.
		SocialPlatformsManager.Instance.ReportAchievementProgress(Application.platform == RuntimePlatform.IPhonePlayer ? achievement.IosID : achievement.AndroidID, 0, null);        
	}

    private void CompleteAchievement(Achievement achievement, bool register = true)
    {
		// Callers pass false when replaying stored completions, so the id is not added to the list
		// a second time.
		if (register)
		{
        	CompletedAchievements.Add(achievement.Id);
		}
		SocialPlatformsManager.Instance.ReportAchievementProgress(Application.platform == RuntimePlatform.IPhonePlayer ? achievement.IosID : achievement.AndroidID, 100, null);
        Debug.Log("<color=green>" + string.Format("Achievement completed : {0}", achievement.Id) + "</color>");
    }

	public bool IsAchievementCompleted(string id)
	{
		foreach (string str in CompletedAchievements)
		{
			if (str == id)
			{
				return true;
			}
		}

		return false;
	}
    
	/// <summary>
	/// Re-sends 100 progress for every stored completion; ids with no loaded definition are
	/// skipped.
	/// </summary>
	public void RefreshAchievementsComplitionOnSocialPlatforms()
	{
		if (CompletedAchievements != null && CompletedAchievements.Count > 0)
		{
			foreach (string id in CompletedAchievements)
			{
				Achievement achievement = AchievementsManager.Instance.GetAchievementByID(id);
				if (achievement != null)
				{
					CompleteAchievement(achievement, false);
				}
			}
		}
	}
}

/// <summary>
/// One persisted counter: an id that definitions match through their Signal, and its running value.
/// </summary>
public class AchievementCounter
{
	/// <summary>
	/// Goal id.
	/// </summary>
	[JsonProperty("id")]
	public string Id;

	/// <summary>
	/// Value.
	/// </summary>
	[JsonProperty("value")]
	public SecureValue<long> Value = 0L;
}
