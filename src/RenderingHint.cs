using UnityEngine;

public class RenderingHint : MonoBehaviour
{
	public int renderingOrder;

	public bool Recursive = true;

	// Use this for initialization
	void Start()
	{
		InitRendering(gameObject);

		if (Recursive)
		{
			// Only direct children are covered, not deeper descendants.
			for (int index = 0; index < transform.childCount; index++)
			{
				InitRendering(transform.GetChild(index).gameObject);
			}
		}
	}

	private void InitRendering(GameObject gameObject)
	{
		Renderer renderer = gameObject.GetComponent<Renderer>();
		if (renderer)
		{
			// Reading material gives this renderer its own copy, so the shared material keeps its
			// queue.
			Material mat = renderer.material;

			if (mat != null)
			{
				InitRendering(mat);
			}
		}
	}

	private void InitRendering(Material mat)
	{
		mat.renderQueue = mat.shader.renderQueue + renderingOrder;
	}
}
