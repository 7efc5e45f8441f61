using UnityEngine;

/// <summary>
/// Proxy to handle native requests on iOS
/// </summary>
public class IOSNativeProxy : MonoBehaviour
{
}
