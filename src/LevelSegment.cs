using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A straight run of blocks of the path; the path turns between two segments.
/// </summary>
public class LevelSegment
{
	private const float FireBallChance = 0.2f;
	private const float StairsChance = 0.3f;
	private const float CactusChance = 0.3f;

	public LevelBlock[] Blocks;
	public Vector3 StartPosition;
	public Vector3 EndPosition;
	public bool GoingRight;
	public bool HasFireBall;
	public bool PointCounted;

	public List<GameObject> Elements = new List<GameObject>();
	public List<GameObject> Saws = new List<GameObject>();
	public List<GameObject> Cactus = new List<GameObject>();
	public List<GameObject> Coins = new List<GameObject>();

	private LevelSegment(List<BlockType> types)
	{
		Blocks = new LevelBlock[types.Count];
		for (int i = 0; i < types.Count; i++)
		{
			Blocks[i] = new LevelBlock(types[i], this);
		}
	}

	/// <summary>
	/// n plain blocks.
	/// </summary>
	public static LevelSegment GenerateStraight(int n)
	{
		return new LevelSegment(new List<BlockType>(new BlockType[n]));
	}

	/// <summary>
	/// Two plain blocks, then the pattern.
	/// </summary>
	public static LevelSegment GenerateNew(PatternDef pattern, bool cactus, bool noFireBall)
	{
		List<BlockType> types = new List<BlockType> { BlockType.block, BlockType.block };
		types.AddRange(pattern.Blocks);
		return Finish(new LevelSegment(types), cactus, noFireBall);
	}

	/// <summary>
	/// min to max blocks, each plain or stairs at random.
	/// </summary>
	public static LevelSegment GenerateNew(int min, int max, bool noFireBall, bool cactus = false)
	{
		List<BlockType> types = new List<BlockType>();
		int count = Random.Range(min, max + 1);
		for (int i = 0; i < count; i++)
		{
			types.Add(Random.value < StairsChance ? BlockType.stairs : BlockType.block);
		}
		return Finish(new LevelSegment(types), cactus, noFireBall);
	}

	private static LevelSegment Finish(LevelSegment segment, bool cactus, bool noFireBall)
	{
		segment.HasFireBall = !noFireBall && Random.value < FireBallChance;
		if (cactus)
		{
			for (int i = 2; i < segment.Blocks.Length; i++)
			{
				segment.Blocks[i].Cactus = segment.Blocks[i].Type == BlockType.block && Random.value < CactusChance;
			}
		}
		return segment;
	}

	/// <summary>
	/// There is ground on both sides of the block.
	/// </summary>
	public bool CanBeDoubleJumped(int i)
	{
		return i > 0 && i < Blocks.Length - 1 && !Blocks[i - 1].IsEmpty && !Blocks[i + 1].IsEmpty;
	}

	/// <summary>
	/// Number of blocks from i to the next block one can stand on, -1 when the segment has none.
	/// </summary>
	public int leapDistance(int i)
	{
		for (int next = i + 1; next < Blocks.Length; next++)
		{
			if (!Blocks[next].IsEmpty)
			{
				return next - i;
			}
		}
		return -1;
	}
}
