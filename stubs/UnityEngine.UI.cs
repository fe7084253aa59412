// Stand-in for Unity's uGUI (UnityEngine.UI) and UnityEngine.Events: texts, images, buttons and their click events.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		private readonly List<UnityAction> listeners = new List<UnityAction>();
		// Listeners wired in the editor: they target an object and follow it into an Instantiate copy.
		private readonly List<KeyValuePair<Object, Action<Object>>> persistent = new List<KeyValuePair<Object, Action<Object>>>();

		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveAllListeners() { listeners.Clear(); }

		public void AddPersistentListener<T>(T target, Action<T> call) where T : Object
		{
			persistent.Add(new KeyValuePair<Object, Action<Object>>(target, o => call((T)o)));
		}

		public void Invoke()
		{
			foreach (KeyValuePair<Object, Action<Object>> p in persistent.ToArray()) {
				if (p.Key) p.Value(p.Key);
			}
			foreach (UnityAction call in listeners.ToArray()) call();
		}

		internal UnityEvent Copy(Func<Object, Object> remap)
		{
			UnityEvent copy = new UnityEvent();
			foreach (KeyValuePair<Object, Action<Object>> p in persistent) {
				copy.persistent.Add(new KeyValuePair<Object, Action<Object>>(remap(p.Key), p.Value));
			}
			return copy;
		}
	}
}

namespace UnityEngine.UI
{
	/// <summary>
	/// Graphic is a concrete class here, derived straight from MonoBehaviour, unlike uGUI, where
	/// Graphic is abstract and cannot be added on its own.
	/// </summary>
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = string.Empty;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class Button : MonoBehaviour
	{
		public bool interactable = true;
		public Events.UnityEvent onClick = new Events.UnityEvent();
	}
}
