/// <summary>
/// The restore of purchases on iOS, through the same store service.
/// </summary>
public class UnityInAppProxy
{
	private static UnityInAppProxy _instance = new UnityInAppProxy();
	public static UnityInAppProxy Instance
	{
		get { return _instance; }
	}

	public void TryRestorePurchasesForIOS(CallbackInvoker.EventCallback callback)
	{
		InAppManager.Instance.RestoreNonConsumable(callback);
	}
}
