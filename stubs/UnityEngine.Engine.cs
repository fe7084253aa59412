// Stand-in for the Unity player loop: the scene, Awake/Start/Update/OnGUI, coroutines, Instantiate and Destroy,
// and the small host API with which example/ and tests/ start a scene, step frames and feed input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>
		/// Each Step advances time by a fixed 1/30 s, where Unity's deltaTime varies from frame to
		/// frame.
		/// </summary>
		public static float deltaTime = 1f / 30f;
		public static float time;
		public static int frameCount;
		public static bool started;
		public static TextWriter Out = Console.Out;
		public static readonly List<string> Reports = new List<string>();
		public static readonly List<string> GuiLabels = new List<string>();
		// The host's scene loader, called after the frame in which Application.LoadLevel asked for a scene.
		public static Action<string> LoadScene;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		internal static string pendingScene;
		internal static string guiPressed;
		internal static Vector3 pointer;
		internal static bool pointerDown;
		private static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();

		public class Routine
		{
			internal IEnumerator body;
			internal float resumeAt;
			internal int resumeFrame;
		}

		public static IReadOnlyList<GameObject> Objects { get { return objects; } }

		/// <summary>What a stand-in service was asked, kept for the host and printed as "kind: text".</summary>
		public static void Report(string kind, string text)
		{
			string line = kind + ": " + text;
			Reports.Add(line);
			if (Out != null) Out.WriteLine(line);
		}

		/// <summary>A fresh run of the program: empty scene, clock at 0, saved data read from dataPath.</summary>
		public static void Reset(string dataPath, int seed)
		{
			NewScene();
			resources.Clear();
			Reports.Clear();
			time = 0f;
			frameCount = 0;
			Random.source = new System.Random(seed);
			Screen.width = 640;
			Screen.height = 1136;
			Application.persistentDataPath = dataPath;
			PlayerPrefs.Reload();
		}

		/// <summary>Ends the current scene: its objects are destroyed and the next scene is built from nothing.</summary>
		public static void NewScene()
		{
			foreach (GameObject go in objects) MarkDestroyed(go);
			objects.Clear();
			destroys.Clear();
			started = false;
			pendingScene = null;
			guiPressed = null;
			pointerDown = false;
		}

		/// <summary>Takes an object (and its children) out of the scene so it serves as a prefab.</summary>
		public static GameObject Prefab(GameObject go)
		{
			foreach (GameObject g in Tree(go)) {
				g.isPrefab = true;
				objects.Remove(g);
			}
			return go;
		}

		/// <summary>An asset that Resources.Load returns for the path, as the editor's Resources folder would.</summary>
		public static void Register(string path, Object asset) { resources[path] = asset; }

		/// <summary>Starts the scene: Awake on every active object, in creation order.</summary>
		public static void StartScene()
		{
			started = true;
			foreach (GameObject go in objects.ToList()) {
				if (go.activeInHierarchy) AwakeComponents(go);
			}
		}

		public static void Step()
		{
			time += deltaTime;
			frameCount++;
			List<MonoBehaviour> live = ActiveBehaviours();
			foreach (MonoBehaviour mb in live) {
				if (mb.awoken && !mb.started && IsLive(mb)) {
					mb.started = true;
					Send(mb, "Start");
				}
			}
			foreach (MonoBehaviour mb in live) {
				if (mb.started && IsLive(mb)) Send(mb, "Update");
			}
			foreach (GameObject go in objects.ToList()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToList()) c.Tick(deltaTime);
			}
			foreach (MonoBehaviour mb in live) {
				foreach (Routine r in mb.routines.ToList()) {
					if (IsLive(mb) && mb.routines.Contains(r) && frameCount >= r.resumeFrame && time >= r.resumeAt - 0.0001f) {
						Advance(mb, r);
					}
				}
			}
			GuiLabels.Clear();
			// OnGUI runs once per Step here, whereas Unity calls it several times a frame, once
			// per GUI event.
			foreach (MonoBehaviour mb in live) {
				if (mb.started && IsLive(mb)) Send(mb, "OnGUI");
			}
			guiPressed = null;
			foreach (KeyValuePair<Object, float> d in destroys.ToList()) {
				if (d.Value <= time + 0.0001f) {
					destroys.Remove(d);
					DestroyNow(d.Key);
				}
			}
			if (pendingScene != null) {
				string scene = pendingScene;
				pendingScene = null;
				if (LoadScene != null) LoadScene(scene);
			}
		}

		public static void Wait(float seconds)
		{
			float end = time + seconds - 0.0001f;
			while (time < end) Step();
		}

		/// <summary>The app goes to the background (true) or comes back (false).</summary>
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour mb in ActiveBehaviours()) Send(mb, "OnApplicationPause", paused);
		}

		/// <summary>A tap on the Button of the nth active object with that name; false when there is none or it is not interactable.</summary>
		public static bool Click(string objectName, int nth = 1)
		{
			foreach (GameObject go in objects.ToList()) {
				UI.Button button = go.GetComponent<UI.Button>();
				if (go.name == objectName && go.activeInHierarchy && button != null && --nth == 0) {
					if (!button.interactable) return false;
					button.onClick.Invoke();
					return true;
				}
			}
			return false;
		}

		/// <summary>Presses the GUI.Button with that label during the next frame; true when it was drawn.</summary>
		public static bool PressGui(string label)
		{
			guiPressed = label;
			Step();
			return GuiLabels.Contains(label);
		}

		public static void SetPointer(Vector3 screenPosition, bool down)
		{
			pointer = screenPosition;
			pointerDown = down;
		}

		internal static T Find<T>() where T : Object
		{
			foreach (GameObject go in objects) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components) {
					if (c is T found && !c.destroyed) return found;
				}
			}
			return null;
		}

		internal static void StartRoutine(MonoBehaviour owner, IEnumerator body)
		{
			Routine r = new Routine { body = body };
			owner.routines.Add(r);
			Advance(owner, r);
		}

		private static void Advance(MonoBehaviour owner, Routine r)
		{
			if (!r.body.MoveNext()) {
				owner.routines.Remove(r);
				return;
			}
			object wait = r.body.Current;
			// Any yielded value other than WaitForSeconds or WWW, a nested routine included,
			// resumes on the next Step; Unity would wait for a yielded nested coroutine to finish.
			r.resumeFrame = frameCount + 1;
			r.resumeAt = 0f;
			if (wait is WaitForSeconds) r.resumeAt = time + ((WaitForSeconds)wait).seconds;
			// This blocks the whole Step until the request ends, where Unity keeps running frames
			// while it downloads.
			if (wait is WWW) ((WWW)wait).Wait();
		}

		internal static void OnComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && started && !c.gameObject.isPrefab && c.gameObject.activeInHierarchy) Awake(mb);
		}

		internal static void OnActiveChanged(GameObject go, bool active)
		{
			if (go.isPrefab) return;
			foreach (GameObject g in Tree(go)) {
				if (!active) {
					foreach (Component c in g.components) {
						if (c is MonoBehaviour) ((MonoBehaviour)c).routines.Clear();
					}
				} else if (started && g.activeInHierarchy) {
					AwakeComponents(g);
				}
			}
		}

		internal static void Destroy(Object obj, float delay)
		{
			if (obj != null) destroys.Add(new KeyValuePair<Object, float>(obj, time + delay));
		}

		private static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go == null) {
				Component c = obj as Component;
				if (c != null) {
					c.destroyed = true;
					c.gameObject.components.Remove(c);
				}
				return;
			}
			if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			go.transform.parentTransform = null;
			foreach (GameObject g in Tree(go)) objects.Remove(g);
			MarkDestroyed(go);
		}

		/// <summary>
		/// Objects are flagged as destroyed and their routines stopped without sending OnDestroy,
		/// which Unity would call on each destroyed MonoBehaviour.
		/// </summary>
		private static void MarkDestroyed(GameObject go)
		{
			foreach (GameObject g in Tree(go)) {
				g.destroyed = true;
				foreach (Component c in g.components) {
					c.destroyed = true;
					if (c is MonoBehaviour) ((MonoBehaviour)c).routines.Clear();
				}
			}
		}

		internal static List<GameObject> Tree(GameObject root)
		{
			List<GameObject> all = new List<GameObject> { root };
			for (int i = 0; i < all.Count; i++) {
				foreach (Transform child in all[i].transform.children) all.Add(child.gameObject);
			}
			return all;
		}

		private static List<MonoBehaviour> ActiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components) {
					if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
				}
			}
			return list;
		}

		private static bool IsLive(MonoBehaviour mb) { return !mb.destroyed && mb.gameObject.activeInHierarchy; }

		private static void AwakeComponents(GameObject go)
		{
			foreach (Component c in go.components.ToList()) {
				if (c is MonoBehaviour && !((MonoBehaviour)c).awoken && !c.destroyed) Awake((MonoBehaviour)c);
			}
		}

		/// <summary>
		/// Only Awake is sent; Unity follows Awake with OnEnable, and this stub never sends
		/// OnEnable or OnDisable.
		/// </summary>
		private static void Awake(MonoBehaviour mb)
		{
			mb.awoken = true;
			Send(mb, "Awake");
		}

		private static void Send(MonoBehaviour mb, string message, params object[] args)
		{
			string key = mb.GetType().FullName + "." + message;
			MethodInfo method;
			if (!messages.TryGetValue(key, out method)) {
				for (Type t = mb.GetType(); t != null && method == null; t = t.BaseType) {
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
						null, args.Select(a => a.GetType()).ToArray(), null);
				}
				messages[key] = method;
			}
			if (method != null) {
				try {
					// An IEnumerator returned by a Start method is dropped here and never runs,
					// whereas Unity runs such a Start as a coroutine.
					method.Invoke(mb, args);
				} catch (TargetInvocationException e) {
					// The message's own exception is rethrown, so the Step stops; Unity logs an
					// exception from a message and carries on with the frame.
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
		}

		/// <summary>
		/// Instantiate: copies a GameObject with its children and components. As in Unity, public and
		/// [SerializeField] fields are copied (all fields of the engine's own types), and a reference into
		/// the copied hierarchy points at the copy.
		/// </summary>
		internal static T Clone<T>(T original) where T : Object
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) return original;
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject copy = CopyTree(source, null, map);
			foreach (KeyValuePair<object, object> pair in map.ToList()) {
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
			}
			List<GameObject> tree = Tree(copy);
			objects.AddRange(tree);
			if (started) {
				foreach (GameObject g in tree) {
					if (g.activeInHierarchy) AwakeComponents(g);
				}
			}
			return (T)map[original];
		}

		private static GameObject CopyTree(GameObject s, Transform parent, Dictionary<object, object> map)
		{
			// The copy keeps the source's name, whereas Unity's Instantiate appends "(Clone)".
			GameObject g = new GameObject(s.name, false);
			map[s] = g;
			map[s.transform] = g.transform;
			g.tag = s.tag;
			g.layer = s.layer;
			g.active = s.active;
			RectTransform from = (RectTransform)s.transform, to = (RectTransform)g.transform;
			to.localPosition = from.localPosition;
			to.localScale = from.localScale;
			to.eulerAngles = from.eulerAngles;
			to.sizeDelta = from.sizeDelta;
			if (parent != null) {
				to.parentTransform = parent;
				parent.children.Add(to);
			}
			foreach (Component c in s.components) {
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				g.Attach(n);
				map[c] = n;
			}
			foreach (Transform child in s.transform.children.ToList()) CopyTree(child.gameObject, to, map);
			return g;
		}

		private static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType) {
				bool engineType = t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace == "uTools");
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (engineType || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) {
						f.SetValue(to, Remap(f.GetValue(from), map));
					}
				}
			}
		}

		private static object Remap(object value, Dictionary<object, object> map)
		{
			object mapped;
			if (value == null) return null;
			if (map.TryGetValue(value, out mapped)) return mapped;
			if (value is UnityEvent) return ((UnityEvent)value).Copy(o => (Object)Remap(o, map));
			if (value is IList && value.GetType().IsGenericType) {
				IList list = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in (IList)value) list.Add(Remap(item, map));
				return list;
			}
			// Arrays and other reference values are shared with the original, whereas Unity's
			// Instantiate gives the copy its own serialized arrays and [Serializable] objects.
			return value;
		}
	}
}
