using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Copies of one template, kept inactive for reuse. A copy goes back to the pool it came from.
/// </summary>
public class ObjectPool
{
	private static Dictionary<GameObject, ObjectPool> _origins = new Dictionary<GameObject, ObjectPool>();

	private GameObject _template;
	private Stack<GameObject> _free = new Stack<GameObject>();
	private int _max;

	public ObjectPool(GameObject template, int prewarm, int max)
	{
		_template = template;
		_max = max;
		for (int i = 0; i < prewarm; i++)
		{
			_free.Push(Create());
		}
	}

	private GameObject Create()
	{
		GameObject go = Object.Instantiate(_template);
		go.SetActive(false);
		_origins[go] = this;
		return go;
	}

	/// <summary>
	/// An active copy (GamePlayScript reads the components of a new block before it activates it).
	/// </summary>
	public GameObject Instantiate()
	{
		GameObject go = _free.Count > 0 ? _free.Pop() : Create();
		go.SetActive(true);
		return go;
	}

	/// <summary>
	/// An active copy under the parent, at that local position and rotation.
	/// </summary>
	public GameObject Instantiate(Vector3 position, Quaternion rotation, Transform parent)
	{
		GameObject go = Instantiate();
		go.transform.SetParent(parent, false);
		go.transform.localPosition = position;
		go.transform.localRotation = rotation;
		return go;
	}

	/// <summary>
	/// Back to its pool, inactive; destroyed when the pool is full or it came from no pool.
	/// </summary>
	public static void Release(GameObject go)
	{
		ObjectPool pool;
		if (go == null || !_origins.TryGetValue(go, out pool) || pool._free.Count >= pool._max)
		{
			if (go != null)
			{
				_origins.Remove(go);
				Object.Destroy(go);
			}
			return;
		}
		if (!pool._free.Contains(go))
		{
			go.SetActive(false);
			pool._free.Push(go);
		}
	}
}
