/*
 * On Start, raises the render queue of this object's material, and optionally of every
 * descendant's material, by renderingOrder above the shader's default.
 */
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
			InitChildren(transform);
		}
	}

	// Covers every descendant, not only direct children.
	private void InitChildren(Transform parent)
	{
		for (int index = 0; index < parent.childCount; index++)
		{
			InitRendering(parent.GetChild(index).gameObject);
			InitChildren(parent.GetChild(index));
		}
	}

	private void InitRendering(GameObject gameObject)
	{
		Renderer renderer = gameObject.GetComponent<Renderer>();
		if (renderer)
		{
			// Reading renderer.material gives this renderer its own material instance, so the
			// change leaves shared materials untouched.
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
