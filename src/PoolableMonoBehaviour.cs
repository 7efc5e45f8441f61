using UnityEngine;

/// <summary>
/// Object to inherit of to be able to use PoolManager with custom scripts
/// </summary>
public abstract class PoolableMonoBehaviour : MonoBehaviour
{
	/// <summary>
	/// Raises the service begins event.
	/// Occurs when an object joins the pool after being instantiated
	/// </summary>
	public abstract void BeginService();
	/// <summary>
	/// Raises the service end event.
	/// Occurs when an object leaves the pool
	/// </summary>
	public abstract void EndService();
}
