/// <summary>
/// The kinds of block a level segment is made of.
/// </summary>
public enum BlockType
{
	block,
	empty,
	spikes,
	stairs,
	emptyStairs,
	sawBlock,
	sawStairs,
	fallingBlock,
	fallingStairs,
	movingBlock,
	slow,
	turnBlock
}
