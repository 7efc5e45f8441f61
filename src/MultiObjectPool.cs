using UnityEngine;

/// <summary>
/// A pool over several templates: each copy comes from one of them at random.
/// </summary>
public class MultiObjectPool
{
	private ObjectPool[] _pools;

	public MultiObjectPool(GameObject[] templates, int prewarm, int max)
	{
		_pools = new ObjectPool[templates.Length];
		for (int i = 0; i < templates.Length; i++)
		{
			_pools[i] = new ObjectPool(templates[i], prewarm, max);
		}
	}

	public GameObject Instantiate()
	{
		return _pools[Random.Range(0, _pools.Length)].Instantiate();
	}

	public GameObject Instantiate(Vector3 position, Quaternion rotation, Transform parent)
	{
		return _pools[Random.Range(0, _pools.Length)].Instantiate(position, rotation, parent);
	}
}
