/// <summary>
/// An in-app offer of the config: the store's product behind it, consumable or not.
/// </summary>
public class Offer
{
	public string Id;
	public string ProductId;
	public bool Consumable;
}
