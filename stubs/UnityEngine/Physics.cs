// Stand-in for the game engine's physics (UnityEngine): box colliders and raycasts against them.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;
	}

	public static class Physics
	{
		/// <summary>Nearest hit of the ray on the oriented, scaled boxes of the active colliders.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			direction.Normalize();
			bool found = false;
			foreach (GameObject go in EngineHost.Objects)
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components)
				{
					var box = c as BoxCollider;
					if (box == null) continue;
					Transform t = box.transform;
					Vector3 localOrigin = t.InverseTransformPoint(origin) - box.center;
					Vector3 localDir = t.InverseTransformPoint(origin + direction) - box.center - localOrigin;
					float near, far;
					if (!Slabs(localOrigin, localDir, box.size * 0.5f, out near, out far) || far < 0) continue;
					// A ray that starts inside a box hits it at its own origin with distance 0
					// here, since near is raised to 0. Unity's Physics.Raycast does not report
					// colliders that the ray starts inside.
					Vector3 point = t.TransformPoint(localOrigin + localDir * Math.Max(near, 0) + box.center);
					float distance = (point - origin).magnitude;
					if (found && distance >= hitInfo.distance) continue;
					found = true;
					hitInfo = new RaycastHit { collider = box, point = point, distance = distance };
				}
			}
			return found;
		}

		static bool Slabs(Vector3 o, Vector3 d, Vector3 half, out float near, out float far)
		{
			near = float.NegativeInfinity;
			far = float.PositiveInfinity;
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { half.x, half.y, half.z };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(ds[i]) < 1e-8f)
				{
					if (os[i] < -hs[i] || os[i] > hs[i]) return false;
					continue;
				}
				float t1 = (-hs[i] - os[i]) / ds[i], t2 = (hs[i] - os[i]) / ds[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			return near <= far;
		}
	}
}
