using System;
using UnityEngine;

/// <summary>
/// The colours and light of a background.
/// </summary>
[Serializable]
public class BGAmbience
{
	public Color BGColor;
	public Color LightColor;
	public float LightIntensity = 1f;
	public Color AmbientColor;
	public float CharacterBoost;
}
