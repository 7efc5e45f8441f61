using UnityEngine;

/// <summary>
/// Links a block's object to the level block it shows.
/// </summary>
public class BlockScript : MonoBehaviour
{
	public LevelBlock Block;
}
