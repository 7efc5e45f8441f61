using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A playable character: its boulder, its voice, and the light boost of its renderers.
/// </summary>
public class CharacterScript : MonoBehaviour
{
	public GameObject AlternateBoulderPrefab;
	public float VoicePitch = 1f;
	public Color BaseColor = new Color(0.5f, 0.5f, 0.5f);

	private float _boost;

	/// <summary>
	/// Brightens the character's renderers: 0 keeps their base colour, 1 makes them white.
	/// </summary>
	public float Boost
	{
		get { return _boost; }
		set
		{
			_boost = value;
			List<Renderer> renderers = new List<Renderer>();
			GetComponentsInChildren<Renderer>(true, renderers);
			foreach (Renderer r in renderers)
			{
				r.material.color = Color.Lerp(BaseColor, Color.white, value);
			}
		}
	}
}
