// Stand-in for the DOTween tweening library (DG.Tweening): tweens, sequences, delayed calls and the
// shortcuts the game calls, advanced by the engine host once per frame after the Updates.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate T DOGetter<T>();
	public delegate void DOSetter<T>(T value);

	public enum Ease { Linear, InQuad, OutQuad, InOutSine, OutBounce }
	public enum LoopType { Restart, Yoyo }
	public enum PathType { Linear }
	public enum PathMode { Full3D }

	public abstract class Tween
	{
		internal float duration, delay, position;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal bool relative, ignoreTimeScale, playing = true, killed, begun, completed;
		internal TweenCallback onComplete;
		internal object target;
		internal Sequence owner;

		public void Kill()
		{
			if (killed) return;
			killed = true;
			DOTween.Active.Remove(this);
		}

		public void Play() { playing = true; }

		internal float FullDuration
		{
			get { return Infinite ? float.PositiveInfinity : delay + duration * loops; }
		}

		bool Infinite { get { return loops < 0 || loops == int.MaxValue; } }

		/// <summary>Puts the tween at a time since its start (delay included), calling back once at its end.</summary>
		internal void Goto(float time)
		{
			if (killed) return;
			position = time;
			if (time < delay) return;
			if (!begun)
			{
				begun = true;
				Begin();
			}
			float t = time - delay;
			bool end = !Infinite && t >= duration * loops;
			int loop = end ? loops - 1 : duration > 0 ? (int)(t / duration) : 0;
			float p = end || duration <= 0 ? 1 : (t - loop * duration) / duration;
			if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1 - p;
			Render(end ? t : t - loop * duration, p);
			if (end && !completed)
			{
				completed = true;
				if (owner == null) DOTween.Active.Remove(this);
				if (onComplete != null) onComplete();
			}
		}

		internal virtual void Begin() { }
		internal abstract void Render(float time, float progress);

		internal static float Eased(Ease ease, float p)
		{
			switch (ease)
			{
				case Ease.Linear: return p;
				case Ease.InQuad: return p * p;
				case Ease.OutQuad: return p * (2 - p);
				case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * p) - 1) / 2;
				default:
					// OutBounce
					const float n = 7.5625f, d = 2.75f;
					if (p < 1 / d) return n * p * p;
					if (p < 2 / d) { p -= 1.5f / d; return n * p * p + 0.75f; }
					if (p < 2.5 / d) { p -= 2.25f / d; return n * p * p + 0.9375f; }
					p -= 2.625f / d;
					return n * p * p + 0.984375f;
			}
		}
	}

	public class Tweener : Tween
	{
		internal Func<Action<float>> setup;
		Action<float> _apply;

		internal override void Begin() { _apply = setup != null ? setup() : null; }

		internal override void Render(float time, float progress)
		{
			if (_apply != null) _apply(Eased(ease, progress));
		}

		internal static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
			Func<T, T, float, T> lerp, Func<T, T, T> add)
		{
			var tween = new Tweener { target = target, duration = duration };
			tween.setup = () =>
			{
				T start = getter();
				T end = tween.relative ? add(start, endValue) : endValue;
				return p => setter(lerp(start, end, p));
			};
			DOTween.Active.Add(tween);
			return tween;
		}
	}

	public sealed class Sequence : Tween
	{
		readonly List<KeyValuePair<float, Tween>> _children = new List<KeyValuePair<float, Tween>>();

		public Sequence Append(Tween t) { return Insert(duration, t); }

		public Sequence Insert(float atPosition, Tween t)
		{
			DOTween.Active.Remove(t);
			t.owner = this;
			_children.Add(new KeyValuePair<float, Tween>(atPosition, t));
			duration = Math.Max(duration, atPosition + t.FullDuration);
			return this;
		}

		internal override void Render(float time, float progress)
		{
			foreach (var child in _children)
			{
				if (time >= child.Key) child.Value.Goto(time - child.Key);
			}
		}
	}

	public static class DOTween
	{
		internal static List<Tween> Active = new List<Tween>();

		internal static void Tick(float deltaTime, float unscaledDeltaTime)
		{
			foreach (Tween t in Active.ToArray())
			{
				if (t.playing && !t.killed && t.owner == null) t.Goto(t.position + (t.ignoreTimeScale ? unscaledDeltaTime : deltaTime));
			}
		}

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Tweener.Make(null, getter, setter, endValue, duration, (a, b, p) => a + (b - a) * p, (a, b) => a + b);
		}

		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return Tweener.Make(null, getter, setter, endValue, duration, DOTweenExtensions.LerpColor,
				(a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a));
		}

		public static Sequence Sequence()
		{
			var s = new Sequence();
			Active.Add(s);
			return s;
		}

		public static void PauseAll() { foreach (Tween t in Active) t.playing = false; }
		public static void PlayAll() { foreach (Tween t in Active) t.playing = true; }

		public static void RestartAll(bool includeDelay = true)
		{
			foreach (Tween t in Active.ToArray())
			{
				t.completed = false;
				t.playing = true;
				t.Goto(includeDelay ? 0 : t.delay);
			}
		}
	}

	public static class DOVirtual
	{
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			var t = new Tweener { delay = delay, ignoreTimeScale = ignoreTimeScale, onComplete = callback };
			DOTween.Active.Add(t);
			return t;
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			t.loops = loops;
			t.loopType = loopType;
			return t;
		}
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		public static T SetRelative<T>(this T t, bool relative = true) where T : Tween { t.relative = relative; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
	}

	public static class DOTweenExtensions
	{
		internal static Color LerpColor(Color a, Color b, float p)
		{
			return new Color(a.r + (b.r - a.r) * p, a.g + (b.g - a.g) * p, a.b + (b.b - a.b) * p, a.a + (b.a - a.a) * p);
		}

		static Vector3 Lerp(Vector3 a, Vector3 b, float p) { return a + (b - a) * p; }

		static Tweener Move(Transform t, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration)
		{
			return Tweener.Make(t, get, set, end, duration, Lerp, (a, b) => a + b);
		}

		static Tweener Rotate(Transform t, DOGetter<Quaternion> get, DOSetter<Quaternion> set, Quaternion end, float duration)
		{
			return Tweener.Make(t, get, set, end, duration, Quaternion.Lerp, (a, b) => a * b);
		}

		public static Tweener DOLocalMove(this Transform t, Vector3 end, float duration)
		{
			return Move(t, () => t.localPosition, v => t.localPosition = v, end, duration);
		}

		public static Tweener DOLocalMoveX(this Transform t, float end, float duration) { return Axis(t, 0, end, duration); }
		public static Tweener DOLocalMoveY(this Transform t, float end, float duration) { return Axis(t, 1, end, duration); }
		public static Tweener DOLocalMoveZ(this Transform t, float end, float duration) { return Axis(t, 2, end, duration); }

		static Tweener Axis(Transform t, int axis, float end, float duration)
		{
			return Tweener.Make(t, () => axis == 0 ? t.localPosition.x : axis == 1 ? t.localPosition.y : t.localPosition.z, v =>
			{
				Vector3 p = t.localPosition;
				if (axis == 0) p.x = v; else if (axis == 1) p.y = v; else p.z = v;
				t.localPosition = p;
			}, end, duration, (a, b, p) => a + (b - a) * p, (a, b) => a + b);
		}

		public static Tweener DOLocalRotate(this Transform t, Vector3 end, float duration)
		{
			return Rotate(t, () => t.localRotation, v => t.localRotation = v, Quaternion.Euler(end), duration);
		}

		public static Tweener DOLocalRotateQuaternion(this Transform t, Quaternion end, float duration)
		{
			return Rotate(t, () => t.localRotation, v => t.localRotation = v, end, duration);
		}

		public static Tweener DORotate(this Transform t, Vector3 end, float duration)
		{
			return Rotate(t, () => t.rotation, v => t.rotation = v, Quaternion.Euler(end), duration);
		}

		public static Tweener DOScale(this Transform t, Vector3 end, float duration)
		{
			return Move(t, () => t.localScale, v => t.localScale = v, end, duration);
		}

		/// <summary>Shakes the local position around where it was, back there at the end.</summary>
		public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10,
			float randomness = 90, bool snapping = false, bool fadeOut = true)
		{
			// Unlike DOTween, which shakes in random directions and can snap values to whole
			// numbers, this stub follows a fixed sine path and ignores randomness and snapping.
			var tween = new Tweener { target = t, duration = duration, ease = Ease.Linear };
			tween.setup = () =>
			{
				Vector3 start = t.localPosition;
				return p =>
				{
					float s = p >= 1 ? 0 : strength * (fadeOut ? 1 - p : 1);
					float a = p * vibrato * Mathf.PI * 2;
					t.localPosition = start + new Vector3(Mathf.Sin(a), Mathf.Cos(a * 1.3f), Mathf.Sin(a * 0.7f)) * s;
				};
			};
			DOTween.Active.Add(tween);
			return tween;
		}

		/// <summary>Moves from where the object is through the waypoints, at even speed.</summary>
		public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
		{
			var tween = new Tweener { target = t, duration = duration };
			tween.setup = () =>
			{
				var points = new List<Vector3> { t.position };
				points.AddRange(path);
				float total = 0;
				for (int i = 1; i < points.Count; i++) total += (points[i] - points[i - 1]).magnitude;
				return p =>
				{
					float d = p * total;
					for (int i = 1; i < points.Count; i++)
					{
						float len = (points[i] - points[i - 1]).magnitude;
						if (d <= len || i == points.Count - 1)
						{
							t.position = Lerp(points[i - 1], points[i], len > 0 ? Mathf.Clamp01(d / len) : 1);
							return;
						}
						d -= len;
					}
				};
			};
			DOTween.Active.Add(tween);
			return tween;
		}

		/// <summary>Kills the tweens of this transform; returns how many.</summary>
		public static int DOKill(this Transform t)
		{
			int count = 0;
			foreach (Tween tween in DOTween.Active.ToArray())
			{
				if (tween.target == (object)t)
				{
					tween.Kill();
					count++;
				}
			}
			return count;
		}

		public static Tweener DOColor(this Light light, Color end, float duration)
		{
			return Tweener.Make(light, () => light.color, v => light.color = v, end, duration, LerpColor, (a, b) => a);
		}

		public static Tweener DOIntensity(this Light light, float end, float duration)
		{
			return Tweener.Make(light, () => light.intensity, v => light.intensity = v, end, duration, (a, b, p) => a + (b - a) * p, (a, b) => a + b);
		}

		public static Tweener DOOrthoSize(this Camera cam, float end, float duration)
		{
			return Tweener.Make(cam, () => cam.orthographicSize, v => cam.orthographicSize = v, end, duration, (a, b, p) => a + (b - a) * p, (a, b) => a + b);
		}
	}
}
