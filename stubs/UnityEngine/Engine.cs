// Stand-in for the Unity engine's player loop (UnityEngine): what the host drives. Frames advance
// game time; Start, Update, coroutines, Destroy and level loads run in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public static class Engine
	{
		internal static List<GameObject> sceneObjects = new List<GameObject>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static bool buildingAsset;
		static List<Routine> routines = new List<Routine>();
		static string pendingLevel;
		static readonly TrackedScheduler scheduler = new TrackedScheduler();

		/// <summary>The host: whether a scene exists, and building it.</summary>
		public static Func<string, bool> SceneExists = name => false;
		public static Action<string> SceneBuilder;
		public static Action<string> UrlOpened;
		public static Action QuitRequested;
		public static Dictionary<string, Func<GameObject>> Prefabs = new Dictionary<string, Func<GameObject>>();
		internal static Dictionary<string, Object> loadedAssets = new Dictionary<string, Object>();

		class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public object waitingOn;
			public float resumeAt;
		}

		class TrackedScheduler : TaskScheduler
		{
			public int pending;
			protected override void QueueTask(Task task)
			{
				Interlocked.Increment(ref pending);
				ThreadPool.UnsafeQueueUserWorkItem(_ => { TryExecuteTask(task); Interlocked.Decrement(ref pending); }, null);
			}
			protected override bool TryExecuteTaskInline(Task task, bool queued) { return TryExecuteTask(task); }
			protected override IEnumerable<Task> GetScheduledTasks() { return null; }
		}

		/// <summary>Finds a folder by walking up from the program's folder (Assets/Resources, data).</summary>
		public static string FindFolder(string relative)
		{
			for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, relative))) return Path.Combine(d.FullName, relative);
			return Path.Combine(Directory.GetCurrentDirectory(), relative);
		}

		/// <summary>The live root objects, oldest first.</summary>
		public static IEnumerable<GameObject> Roots() { return SceneObjects().Where(g => g.transform.parent == null); }

		internal static IEnumerable<GameObject> SceneObjects() { return sceneObjects.Where(g => !g.destroyed).ToList(); }

		internal static IEnumerable<GameObject> Hierarchy(GameObject g)
		{
			yield return g;
			foreach (Transform child in g.transform.children.ToList())
				foreach (GameObject d in Hierarchy(child.gameObject)) yield return d;
		}

		internal static MethodInfo FindMethod(Type t, string name)
		{
			for (; t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
				if (m != null) return m;
			}
			return null;
		}

		internal static object ConvertArg(object value, Type to)
		{
			if (value == null || to.IsInstanceOfType(value)) return value;
			return Convert.ChangeType(value, to);
		}

		static void Call(MonoBehaviour mb, string method)
		{
			MethodInfo m = FindMethod(mb.GetType(), method);
			if (m != null && m.GetParameters().Length == 0) Invoke(mb, m, new object[0]);
		}

		/// <summary>As in Unity, an exception in a script is logged and the game goes on.</summary>
		internal static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try
			{
				if (m.Invoke(mb, args) is IEnumerator routine) mb.StartCoroutine(routine);
			}
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
		}

		/// <summary>
		/// Only Awake is sent when a component wakes. This stub never calls OnEnable or OnDisable,
		/// whereas Unity calls them whenever a behaviour becomes enabled or disabled.
		/// </summary>
		internal static void Awake(Component c)
		{
			if (c is MonoBehaviour mb && !mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake");
			}
		}

		/// <summary>Awakes every component not yet awake in an object's active hierarchy, parents first.</summary>
		internal static void Activate(GameObject go)
		{
			if (go.isAsset) return;
			foreach (GameObject g in Hierarchy(go).ToList())
				if (g.activeInHierarchy)
					foreach (Component c in g.components.ToList()) Awake(c);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
		{
			Routine r = new Routine { owner = owner, body = body };
			Step(r);
			return new Coroutine();
		}

		static void Step(Routine r)
		{
			try
			{
				if (!r.body.MoveNext()) return;
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				return;
			}
			r.waitingOn = r.body.Current;
			if (r.waitingOn is WaitForSeconds w) r.resumeAt = Time.time + w.seconds;
			if (!routines.Contains(r)) routines.Add(r);
		}

		static bool Ready(Routine r)
		{
			if (r.waitingOn is WaitForSeconds) return Time.time >= r.resumeAt - 1e-4f;
			if (r.waitingOn is WWW www) return www.isDone;
			// Anything else yielded resumes on the next frame, including the empty Coroutine that
			// a nested StartCoroutine returns. Unity would hold the caller until that nested
			// coroutine has finished.
			return true;
		}

		/// <summary>
		/// One frame of dt game seconds: Start, Update, coroutines, then end-of-frame Destroy and level
		/// load. Tasks the frame's code queued run off this thread and are waited for before returning.
		/// </summary>
		public static void Frame(float dt) { OnMainThread(() => RunFrame(dt)); }

		/// <summary>Runs input the host delivers as the engine would, then waits for the tasks it queued.</summary>
		public static void OnMainThread(Action action)
		{
			Task work = new Task(action);
			work.RunSynchronously(scheduler);
			work.GetAwaiter().GetResult();
			SpinWait.SpinUntil(() => scheduler.pending == 0, 10000);
		}

		static void RunFrame(float dt)
		{
			Time.time += dt;
			Time.deltaTime = dt;
			// Only Start and Update are sent each frame. FixedUpdate and LateUpdate, which Unity
			// calls every frame, are never called here.
			foreach (MonoBehaviour mb in LiveBehaviours().Where(b => !b.started))
				if (Live(mb)) { mb.started = true; Call(mb, "Start"); }
			foreach (MonoBehaviour mb in LiveBehaviours().Where(b => b.started))
				if (Live(mb)) Call(mb, "Update");
			foreach (Routine r in routines.ToList())
			{
				if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy) { routines.Remove(r); continue; }
				if (!Ready(r)) continue;
				routines.Remove(r);
				Step(r);
			}
			Input.pressedKeys.Clear();
			EndOfFrame();
		}

		static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

		static List<MonoBehaviour> LiveBehaviours()
		{
			return SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(Live).ToList();
		}

		static void EndOfFrame()
		{
			while (destroyQueue.Count > 0)
			{
				List<Object> queue = destroyQueue.ToList();
				destroyQueue.Clear();
				foreach (Object o in queue) DestroyNow(o);
			}
			if (pendingLevel == null) return;
			string level = pendingLevel;
			pendingLevel = null;
			foreach (GameObject root in Roots().Where(g => !g.keepOnLoad).ToList()) DestroyNow(root);
			Application.loadedLevelName = level;
			SceneBuilder(level);
		}

		internal static void LoadLevel(string name)
		{
			if (!SceneExists(name))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			pendingLevel = name;
		}

		internal static void DestroyNow(Object o)
		{
			if (o == null) return;
			if (o is GameObject go)
			{
				foreach (GameObject g in Hierarchy(go).Reverse().ToList())
				{
					foreach (Component c in g.components.ToList()) DestroyComponent(c);
					g.destroyed = true;
					sceneObjects.Remove(g);
				}
				if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
			}
			else if (o is Component c)
			{
				c.gameObject.components.Remove(c);
				DestroyComponent(c);
			}
			else o.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
			c.destroyed = true;
		}

		/// <summary>Quits: OnApplicationQuit to every behaviour, then every object is destroyed; the next launch starts at time 0.</summary>
		public static void Quit()
		{
			foreach (MonoBehaviour mb in SceneObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList()) Call(mb, "OnApplicationQuit");
			foreach (GameObject root in Roots().ToList()) DestroyNow(root);
			routines.Clear();
			destroyQueue.Clear();
			pendingLevel = null;
			Time.time = 0;
		}

		/// <summary>Copies a hierarchy with its components; references inside it point at the copy.</summary>
		internal static Object Instantiate(Object original)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<Component> copies = new List<Component>();
			bool wasBuilding = buildingAsset;
			buildingAsset = false;
			GameObject copy = Copy(source, null, map, copies);
			buildingAsset = wasBuilding;
			copy.name = source.name + "(Clone)";
			foreach (Component c in copies) Remap(c, map);
			if (copy.activeInHierarchy) Activate(copy);
			return original is GameObject ? (Object)copy : (Object)map[original];
		}

		static GameObject Copy(GameObject source, Transform parent, Dictionary<object, object> map, List<Component> copies)
		{
			GameObject copy = new GameObject(source.name);
			copy.activeSelfFlag = false;
			if (parent != null) copy.transform.SetParentLocal(parent);
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component c in source.components.Where(c => !(c is Transform)))
			{
				// MemberwiseClone copies every field, private and non-serialized ones included.
				// Unity's Instantiate copies only serialized fields and leaves the rest at their
				// initial values.
				Component cc = c.CloneRaw();
				cc.SetOwner(copy);
				if (cc is MonoBehaviour mb) mb.awoken = mb.started = false;
				copy.components.Add(cc);
				map[c] = cc;
				copies.Add(cc);
			}
			foreach (Transform child in source.transform.children) Copy(child.gameObject, copy.transform, map, copies);
			copy.activeSelfFlag = source.activeSelfFlag;
			return copy;
		}

		static void Remap(Component c, Dictionary<object, object> map)
		{
			for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(c);
					if (v == null || v is string) continue;
					// Only values found in the map and items of generic lists are redirected to
					// the copy. Arrays and other collections stay shared with the original,
					// whereas Unity gives the clone its own copy of serialized arrays.
					if (map.TryGetValue(v, out object mapped)) f.SetValue(c, mapped);
					else if (v is IList list && !(v is Array) && v.GetType().IsGenericType)
					{
						IList fresh = (IList)Activator.CreateInstance(v.GetType());
						foreach (object item in list) fresh.Add(item != null && map.TryGetValue(item, out object m) ? m : item);
						f.SetValue(c, fresh);
					}
				}
		}
	}
}
