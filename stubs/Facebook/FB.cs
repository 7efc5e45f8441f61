// Stand-in for the Facebook SDK (Facebook.Unity): initialization only, calling back at once.
namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(string appId, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests,
			string authResponse, string javascriptSDKLocale, InitDelegate onInitComplete)
		{
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete();
		}
	}
}
