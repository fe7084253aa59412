// Stand-in for Unity's runtime services and built-in components: time, screen, input, resources, saved prefs,
// the immediate-mode GUI, 2D physics queries, sprites, animations, the camera and web requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get { return Engine.deltaTime; } }
	}

	public static class Screen
	{
		public static int width = 640;
		public static int height = 1136;
	}

	public static class Input
	{
		/// <summary>
		/// Only button 0 ever reads as down; any other button is false, unlike Unity.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && Engine.pointerDown; }
		public static Vector3 mousePosition { get { return Engine.pointer; } }
	}

	public static class Debug
	{
		/// <summary>
		/// The message is discarded, whereas Unity writes it to the console and the log.
		/// </summary>
		public static void Log(object message) { }
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public sealed class Sprite : Object { }

	public static class Resources
	{
		private static readonly Dictionary<string, Object> files = new Dictionary<string, Object>();

		public static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static T Load<T>(string path) where T : Object { return Load(path) as T; }

		/// <summary>A prefab the host registered, else a text or sprite file under Resources/, else null.</summary>
		public static Object Load(string path)
		{
			Object asset;
			if (Engine.resources.TryGetValue(path, out asset)) return asset;
			if (files.TryGetValue(path, out asset)) return asset;
			string file = Path.Combine(Folder, path);
			foreach (string ext in new[] { ".csv", ".txt", ".json" }) {
				if (File.Exists(file + ext)) asset = new TextAsset { name = path, text = File.ReadAllText(file + ext) };
			}
			if (asset == null && File.Exists(file + ".png")) asset = new Sprite { name = path };
			if (asset != null) files[path] = asset;
			return asset;
		}
	}

	/// <summary>Ints and strings kept in a file under Application.persistentDataPath; Save writes it.</summary>
	public static class PlayerPrefs
	{
		private static Dictionary<string, string> values = new Dictionary<string, string>();

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		internal static void Reload()
		{
			values = new Dictionary<string, string>();
			if (!File.Exists(FilePath)) return;
			foreach (string line in File.ReadAllLines(FilePath)) {
				int tab = line.IndexOf('\t');
				if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
			}
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			string v;
			int i;
			return values.TryGetValue(key, out v) && int.TryParse(v, out i) ? i : defaultValue;
		}
		public static void SetInt(string key, int value) { values[key] = value.ToString(); }
		public static string GetString(string key, string defaultValue = "")
		{
			string v;
			return values.TryGetValue(key, out v) ? v : defaultValue;
		}
		public static void SetString(string key, string value) { values[key] = value; }
		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { values.Remove(key); }
		public static void DeleteAll() { values.Clear(); }

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in values) lines.Add(Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value));
			File.WriteAllLines(FilePath, lines);
		}
	}

	public static class Application
	{
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "stage-save");

		/// <summary>
		/// The URL is only reported; nothing is opened, unlike Unity.
		/// </summary>
		public static void OpenURL(string url) { Engine.Report("url", url); }

		/// <summary>The host loads the scene after the current frame.</summary>
		public static void LoadLevel(string name)
		{
			if (Engine.pendingScene == null) Engine.Report("scene", name);
			Engine.pendingScene = name;
		}
	}

	public static class GUI
	{
		public static bool Button(Rect position, string text)
		{
			Engine.GuiLabels.Add(text);
			// The position is ignored, so every button with the pressed label answers true in that
			// frame.
			return text == Engine.guiPressed;
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
	}

	public static class LayerMask
	{
		private static readonly Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 } };

		public static int NameToLayer(string layerName)
		{
			int layer;
			if (!layers.TryGetValue(layerName, out layer)) {
				// An unknown name gets a new number from 8 up (1 + 7 with Default counted); Unity
				// returns -1 for an undefined layer.
				layer = layers.Count + 7;
				layers[layerName] = layer;
			}
			return layer;
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
	}

	public class Collider2D : Component
	{
		public bool IsTouching(Collider2D other)
		{
			CircleCollider2D a = this as CircleCollider2D, b = other as CircleCollider2D;
			return a != null && b != null && a.gameObject.activeInHierarchy && b.gameObject.activeInHierarchy
				&& Vector2.Distance(a.transform.position, b.transform.position) <= a.radius + b.radius;
		}
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
	}

	public static class Physics2D
	{
		/// <summary>Only the point query the game makes: the circle collider in the mask that holds the origin.</summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			// Direction and distance are ignored, and the last matching collider in object order
			// wins, not the first along the ray as in Unity.
			RaycastHit2D hit = new RaycastHit2D();
			foreach (GameObject go in Engine.objects) {
				CircleCollider2D col = go.GetComponent<CircleCollider2D>();
				if (col != null && go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0
					&& Vector2.Distance(origin, go.transform.position) <= col.radius) {
					hit.collider = col;
				}
			}
			return hit;
		}
	}

	public sealed class Rigidbody2D : Component
	{
		public Vector2 velocity;

		/// <summary>
		/// The body moves at constant velocity with no gravity or collisions, unlike a Unity body
		/// with its default gravity scale.
		/// </summary>
		internal override void Tick(float deltaTime)
		{
			transform.position = transform.position + (Vector3)(velocity * deltaTime);
		}
	}

	public sealed class SpriteRenderer : Component
	{
		public Sprite sprite;
		public int sortingOrder;
	}

	/// <summary>A clip of the given length that plays once from the moment its object is in the scene.</summary>
	public sealed class Animation : Component
	{
		public float length;
		public float time;
		public bool isPlaying { get { return time < length; } }

		internal override void Tick(float deltaTime) { time += deltaTime; }
	}

	/// <summary>Orthographic, 100 pixels a unit, the world origin at the screen centre.</summary>
	public sealed class Camera : Component
	{
		/// <summary>
		/// This gives the first active Camera in the scene, whatever its tag; Unity's Camera.main
		/// is the first enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main { get { return Engine.Find<Camera>(); } }

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			return new Vector3((p.x - Screen.width / 2f) / 100f, (p.y - Screen.height / 2f) / 100f, 0f) + transform.position;
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 local = p - transform.position;
			return new Vector3(local.x * 100f + Screen.width / 2f, local.y * 100f + Screen.height / 2f, 0f);
		}
	}

	public sealed class Canvas : Component
	{
		public string sortingLayerName;
	}

	public static class RectTransformUtility
	{
		/// <summary>For a screen-space canvas: the point relative to the rect's centre.</summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = new Vector2(screenPoint.x - Screen.width / 2f, screenPoint.y - Screen.height / 2f) - (Vector2)rect.position;
			return true;
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>A real HTTP GET; a coroutine that yields it resumes once it is done.</summary>
	public class WWW
	{
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		private readonly Task<string[]> request;

		public WWW(string url)
		{
			request = Task.Run(() => {
				try {
					HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Get, url));
					string body = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
					return new[] { body, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase };
				} catch (Exception e) {
					return new[] { string.Empty, e.Message };
				}
			});
		}

		public string text { get { return request.Result[0]; } }
		public string error { get { return request.Result[1]; } }

		internal void Wait() { request.Wait(); }
	}
}
