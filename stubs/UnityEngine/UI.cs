// Stand-in for the game engine's UI and event types (UnityEngine.UI, UnityEngine.Events).
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		readonly List<UnityAction> _listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { _listeners.Add(call); }
		public void Invoke() { foreach (UnityAction a in _listeners.ToArray()) a(); }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class Text : Graphic
	{
		public string text = string.Empty;
	}

	public class Button : Behaviour
	{
		/// <summary>
		/// In this stub nothing invokes onClick; Unity invokes it on a click.
		/// </summary>
		public Events.UnityEvent onClick = new Events.UnityEvent();
	}
}
