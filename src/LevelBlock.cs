using UnityEngine;

/// <summary>
/// One block of a level segment, and the object that shows it.
/// </summary>
public class LevelBlock
{
	public BlockType Type;
	public int BG;
	public LevelSegment Segment;
	public GameObject AssociatedBlock;
	public bool Cactus;

	public LevelBlock(BlockType type, LevelSegment segment)
	{
		Type = type;
		Segment = segment;
	}

	public bool IsEmpty
	{
		get { return Type == BlockType.empty || Type == BlockType.emptyStairs; }
	}

	public bool IsStairs
	{
		get { return Type == BlockType.stairs || Type == BlockType.emptyStairs || Type == BlockType.sawStairs || Type == BlockType.fallingStairs; }
	}

	public bool IsFalling
	{
		get { return Type == BlockType.fallingBlock || Type == BlockType.fallingStairs; }
	}

	public bool isMoving
	{
		get { return Type == BlockType.movingBlock; }
	}

	/// <summary>
	/// Raises the spikes of the block's object.
	/// </summary>
	public void RaiseSpikes()
	{
		Animator animator = AssociatedBlock != null ? AssociatedBlock.GetComponentInChildren<Animator>() : null;
		if (animator != null)
		{
			animator.SetTrigger("Raise");
		}
	}
}
