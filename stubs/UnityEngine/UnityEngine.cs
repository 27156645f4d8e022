// Stand-in for the Unity engine, which is not to be had here: only the members that the game,
// the example and the tests call. It keeps the lifecycle, coroutines and Invoke as Unity runs
// them, driven by Engine.Frame; there is no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine {

	/// <summary>
	/// The host's frame driver: the example and the tests call Frame where Unity runs its loop.
	/// </summary>
	public static class Engine {
		internal static List<Component> components = new List<Component>();
		internal static List<MonoBehaviour> starting = new List<MonoBehaviour>();
		internal static List<(MonoBehaviour owner, IEnumerator routine)> routines = new List<(MonoBehaviour, IEnumerator)>();
		internal static List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
		internal static float now;

		public static void Frame (float deltaTime) {
			Time.deltaTime = deltaTime;
			now += deltaTime;
			foreach (var b in starting.ToArray()) {
				if (b.gameObject.activeSelf) {
					starting.Remove(b);
					Send(b, "Start");
				}
			}
			// A routine stopped by one that ran before it in this frame is no longer in the list.
			foreach (var r in routines.ToArray()) {
				if (routines.Contains(r) && !r.routine.MoveNext()) {
					routines.Remove(r);
				}
			}
			foreach (var i in invokes.Where(i => i.at <= now).ToArray()) {
				invokes.Remove(i);
				Send(i.owner, i.method);
			}
			// Unity sends OnGUI once for each GUI event of a frame: a layout, then a repaint.
			foreach (var type in new[] { EventType.Layout, EventType.Repaint }) {
				Event.current = new Event { type = type };
				foreach (var c in components.ToArray()) {
					if (c is MonoBehaviour && c.gameObject.activeSelf) {
						Send(c, "OnGUI");
					}
				}
			}
		}

		/// <summary>
		/// Forgets every object, routine and saved setting, so that each test builds a new scene.
		/// </summary>
		public static void Reset () {
			components.Clear();
			starting.Clear();
			routines.Clear();
			invokes.Clear();
			PlayerPrefs.values.Clear();
		}

		// Unity finds its messages by name, public or private.
		internal static void Send (object target, string message) {
			target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(target, null);
		}
	}

	public class Object {
		public string name;

		public static T FindObjectOfType<T> () where T : Object {
			return Engine.components.OfType<T>().FirstOrDefault();
		}
	}

	public class GameObject : Object {
		private bool active = true;
		internal List<Component> components = new List<Component>();

		public GameObject (string name) {
			this.name = name;
		}

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }

		public T AddComponent<T> () where T : Component, new() {
			var component = new T { gameObject = this };
			components.Add(component);
			Engine.components.Add(component);
			if (active) {
				Enable(component);
			}
			return component;
		}

		public T GetComponent<T> () {
			return components.OfType<T>().FirstOrDefault();
		}

		public void SetActive (bool value) {
			if (active == value) {
				return;
			}
			active = value;
			foreach (var component in components.ToArray()) {
				if (value) {
					Enable(component);
				} else {
					Engine.Send(component, "OnDisable");
				}
			}
		}

		// Awake runs once, on the first activation; OnEnable on each.
		private void Enable (Component component) {
			var behaviour = component as MonoBehaviour;
			if (behaviour != null && !behaviour.awake) {
				behaviour.awake = true;
				Engine.Send(behaviour, "Awake");
				Engine.starting.Add(behaviour);
			}
			Engine.Send(component, "OnEnable");
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }

		public T GetComponent<T> () {
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponents<T> () {
			return gameObject.components.OfType<T>().ToArray();
		}
	}

	public class MonoBehaviour : Component {
		internal bool awake;

		// Runs the body to its first yield at once; Engine.Frame resumes it once a frame.
		public Coroutine StartCoroutine (IEnumerator routine) {
			if (routine.MoveNext()) {
				Engine.routines.Add((this, routine));
			}
			return new Coroutine { routine = routine };
		}

		public void StopCoroutine (Coroutine routine) {
			Engine.routines.RemoveAll(r => r.owner == this && r.routine == routine.routine);
		}

		public void StopAllCoroutines () {
			Engine.routines.RemoveAll(r => r.owner == this);
		}

		public void Invoke (string methodName, float time) {
			Engine.invokes.Add((this, methodName, Engine.now + time));
		}
	}

	public class Coroutine {
		internal IEnumerator routine;
	}

	public class ScriptableObject : Object {
	}

	public class TextAsset : Object {
		public string text;
	}

	public class Sprite : Object {
	}

	public enum FilterMode { Point }

	public enum ScaleMode { StretchToFill }

	public class Texture2D : Object {
		public FilterMode filterMode;

		public Texture2D (int width, int height) {
		}

		public void SetPixel (int x, int y, Color color) {
		}

		// Nothing to upload: there is no renderer.
		public void Apply () {
		}
	}

	public struct Color {
		public float r, g, b, a;
		public static readonly Color white = new Color { r = 1, g = 1, b = 1, a = 1 };
	}

	public struct Rect {
		public Rect (float x, float y, float width, float height) {
		}
	}

	public enum EventType { Layout, Repaint }

	public class Event {
		public static Event current;
		public EventType type;
	}

	public static class GUI {
		public static Color color;

		// Nothing is drawn: there is no renderer.
		public static void DrawTexture (Rect position, Texture2D image, ScaleMode scaleMode, bool alphaBlend) {
		}
	}

	public static class Screen {
		public static int width = 1280;
		public static int height = 720;
	}

	public static class Time {
		public static float deltaTime;
	}

	public static class Mathf {
		public static bool Approximately (float a, float b) {
			return Math.Abs(a - b) < 1e-6f;
		}

		public static float Max (float a, float b) {
			return Math.Max(a, b);
		}

		public static float Log10 (float f) {
			return (float) Math.Log10(f);
		}

		public static float Lerp (float a, float b, float t) {
			return a + (b - a) * Clamp01(t);
		}

		public static float Clamp01 (float value) {
			return Math.Clamp(value, 0f, 1f);
		}
	}

	public static class Random {
		private static System.Random random = new System.Random();

		// The upper bound is excluded.
		public static int Range (int min, int max) {
			return random.Next(min, max);
		}
	}

	/// <summary>
	/// Writes to the console's error stream, so that the host's own output stays apart.
	/// </summary>
	public static class Debug {
		public static void Log (object message) {
			Console.Error.WriteLine(message);
		}

		public static void LogError (object message) {
			Console.Error.WriteLine("ERROR: " + message);
		}
	}

	/// <summary>
	/// Kept in memory for the run.
	/// </summary>
	public static class PlayerPrefs {
		internal static Dictionary<string, float> values = new Dictionary<string, float>();

		public static float GetFloat (string key, float defaultValue) {
			return values.TryGetValue(key, out var value) ? value : defaultValue;
		}

		public static void SetFloat (string key, float value) {
			values[key] = value;
		}
	}

	/// <summary>
	/// Reads the files under the Resources folder beside the program.
	/// </summary>
	public static class Resources {
		private static readonly string root = Path.Combine(AppContext.BaseDirectory, "Resources");
		private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, Converters = { new AssetPath() } };

		// One asset per file, named by its file name without extension.
		public static T[] LoadAll<T> (string folder) where T : Object, new() {
			var path = Path.Combine(root, folder);
			if (!Directory.Exists(path)) {
				return new T[0];
			}
			return Directory.GetFiles(path, "*", SearchOption.AllDirectories).Select(f => new T { name = Path.GetFileNameWithoutExtension(f) }).ToArray();
		}

		// A TextAsset is the text of path.json; any other type is filled from that JSON.
		public static T Load<T> (string path) where T : Object {
			var file = Path.Combine(root, path + ".json");
			if (!File.Exists(file)) {
				return null;
			}
			var text = File.ReadAllText(file);
			if (typeof(T) == typeof(TextAsset)) {
				return new TextAsset { name = Path.GetFileName(path), text = text } as T;
			}
			return JsonSerializer.Deserialize<T>(text, options);
		}

		// A TextAsset field holds its asset's Resources path.
		private class AssetPath : JsonConverter<TextAsset> {
			public override TextAsset Read (ref Utf8JsonReader reader, Type type, JsonSerializerOptions options) {
				return Load<TextAsset>(reader.GetString());
			}

			public override void Write (Utf8JsonWriter writer, TextAsset value, JsonSerializerOptions options) {
				throw new NotSupportedException();
			}
		}
	}
}
