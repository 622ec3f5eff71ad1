// Stand-in for Unity's runtime services (UnityEngine): time, application, input, screen, log,
// prefs, resources, web requests, meshes, audio and physics, as the game uses them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using StbImageSharp;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public enum RuntimePlatform { OSXEditor, WindowsEditor, IPhonePlayer, Android }
	public enum ScreenOrientation { Portrait, LandscapeLeft }
	public enum KeyCode { None, Escape }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public static class Application
	{
		/// <summary>
		/// The platform is always Android, and isPlaying is always true. Unity reports the real
		/// platform.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isPlaying { get { return true; } }
		public static bool runInBackground { get; set; }
		public static string loadedLevelName { get; internal set; }
		public static void LoadLevel(string name) { Engine.LoadLevel(name); }
		public static void Quit() { Engine.QuitRequested?.Invoke(); }
		public static void OpenURL(string url) { Engine.UrlOpened?.Invoke(url); }
	}

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 position, deltaPosition;
	}

	public static class Input
	{
		internal static HashSet<KeyCode> pressedKeys = new HashSet<KeyCode>();
		/// <summary>Set by the host: the touches of the coming frame.</summary>
		public static Touch[] touches = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
		public static bool GetKeyDown(KeyCode key) { return pressedKeys.Contains(key); }
		/// <summary>The host presses a key for the next frame.</summary>
		public static void PressKey(KeyCode key) { pressedKeys.Add(key); }
	}

	public static class Screen
	{
		/// <summary>
		/// The screen size is fixed at 720 by 1280, unlike Unity, which reports the actual display.
		/// </summary>
		public static int width { get { return 720; } }
		public static int height { get { return 1280; } }
		public static ScreenOrientation orientation { get; set; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Prefs live only in this process's memory. Unity writes them to disk, so here they are
		/// lost when the program ends.
		/// </summary>
		static Dictionary<string, object> prefs = new Dictionary<string, object>();
		public static bool HasKey(string key) { return prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { prefs.Remove(key); }
		public static void DeleteAll() { prefs.Clear(); }
		public static string GetString(string key, string defaultValue = "") { return prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static int GetInt(string key, int defaultValue = 0) { return prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0) { return prefs.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static void SetString(string key, string value) { prefs[key] = value; }
		public static void SetInt(string key, int value) { prefs[key] = value; }
		public static void SetFloat(string key, float value) { prefs[key] = value; }
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		internal Texture2D(string name, byte[] png)
		{
			this.name = name;
			ImageResult img = ImageResult.FromMemory(png, ColorComponents.RedGreenBlueAlpha);
			width = img.Width;
			height = img.Height;
			pixels = new Color[width * height];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int i = ((height - 1 - y) * width + x) * 4;
					pixels[y * width + x] = new Color(img.Data[i] / 255f, img.Data[i + 1] / 255f, img.Data[i + 2] / 255f, img.Data[i + 3] / 255f);
				}
		}

		/// <summary>Rows from the bottom up, each left to right.</summary>
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) block[j * blockWidth + i] = pixels[(y + j) * width + x + i];
			return block;
		}
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public float volume = 1;
		public AudioClip lastPlayed;
		/// <summary>
		/// This only records the clip; no sound is played.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) { lastPlayed = clip; }
	}

	public static class Resources
	{
		/// <summary>
		/// A prefab the host registers, else Assets/Resources/path.txt as TextAsset or .png as
		/// Texture2D; null when missing. Each asset is loaded once.
		/// </summary>
		public static Object Load(string path)
		{
			if (Engine.loadedAssets.TryGetValue(path, out Object asset)) return asset;
			if (Engine.Prefabs.TryGetValue(path, out Func<GameObject> build))
			{
				Engine.buildingAsset = true;
				try { asset = build(); } finally { Engine.buildingAsset = false; }
			}
			else
			{
				string file = Path.Combine(Engine.FindFolder("Assets/Resources"), path);
				if (File.Exists(file + ".txt")) asset = new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file + ".txt") };
				else if (File.Exists(file + ".png")) asset = new Texture2D(Path.GetFileName(path), File.ReadAllBytes(file + ".png"));
				else return null;
			}
			Engine.loadedAssets[path] = asset;
			return asset;
		}
	}

	/// <summary>
	/// A web request. With the setting WWW_ROOT naming a folder, that folder stands in for the web
	/// server and serves the URL's file name; unset, the real request is made.
	/// </summary>
	public sealed class WWW : YieldInstruction
	{
		readonly Task<string> request;

		public WWW(string url, byte[] postData)
		{
			string root = Environment.GetEnvironmentVariable("WWW_ROOT");
			request = Task.Factory.StartNew(async () =>
			{
				if (!string.IsNullOrEmpty(root))
				{
					if (!Directory.Exists(root)) throw new Exception("Cannot connect to destination host");
					string file = Path.Combine(root, Path.GetFileName(new Uri(url).AbsolutePath));
					if (!File.Exists(file)) throw new Exception("404 Not Found");
					return File.ReadAllText(file);
				}
				using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
				{
					// This always sends a POST with postData. Unity's WWW sends a GET when
					// postData is null.
					HttpResponseMessage response = await client.PostAsync(url, new ByteArrayContent(postData));
					response.EnsureSuccessStatusCode();
					return await response.Content.ReadAsStringAsync();
				}
			}, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Current).Unwrap();
		}

		public bool isDone { get { return request.IsCompleted; } }
		public string text { get { return request.Status == TaskStatus.RanToCompletion ? request.Result : string.Empty; } }
		public string error { get { return request.IsFaulted ? request.Exception.InnerException.Message : null; } }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public Bounds bounds;

		public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; }
		/// <summary>
		/// Normals are not computed, and Optimize does nothing in this stub.
		/// </summary>
		public void RecalculateNormals() { }
		public void Optimize() { }

		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			bounds = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) bounds.Encapsulate(new Bounds(v, Vector3.zero));
		}
	}

	public class MeshFilter : Component { public Mesh mesh; }
	public class Material : Object { public Texture mainTexture; }

	public class MeshRenderer : Component
	{
		Material own;
		/// <summary>The renderer's own material, made on first use.</summary>
		public Material material { get { return own ?? (own = new Material()); } }
	}

	public class Rigidbody : Component
	{
		public Vector3 force;
		/// <summary>
		/// Forces only add up here; nothing moves, because no physics step runs.
		/// </summary>
		public void AddForce(Vector3 f) { force = force + f; }
	}

	public struct RaycastHit
	{
		public Collider collider;
		public float distance;
	}

	public abstract class Collider : Component
	{
		public abstract Bounds bounds { get; }

		protected Bounds World(Bounds local)
		{
			// Rotation is ignored, since the box is only scaled and moved. Unity's bounds enclose
			// the rotated collider.
			Vector3 s = transform.lossyScale;
			return new Bounds(transform.position + Vector3.Scale(s, local.center),
				new Vector3(Math.Abs(s.x * local.size.x), Math.Abs(s.y * local.size.y), Math.Abs(s.z * local.size.z)));
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
		public override Bounds bounds { get { return World(new Bounds(Vector3.zero, size)); } }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public override Bounds bounds { get { return World(sharedMesh == null ? new Bounds() : sharedMesh.bounds); } }
	}

	public static class Physics
	{
		/// <summary>Tests the ray against each active collider's bounds; the nearest wins.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit)
		{
			hit = new RaycastHit { distance = float.MaxValue };
			Ray ray = new Ray(origin, direction);
			foreach (Collider c in Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>()))
			{
				// Each collider's axis-aligned bounds are tested, not its shape, and a ray
				// starting inside a box hits it at distance 0. Unity tests the actual geometry and
				// skips colliders the ray starts in.
				float d = c.bounds.Intersect(ray);
				if (d >= 0 && d < hit.distance) hit = new RaycastHit { collider = c, distance = d };
			}
			return hit.collider != null;
		}
	}

	public class Camera : Behaviour
	{
		public static Camera main
		{
			// This returns the first active camera found. Unity returns the first enabled camera
			// tagged MainCamera.
			get { return (Camera)Object.FindObjectOfType(typeof(Camera)); }
		}

		/// <summary>Casts straight ahead from the screen point, one world unit a pixel, centred.</summary>
		public Ray ScreenPointToRay(Vector3 point)
		{
			return new Ray(transform.position + new Vector3(point.x - Screen.width / 2f, point.y - Screen.height / 2f, 0), Vector3.forward);
		}
	}
}
