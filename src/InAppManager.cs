using Billing;
using UnityEngine;

/// <summary>
/// Purchases and restores the config's offers through the store's billing service.
/// </summary>
public class InAppManager
{
	private static InAppManager _instance = new InAppManager();
	public static InAppManager Instance
	{
		get { return _instance; }
	}

	public bool IsInAppAvailable
	{
		get { return BillingClient.IsReady; }
	}

	/// <summary>
	/// Calls back once for each owned non-consumable offer, then with null.
	/// </summary>
	public void RestoreNonConsumable(CallbackInvoker.EventCallback callback)
	{
		foreach (Offer offer in LocalRegistryManager.GetLocalRegistry().Config.Offers)
		{
			if (HasPurchaseNonConsumableOffer(offer))
			{
				callback(offer);
			}
		}
		callback(null);
	}

	public void PurchaseOffer(Offer offer, HyperCubePlatform.OfferCompleteDelegate callback)
	{
		BillingClient.Purchase(offer.ProductId, purchased =>
		{
			Debug.Log("Purchase of " + offer.Id + " : " + purchased);
			if (callback != null)
			{
				callback(purchased, offer);
			}
		});
	}

	public bool HasPurchaseNonConsumableOffer(Offer offer)
	{
		return !offer.Consumable && BillingClient.IsOwned(offer.ProductId);
	}
}
