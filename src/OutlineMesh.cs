using UnityEngine;

/// <summary>
/// The outline of an object, shown or hidden.
/// </summary>
public class OutlineMesh : MonoBehaviour
{
	public GameObject Outline;

	public void Init(bool show)
	{
		if (Outline != null)
		{
			Outline.SetActive(show);
		}
	}
}
