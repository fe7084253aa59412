// Stand-in for the Unity engine's core (UnityEngine): scene objects, components, transforms and math types.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private string objectName;
		internal bool destroyed;

		public string name { get { return objectName; } set { objectName = value; } }

		private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		// As in Unity, a destroyed object reads as false and compares equal to null.
		public static implicit operator bool(Object exists) { return !IsNull(exists); }
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			return (aNull || bNull) ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static T Instantiate<T>(T original) where T : Object { return Engine.Clone(original); }

		/// <summary>
		/// The rotation argument is ignored and only the position is set, unlike Unity, which also
		/// applies the rotation to the copy.
		/// </summary>
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T copy = Engine.Clone(original);
			GameObject go = copy as GameObject ?? (copy as Component)?.gameObject;
			if (go != null) go.transform.position = position;
			return copy;
		}

		public static void Destroy(Object obj, float t = 0f) { Engine.Destroy(obj, t); }

		public static T FindObjectOfType<T>() where T : Object { return Engine.Find<T>(); }
	}

	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public T GetComponent<T>() { return owner.GetComponent<T>(); }

		// Engine-side work of a built-in component, once a frame while its object is active.
		internal virtual void Tick(float deltaTime) { }
	}

	public class MonoBehaviour : Component
	{
		internal bool awoken;
		internal bool started;
		internal List<Engine.Routine> routines = new List<Engine.Routine>();

		public void StartCoroutine(IEnumerator routine) { Engine.StartRoutine(this, routine); }
		public void StopAllCoroutines() { routines.Clear(); }
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool active = true;
		internal bool isPrefab;
		public string tag = "Untagged";
		public int layer;
		public Transform transform { get; private set; }

		public GameObject(string name = "GameObject") : this(name, true) { }

		internal GameObject(string name, bool joinScene)
		{
			this.name = name;
			// Every transform is a RectTransform here, so UI and scene objects share one type.
			this.transform = new RectTransform();
			Attach(this.transform);
			if (joinScene) Engine.objects.Add(this);
		}

		internal void Attach(Component c) { c.owner = this; components.Add(c); }

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			Engine.OnActiveChanged(this, value);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			Attach(c);
			Engine.OnComponentAdded(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components) {
				if (c is T found && !c.destroyed) return found;
			}
			return default(T);
		}

		public T GetComponentInChildren<T>()
		{
			// Neither this object nor its children are checked for being active, unlike Unity,
			// whose GetComponentInChildren without includeInactive returns only components on
			// active objects.
			T found = GetComponent<T>();
			if (found != null) return found;
			foreach (Transform child in transform.children) {
				found = child.gameObject.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return default(T);
		}
	}

	public class Transform : Component
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Vector3 eulerAngles;

		public Vector3 position
		{
			// World position is the plain sum of local positions up the parent chain, ignoring
			// parent rotation and scale, unlike Unity; e.g. localPosition (1,0,0) under a parent
			// at (2,0,0) with localScale 2 reads (3,0,0) here, where Unity gives (4,0,0).
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		/// <summary>
		/// Always the identity, whatever eulerAngles holds, unlike Unity, where rotation follows
		/// the transform's world rotation.
		/// </summary>
		public Quaternion rotation { get { return Quaternion.identity; } }

		// The z angle turns the up vector, counter-clockwise as in Unity's 2D view.
		public Vector3 up
		{
			get
			{
				float rad = eulerAngles.z * Mathf.Deg2Rad;
				return new Vector3(-Mathf.Sin(rad), Mathf.Cos(rad), 0f);
			}
		}

		public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 world = position;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null) newParent.children.Add(this);
			if (worldPositionStays) position = world;
		}

		/// <summary>
		/// Only direct children are matched by their whole name, so a path such as "A/B" finds
		/// nothing here, unlike Unity's Transform.Find, which follows slash-separated paths.
		/// </summary>
		public Transform Find(string n)
		{
			foreach (Transform child in children) {
				if (child.gameObject.name == n) return child;
			}
			return null;
		}

	}

	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta;
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero { get { return new Vector2(0f, 0f); } }
		public float magnitude { get { return Mathf.Sqrt(x * x + y * y); } }
		public static float Distance(Vector2 a, Vector2 b) { return (a - b).magnitude; }
		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
	}

	public struct Quaternion
	{
		/// <summary>
		/// The struct has no components, so identity is just its default value, unlike Unity's
		/// Quaternion, whose identity is (0, 0, 0, 1) in x, y, z, w.
		/// </summary>
		public static Quaternion identity { get { return new Quaternion(); } }
	}

	public struct Rect
	{
		public float x { get; set; }
		public float y { get; set; }
		public float width { get; set; }
		public float height { get; set; }
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color LerpUnclamped(Color a, Color b, float t)
		{
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static float Clamp(float v, float min, float max) { return v < min ? min : (v > max ? max : v); }
		public static int Clamp(int v, int min, int max) { return v < min ? min : (v > max ? max : v); }
		public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Acos(float f) { return (float)Math.Acos(f); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
	}

	public static class Random
	{
		internal static System.Random source = new System.Random();
		public static int Range(int minInclusive, int maxExclusive)
		{
			return maxExclusive <= minInclusive ? minInclusive : source.Next(minInclusive, maxExclusive);
		}
		public static float Range(float min, float max) { return min + (float)source.NextDouble() * (max - min); }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }
}
