using UnityEngine;

/// <summary>
/// Slows time near its point for the tutorial, when the runner goes its way and is on the ground (or,
/// for a double jump, in a jump that can still be doubled).
/// </summary>
public class TimeWarpScript : MonoBehaviour
{
	public bool GoingRight = true;
	public bool ForDoubleJump;
	public float Radius = 3f;
	public float MinRatio = 0.25f;

	public float TimeRatio(Vector3 pos, bool goingRight, bool touchGround, bool canDoubleJump)
	{
		if (goingRight != GoingRight || (ForDoubleJump ? !canDoubleJump : !touchGround))
		{
			return 1f;
		}

		Vector3 offset = pos - transform.localPosition;
		offset.y = 0;
		float distance = offset.magnitude;
		return distance >= Radius ? 1f : Mathf.Lerp(MinRatio, 1f, distance / Radius);
	}
}
