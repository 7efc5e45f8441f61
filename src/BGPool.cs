/// <summary>
/// The pools of one background's prefabs.
/// </summary>
public struct BGPool
{
	public MultiObjectPool BlockPool;
	public MultiObjectPool PillarsPool;
	public MultiObjectPool PeaksPool;
	public ObjectPool StairsPool;
	public ObjectPool SpikePool;
	public ObjectPool SlowPool;
	public ObjectPool TurnBlockPool;
	public MultiObjectPool TorchesPool;
}
