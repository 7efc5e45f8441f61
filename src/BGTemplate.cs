using System;
using UnityEngine;

/// <summary>
/// The prefabs and ambiences of one background.
/// </summary>
[Serializable]
public class BGTemplate
{
	public GameObject Entrance;
	public GameObject[] BlockTemplates;
	public GameObject[] PillarsTemplate;
	public GameObject[] PeaksTemplate;
	public GameObject StairsTemplate;
	public GameObject SpikeTemplate;
	public GameObject SlowTemplate;
	public GameObject TurnBlockTemplate;
	public GameObject[] Torches;
	public BGAmbience[] Ambiences;
}
