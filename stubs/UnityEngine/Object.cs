// Stand-in for the game engine's object model (UnityEngine): objects, game objects, components,
// behaviours with their messages and coroutines, and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal bool destroyed;
		public string name;

		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>Takes effect at the end of the frame.</summary>
		public static void Destroy(Object obj)
		{
			// Only the engine's thread may destroy (a finalizer calling it is ignored).
			if (obj && System.Threading.Thread.CurrentThread == EngineHost.MainThread) EngineHost.PendingDestroy.Add(obj);
		}

		/// <summary>
		/// An empty body in this stub; Unity keeps the object alive when another scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj) { }

		public static Object Instantiate(Object original) { return Clone(original, null); }
		public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null); }

		static Object Clone(Object original, Transform parent)
		{
			GameObject go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null)
			{
				// Objects other than game objects and components are copied field by field with
				// references shared, so a list field is the same list as the original's; Unity
				// copies the serialized data instead.
				Object copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>();
			GameObject clone = go.CloneHierarchy(map);
			clone.name = go.name + "(Clone)";
			foreach (object c in map.Values)
			{
				if (c is Component) ((Component)c).RemapFields(map);
			}
			if (parent != null) clone.transform.SetParent(parent, false);
			clone.RefreshActivation();
			return original is GameObject ? clone : (Object)map[original];
		}

		internal virtual void OnDestroyed() { }
	}

	public class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool activeSelf_ = true;
		[NonSerialized] internal bool wasActive;
		[NonSerialized] internal bool isAsset;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			components.Add(new Transform { gameObject = this });
			EngineHost.Objects.Add(this);
			wasActive = true;
		}

		GameObject(bool unused) { }

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelf_; } }
		public bool activeInHierarchy
		{
			get { return activeSelf_ && !destroyed && !isAsset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			activeSelf_ = value;
			RefreshActivation();
		}

		/// <summary>Sends Awake/OnEnable or OnDisable to the components whose activation changed.</summary>
		internal void RefreshActivation()
		{
			bool active = activeInHierarchy;
			if (active != wasActive)
			{
				wasActive = active;
				foreach (Component c in components.ToArray())
				{
					var b = c as Behaviour;
					if (b == null || !b.enabled) continue;
					if (active) b.Activate();
					else b.SendMessageToSelf("OnDisable");
				}
			}
			foreach (Transform child in transform.children.ToArray())
			{
				child.gameObject.RefreshActivation();
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			if (c is RectTransform && !(components[0] is RectTransform))
			{
				// A UI object's transform is a RectTransform: it takes the plain one's place.
				var rt = (RectTransform)c;
				rt.parent_ = transform.parent_;
				rt.children = transform.children;
				if (rt.parent_ != null) rt.parent_.children[rt.parent_.children.IndexOf(transform)] = rt;
				foreach (Transform child in rt.children) child.parent_ = rt;
				components[0] = rt;
				return rt;
			}
			components.Add(c);
			if (c is Behaviour && activeInHierarchy) ((Behaviour)c).Activate();
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			var all = new List<T>();
			GetComponentsInChildren(false, all);
			return all.Count > 0 ? all[0] : default(T);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components)
			{
				if (c is T) result.Add((T)(object)c);
			}
			foreach (Transform child in transform.children)
			{
				child.gameObject.GetComponentsInChildren(includeInactive, result);
			}
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var all = new List<T>();
			GetComponentsInChildren(includeInactive, all);
			return all.ToArray();
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in EngineHost.Objects)
			{
				// The name is matched whole here; Unity reads a name containing '/' as a path down
				// the hierarchy.
				if (go.name == name && go.activeInHierarchy) return go;
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// An unknown tag yields an empty array here, while Unity throws for a tag that is not
			// defined.
			return EngineHost.Objects.FindAll(go => go.tag == tag && go.activeInHierarchy).ToArray();
		}

		public void SendMessage(string methodName, object value = null)
		{
			foreach (Component c in components.ToArray())
			{
				c.SendMessageToSelf(methodName, value);
			}
		}

		internal GameObject CloneHierarchy(Dictionary<object, object> map)
		{
			var clone = new GameObject(false) { name = name, tag = tag, activeSelf_ = activeSelf_ };
			map[this] = clone;
			foreach (Component c in components)
			{
				Component cc = c.CloneFor(clone);
				clone.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in transform.children)
			{
				Transform childClone = child.gameObject.CloneHierarchy(map).transform;
				childClone.parent_ = clone.transform;
				clone.transform.children.Add(childClone);
			}
			EngineHost.Objects.Add(clone);
			return clone;
		}

		internal override void OnDestroyed()
		{
			if (destroyed) return;
			bool active = activeInHierarchy;
			foreach (Transform child in transform.children.ToArray())
			{
				child.gameObject.OnDestroyed();
			}
			foreach (Component c in components)
			{
				if (active && c is Behaviour && ((Behaviour)c).enabled) c.SendMessageToSelf("OnDisable");
				c.destroyed = true;
			}
			if (transform.parent_ != null) transform.parent_.children.Remove(transform);
			destroyed = true;
			EngineHost.Objects.Remove(this);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject gameObject_;

		public GameObject gameObject { get { return gameObject_; } internal set { gameObject_ = value; } }
		public Transform transform { get { return gameObject_.transform; } }
		public string tag { get { return gameObject_.tag; } set { gameObject_.tag = value; } }

		public T GetComponent<T>() { return gameObject_.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return gameObject_.GetComponentInChildren<T>(); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { gameObject_.GetComponentsInChildren(includeInactive, result); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject_.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName, object value = null) { gameObject_.SendMessage(methodName, value); }

		internal void SendMessageToSelf(string methodName, object value = null)
		{
			EngineHost.Send(this, methodName, value);
		}

		internal override void OnDestroyed()
		{
			if (this is Behaviour && ((Behaviour)this).enabled && gameObject_.activeInHierarchy) SendMessageToSelf("OnDisable");
			gameObject_.components.Remove(this);
		}

		/// <summary>A copy of this component for another object: the engine's own components keep all their
		/// state, scripts their public fields (the ones the engine serializes).</summary>
		internal virtual Component CloneFor(GameObject owner)
		{
			bool engineType = GetType().Assembly == typeof(Component).Assembly;
			var copy = (Component)Activator.CreateInstance(GetType(), true);
			foreach (FieldInfo f in AllFields(GetType()))
			{
				// For scripts only public fields are copied here; Unity also copies private fields
				// marked SerializeField.
				if (f.IsNotSerialized || !(engineType || f.IsPublic)) continue;
				f.SetValue(copy, f.GetValue(this));
			}
			copy.name = name;
			copy.gameObject = owner;
			return copy;
		}

		/// <summary>References into the copied hierarchy point at the copies.</summary>
		internal void RemapFields(Dictionary<object, object> map)
		{
			foreach (FieldInfo f in AllFields(GetType()))
			{
				if (f.IsNotSerialized) continue;
				object v = f.GetValue(this);
				object mapped;
				if (v is Object && map.TryGetValue(v, out mapped)) f.SetValue(this, mapped);
				else if (v is Array && typeof(Object).IsAssignableFrom(v.GetType().GetElementType()))
				{
					var arr = (Array)((Array)v).Clone();
					for (int i = 0; i < arr.Length; i++)
					{
						object e = arr.GetValue(i);
						if (e != null && map.TryGetValue(e, out mapped)) arr.SetValue(mapped, i);
					}
					f.SetValue(this, arr);
				}
			}
		}

		static IEnumerable<FieldInfo> AllFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					yield return f;
				}
			}
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
		[NonSerialized] internal bool awoken, started;

		internal void Activate()
		{
			if (!awoken)
			{
				awoken = true;
				SendMessageToSelf("Awake");
			}
			if (!destroyed && gameObject.activeInHierarchy)
			{
				SendMessageToSelf("OnEnable");
				EngineHost.Behaviours.Add(this);
			}
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal int frame;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine { owner = this };
			co.stack.Push(routine);
			EngineHost.Advance(co);
			if (!co.done) EngineHost.Coroutines.Add(co);
			return co;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			// This stub only constructs the object; Unity also sends Awake and OnEnable to a new
			// ScriptableObject.
			return (T)Activator.CreateInstance(typeof(T), true);
		}
	}

	public class Transform : Component
	{
		[NonSerialized] internal Transform parent_;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		Vector3 _localPosition;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
		public Vector3 localEulerAngles { set { _localRotation = Quaternion.Euler(value); } }

		public Transform parent { get { return parent_; } set { SetParent(value, true); } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public Transform FindChild(string childName)
		{
			// Only direct children with exactly this name match here; Unity's lookup also takes a
			// path with '/'.
			return children.Find(c => c.gameObject.name == childName);
		}

		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			if (parent_ != null) parent_.children.Remove(this);
			parent_ = newParent;
			if (newParent != null) newParent.children.Add(this);
			// Local scale is left as is; Unity also adjusts it so the world scale stays about the
			// same.
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
			}
			gameObject.RefreshActivation();
		}

		public Vector3 position
		{
			get { return parent_ == null ? _localPosition : parent_.TransformPoint(_localPosition); }
			set { _localPosition = parent_ == null ? value : parent_.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parent_ == null ? _localRotation : parent_.rotation * _localRotation; }
			set { _localRotation = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
		}

		internal Vector3 lossyScale
		{
			get { return parent_ == null ? _localScale : Vector3.Scale(parent_.lossyScale, _localScale); }
		}

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
		}

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// Plain stored values here; in Unity they are derived from anchors and size, and setting
		/// them resizes the rectangle.
		/// </summary>
		public Vector2 offsetMin;
		public Vector2 offsetMax;
	}
}
