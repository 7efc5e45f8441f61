using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Calls back after a delay, by id so that a scheduled call can be cancelled. Its coroutines also
/// serve the platform's plain classes.
/// </summary>
public class CallbackInvoker : MonoBehaviour
{
	public delegate void EventCallback(object param);

	private static CallbackInvoker _instance;
	public static CallbackInvoker Instance
	{
		get { return _instance; }
	}

	private Dictionary<string, object> _scheduled = new Dictionary<string, object>();

	void Awake()
	{
		_instance = this;
	}

	/// <summary>
	/// Calls back after delay seconds of real time. A new call with the same id replaces the previous one.
	/// </summary>
	public void InvokeCallback(EventCallback callback, object param, float delay, string id = null)
	{
		object token = new object();
		if (id != null)
		{
			_scheduled[id] = token;
		}
		StartCoroutine(InvokeAfterDelay(callback, param, delay, id, token));
	}

	public void CancelScheduledCallback(string id)
	{
		_scheduled.Remove(id);
	}

	private IEnumerator InvokeAfterDelay(EventCallback callback, object param, float delay, string id, object token)
	{
		for (float waited = 0; waited < delay; waited += Time.unscaledDeltaTime)
		{
			yield return null;
		}

		if (id != null)
		{
			object current;
			if (!_scheduled.TryGetValue(id, out current) || current != token)
			{
				yield break;
			}
			_scheduled.Remove(id);
		}
		callback(param);
	}
}
