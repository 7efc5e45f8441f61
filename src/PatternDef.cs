/// <summary>
/// A pattern of blocks that can appear from a number of segments on. Laid as stairs, its block, empty, saw
/// and falling blocks become their stairs kinds.
/// </summary>
public class PatternDef
{
	public int AppearAt;
	public BlockType[] Blocks;

	public PatternDef(int appearAt, BlockType[] blocks, bool stairs)
	{
		AppearAt = appearAt;
		Blocks = new BlockType[blocks.Length];
		for (int i = 0; i < blocks.Length; i++)
		{
			Blocks[i] = stairs ? AsStairs(blocks[i]) : blocks[i];
		}
	}

	private static BlockType AsStairs(BlockType type)
	{
		switch (type)
		{
			case BlockType.block:
				return BlockType.stairs;
			case BlockType.empty:
				return BlockType.emptyStairs;
			case BlockType.sawBlock:
				return BlockType.sawStairs;
			case BlockType.fallingBlock:
				return BlockType.fallingStairs;
			default:
				return type;
		}
	}
}
