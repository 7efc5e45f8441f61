using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// Manages a pool of GameObjects.
/// Maintain states, resuse as much object as possible
/// Can be used as a Singleton, through Instance property.
/// </summary>
public class PoolManager
{
	/// <summary>
	/// The root GameObject for all pools, wich can be enable/disable.
	/// </summary>
	private GameObject _poolRoot;

	/// <summary>
	/// The internal pool dictionary. Associates a GameObject with a Game
	/// object queue representing a pool of GameObjects
	/// </summary>
	private Dictionary<string, PooledRessource> _pools = new Dictionary<string, PooledRessource>();

	/// <summary>
	/// The internal dictionary that associates
	/// a GameObject with the pool it is from.
	/// It makes releasing objects faster than searching the list.
	/// </summary>
	private Dictionary<GameObject, string> _issuedObjects = new Dictionary<GameObject, string>();

	/// <summary>
	/// The lifetime timers of issued objects, cancelled when the object is released.
	/// </summary>
	private Dictionary<GameObject, Tween> _lifeTimers = new Dictionary<GameObject, Tween>();

	/// <summary>
	/// Initializes a new instance of the <see cref="PoolManager"/> class.
	///   Private constructor to fulfill singleton pattern
	///   Creates the root for the pools.
	/// </summary>
	private PoolManager()
	{
		if (_poolRoot == null)
		{
			GameObject poolRootGameObject = GameObject.Find("GameObjectPools");
			if (poolRootGameObject != null)
			{
				GameObject.Destroy(poolRootGameObject);
			}
			_poolRoot = new GameObject("GameObjectPools");
			_poolRoot.SetActive(false);
			GameObject.DontDestroyOnLoad(_poolRoot);
		}
	}

	/// <summary>
	/// Store a unique instance of this class
	/// </summary>
	private static PoolManager _instance = new PoolManager();

	/// <summary>
	/// Gets the instance od this class.
	/// Needed by the singleton pattern.
	/// Use it. The instance is created up front, so you don't ever have to check for null.
	/// </summary>
	/// <value>Unique instance of PoolManager.</value>
	public static PoolManager Instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// Destroys a pooled ressource
	/// All children pooled objects are destroyed as well
	/// </summary>
	~PoolManager()
	{
		if (_poolRoot != null)
		{
			GameObject.Destroy(_poolRoot);
			_poolRoot = null;
		}
	}

	/// <summary>
	/// Gets a pool associated to a resource path
	/// If a pool is not found, create and store a new one.
	/// </summary>
	/// <returns>The pool.</returns>
	/// <param name="prefabName">Resource path.</param>
	private PooledRessource GetPool(string prefabName)
	{
		PooledRessource pool = null;
		if (!_pools.TryGetValue(prefabName, out pool))
		{
			pool = new PooledRessource();
			_pools[prefabName] = pool;
			pool.ressource = Resources.Load(prefabName) as GameObject;
		}
		return pool;
	}

	/// <summary>
	/// Instantiate the specified prefabName with a position and a rotation for a certain duration in a pool.
	/// </summary>
	/// <returns>A GameObject instance of a prefab inside the pool</returns>
	/// <param name="prefabName">Resource path of the prefab to pool.</param>
	/// <param name="pos">Initial position.</param>
	/// <param name="rot">Initial rotation.</param>
	public GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, float lifeTime)
	{
		GameObject res = Instantiate(prefabName, position, rotation);
		if (res != null)
		{
			_lifeTimers[res] = DOVirtual.DelayedCall(lifeTime, () => { OnLifeTimeOver(res); }, true);
		}
		return res;
	}

	/// <summary>
	/// Raises the life time over event.
	/// </summary>
	/// <param name="obj">Object whose life time is over.</param>
	private void OnLifeTimeOver(GameObject obj)
	{
		Release(obj);
	}

	/// <summary>
	/// Instantiate the specified prefabName in a pool.
	/// </summary>
	/// <returns>A GameObject instance of a prefab inside the pool.</returns>
	/// <param name="prefabName">Resource path of the prefab to pool.</param>
	public GameObject Instantiate(string prefabName)
	{
		return Instantiate(prefabName, Vector3.zero, Quaternion.identity);
	}

	/// <summary>
	/// Gets an GameObject inside the pool with a specified position and rotation.
	/// </summary>
	/// <returns>A GameObject for a specified class</returns>
	/// <param name="prefabName">Resource path of the prefab to pool.</param>
	/// <param name="pos">New initial position.</param>
	/// <param name="rot">New initial rotation.</param>
	public GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
	{
		GameObject result = null;
		PooledRessource pool = GetPool(prefabName);
		if (pool.pool.Count == 0)
		{
			result = pool.ressource != null ? GameObject.Instantiate(pool.ressource) : null;
		}
		else
		{
			result = pool.pool.Dequeue();
		}

		if (result != null)
		{
			_issuedObjects[result] = prefabName;
			result.transform.localPosition = position;
			result.transform.localRotation = rotation;
			result.transform.localScale = pool.ressource.transform.localScale;
			result.name = GetPrefabNameWithoutPath(prefabName) + "(pooled)";
			result.tag = "PooledResource";
			BeginService(result);
		}
		else
		{
			Debug.LogWarning("Pool manager using null object");
		}
		return result;
	}

	public void ReleaseAll(string prefabName)
	{
		GameObject[] pooled = GameObject.FindGameObjectsWithTag("PooledResource");
		prefabName = GetPrefabNameWithoutPath(prefabName);
		if (prefabName != null && pooled != null && pooled.Length > 0)
		{
			foreach (GameObject obj in pooled)
			{
				if (obj.name == prefabName + "(pooled)")
				{
					Release(obj);
				}
			}
		}
	}

	/// <summary>
	/// Removes the path of a prefab name to get only the prefab name
	/// </summary>
	/// <returns>Name of the prefab alone in a string</returns>
	/// <param name="strPath">Resource path of the prefab.</param>
	private string GetPrefabNameWithoutPath(string strPath)
	{
		string[] strSplit = strPath.Split('/');
		if (strSplit.Length > 0)
		{
			return (strSplit[strSplit.Length - 1]);
		}
		return null;
	}

	/// <summary>
	/// Release the specified GameObject and puts to rest in the pool.
	/// </summary>
	/// <param name="obj">Target GameObject</param>
	public void Release(GameObject obj)
	{
		Tween lifeTimer = null;
		if (_lifeTimers.TryGetValue(obj, out lifeTimer))
		{
			lifeTimer.Kill();
			_lifeTimers.Remove(obj);
		}

		string prefabName = null;
		if (!_issuedObjects.TryGetValue(obj, out prefabName))
		{
			GameObject.Destroy(obj);
			return;
		}
		_issuedObjects.Remove(obj);

		PooledRessource pool = GetPool(prefabName);
		pool.pool.Enqueue(obj);
		EndService(obj);
	}

	/// <summary>
	/// Forks a certain amount of GameObjects and put them in a pool, ready to be used.
	/// </summary>
	/// <param name="prefabName">Resource path of the prefab to preWarm</param>
	/// <param name="amount">Amount of GameObject to preWarm</param>
	public void PreWarm(string prefabName, int amount)
	{
		PooledRessource pool = GetPool(prefabName);
		if (pool.pool.Count >= amount) return;

		List<GameObject> lstObjs = new List<GameObject>();
		for (int index = 0; index < amount; index++)
		{
			lstObjs.Add(Instantiate(prefabName));
		}

		foreach (GameObject obj in lstObjs)
		{
			Release(obj);
		}

		lstObjs.Clear();
		lstObjs = null;
	}

	/// <summary>
	/// Destroy a whole pool, with its content 
	/// </summary>
	/// <param name="prefabName">Resource path of the prefab that is used to create the pool</param>
	public void Destroy(string prefabName)
	{
		PooledRessource pool = null;
		if (_pools.TryGetValue(prefabName, out pool))
		{
			while (pool.pool.Count > 0)
			{
				GameObject.Destroy(pool.pool.Dequeue());
			}
			_pools.Remove(prefabName);
		}
	}

	public void DestroyAll(bool destroyGameObjects = true, bool destroyIssued = false)
	{
		if (destroyGameObjects && destroyIssued)
		{
			//there might still remain some holes in the memory. return to zero by destroying all pooled objects
			foreach (KeyValuePair<GameObject, string> objPathPair in _issuedObjects)
			{
				GameObject.Destroy(objPathPair.Key);
			}
			_issuedObjects.Clear();
		}

#if UNITY_EDITOR
		int destroyedQueueCount = 0;
#endif
		foreach (KeyValuePair<string, PooledRessource> pair in _pools)
		{
			while (destroyGameObjects && pair.Value.pool.Count > 0)
			{
				GameObject.Destroy(pair.Value.pool.Dequeue());
#if UNITY_EDITOR
				destroyedQueueCount++;
#endif
			}

			pair.Value.pool.Clear();
			pair.Value.ressource = null;
		}
#if UNITY_EDITOR
		Debug.Log("DestroyAll removed " + destroyedQueueCount + " from queues, " + _issuedObjects.Count + " from issued objects");
#endif
		_pools.Clear();
	}

	/// <summary>
	/// Begins the service on an object.
	/// Allows to take an object outside the pool
	/// </summary>
	/// <param name="result">Result.</param>
	private void BeginService(GameObject result)
	{
		PoolableMonoBehaviour poolable = result.GetComponent<PoolableMonoBehaviour>();
		result.transform.SetParent(null, false);
		result.SetActive(true);
		if (poolable != null)
		{
			poolable.BeginService();
		}
	}

	/// <summary>
	/// End the service, returns an object to the pool
	/// </summary>
	/// <param name="result">Result.</param>
	private void EndService(GameObject result)
	{
		if (result != null)
		{
			PoolableMonoBehaviour poolable = result.GetComponent<PoolableMonoBehaviour>();
			if (poolable != null)
			{
				poolable.EndService();
			}
			result.SetActive(false);
			try
			{
				result.transform.SetParent(_poolRoot.transform, false);
			}
			catch
			{
				Debug.LogWarning("Failed releasing " + result.name);
			}
		}
	}

	/// <summary>
	/// Object mapped in the dictionary which represent a pool
	/// </summary>
	private class PooledRessource
	{
		public GameObject ressource;
		public Queue<GameObject> pool = new Queue<GameObject>();
	}
}
