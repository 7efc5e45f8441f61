// Stand-in for the store's billing service (Billing): nothing is ever paid here. A purchase is refused
// a frame later, and the store owns no product.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Billing
{
	public static class BillingClient
	{
		static HashSet<string> _owned = new HashSet<string>();

		public static bool IsReady { get { return true; } }

		public static bool IsOwned(string productId) { return _owned.Contains(productId); }

		public static void Purchase(string productId, Action<bool> callback)
		{
			Debug.Log("[Billing] purchase of " + productId + " refused: unpaid");
			EngineHost.Schedule(1, () => callback(false));
		}
	}
}
