// Stand-in for the core of the Unity 4 engine (UnityEngine): objects, game objects, components,
// transforms, the MonoBehaviour life cycle, messages, coroutines, time, application, resources and
// the debug log. Only what the game calls. The frame loop is driven by the host (player or tests)
// through UnityEngine.Host. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public abstract class PropertyAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public class Object
	{
		static int next_id = 1;
		readonly int instance_id = next_id++;
		internal bool destroyed;
		string object_name = "";
		public HideFlags hideFlags;

		public virtual string name { get { return object_name; } set { object_name = value; } }
		public int GetInstanceID() { return instance_id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }
		public override int GetHashCode() { return instance_id; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Host.destroy_queue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}
		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			GameObject go = obj as GameObject;
			if (go != null) go.DestroyNow();
			else if (obj is Component) ((Component)obj).DestroyNow();
			else obj.destroyed = true;
		}
		/// <summary>
		/// The body is empty because only additive loads exist in this stub and none of them
		/// removes objects. In Unity, this mark keeps the object through a non-additive level load.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		public static Object Instantiate(Object original) { return Host.Clone(original, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Host.Clone(original, (Transform t) => { t.position = position; t.rotation = rotation; });
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Host.world.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
			}
			Array typed = Array.CreateInstance(type.IsSubclassOf(typeof(Object)) || type == typeof(Object) ? type : typeof(Object), found.Count);
			for (int i = 0; i < found.Count; i++) typed.SetValue(found[i], i);
			return typed as Object[] ?? found.ToArray();
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active_self = true;
		internal bool is_asset;
		internal bool in_world;
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			components.Add(new Transform { go = this });
			Host.Created(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active_self; } }
		public bool activeInHierarchy
		{
			get
			{
				if (!in_world || destroyed || !active_self) return false;
				Transform p = transform.parent_t;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}
		public bool CompareTag(string t) { return tag == t; }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			if (c is MonoBehaviour) Host.FillSerialized(c, 0);
			components.Add(c);
			if (activeInHierarchy && !Host.IsBuilding(this)) Host.Wake(c);
			return c;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in components) if (c.GetType().Name == type && !c.destroyed) return c;
			return null;
		}
		public T[] GetComponents<T>() where T : Component
		{
			return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
		}
		public T GetComponentInChildren<T>() where T : Component
		{
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : null;
		}
		public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		}
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			foreach (GameObject go in transform.Subtree())
				if (includeInactive || go.activeInHierarchy || (go.is_asset && go.active_self))
					foreach (Component c in go.components) if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
			return found.ToArray();
		}

		public void SetActive(bool value)
		{
			if (active_self == value) return;
			List<KeyValuePair<GameObject, bool>> before = transform.Subtree().Select(g => new KeyValuePair<GameObject, bool>(g, g.activeInHierarchy)).ToList();
			active_self = value;
			Host.ApplyActivation(before);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				MethodInfo m = Host.FindMethod(mb.GetType(), methodName, true);
				if (m == null) continue;
				received = true;
				object result;
				try { result = m.Invoke(mb, m.GetParameters().Length == 1 ? new object[] { value } : null); }
				catch (TargetInvocationException e) { Host.Report(e); continue; }
				if (result is IEnumerator) mb.StartCoroutine((IEnumerator)result);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			string path = name.TrimStart('/');
			foreach (GameObject go in Host.world.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				string full = go.transform.Path();
				if (name.StartsWith("/") ? full == path : (full == path || full.EndsWith("/" + path))) return go;
			}
			return null;
		}

		internal void DestroyNow()
		{
			if (destroyed) return;
			List<GameObject> subtree = transform.Subtree().ToList();
			foreach (GameObject go in subtree)
				if (go.activeInHierarchy) Host.Deactivate(go);
			foreach (GameObject go in subtree)
			{
				foreach (Component c in go.components)
				{
					if (c is MonoBehaviour && ((MonoBehaviour)c).awoken) Host.Call(c, "OnDestroy");
					c.destroyed = true;
				}
			}
			if (transform.parent_t != null) transform.parent_t.children.Remove(transform);
			foreach (GameObject go in subtree) { go.destroyed = true; Host.world.Remove(go); go.in_world = false; }
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public bool CompareTag(string t) { return go.tag == t; }

		public Renderer renderer { get { return go.renderer; } }
		public AudioSource audio { get { return go.audio; } }
		public Collider collider { get { return go.collider; } }
		public Collider2D collider2D { get { return go.collider2D; } }
		public ParticleSystem particleSystem { get { return go.particleSystem; } }

		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public Component GetComponent(string type) { return go.GetComponent(type); }
		public T[] GetComponents<T>() where T : Component { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return go.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return go.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return go.GetComponentsInChildren(type, includeInactive); }

		public void SendMessage(string methodName) { go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }

		internal void DestroyNow()
		{
			if (destroyed) return;
			// In this stub, destroying a Transform destroys its whole game object. Unity refuses
			// and logs an error instead.
			if (this is Transform) { go.DestroyNow(); return; }
			Behaviour b = this as Behaviour;
			if (b != null && b.enabled && go.activeInHierarchy) Host.Call(this, "OnDisable");
			if (this is MonoBehaviour && ((MonoBehaviour)this).awoken) Host.Call(this, "OnDestroy");
			destroyed = true;
			go.components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		bool is_enabled = true;
		public bool enabled
		{
			get { return is_enabled; }
			set
			{
				if (is_enabled == value) return;
				is_enabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb == null || !mb.awoken || !go.activeInHierarchy) return;
				Host.Call(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction { internal bool done; }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!go.activeInHierarchy && !go.is_asset)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Host.StartRoutine(this, routine);
		}
		public void Invoke(string methodName, float time)
		{
			Host.invokes.Add(new Host.Invocation { owner = this, method = methodName, at = Time.time + time });
		}
		public static void print(object message) { Debug.Log(message); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parent_t;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parent_t; }
			set
			{
				if (ReferenceEquals(parent_t, value)) return;
				Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
				List<KeyValuePair<GameObject, bool>> before = Subtree().Select(g => new KeyValuePair<GameObject, bool>(g, g.activeInHierarchy)).ToList();
				if (parent_t != null) parent_t.children.Remove(this);
				parent_t = value;
				if (value != null) value.children.Add(this);
				position = pos; rotation = rot;
				Vector3 ps = value != null ? value.lossyScale : Vector3.one;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
				Host.ApplyActivation(before);
			}
		}
		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.parent_t) if (ReferenceEquals(t, parent)) return true;
			return false;
		}
		public Transform FindChild(string name) { return Find(name); }
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Vector3 lossyScale
		{
			get
			{
				Vector3 s = parent_t != null ? parent_t.lossyScale : Vector3.one;
				return new Vector3(s.x * localScale.x, s.y * localScale.y, s.z * localScale.z);
			}
		}
		public Quaternion rotation
		{
			get { return parent_t != null ? parent_t.rotation * localRotation : localRotation; }
			set { localRotation = parent_t != null ? Quaternion.Inverse(parent_t.rotation) * value : value; }
		}
		public Vector3 position
		{
			get { return parent_t != null ? parent_t.TransformPoint(localPosition) : localPosition; }
			set { localPosition = parent_t != null ? parent_t.InverseTransformPoint(value) : value; }
		}
		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			return position + rotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			Vector3 l = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(Div(l.x, s.x), Div(l.y, s.y), Div(l.z, s.z));
		}

		internal IEnumerable<GameObject> Subtree()
		{
			yield return gameObject;
			foreach (Transform c in children.ToArray())
				foreach (GameObject g in c.Subtree()) yield return g;
		}
		internal string Path() { return parent_t == null ? name : parent_t.Path() + "/" + name; }
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public class ScriptableObject : Object { }

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
		internal static float fixed_time;
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
	}

	public static class Application
	{
		/// <summary>
		/// This stub always returns true. In Unity this is false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// This stub always returns Android. Unity returns the platform the player actually runs
		/// on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		/// <summary>
		/// This stub fixes the language at English unless a caller assigns it. In Unity it is
		/// read-only and comes from the device's language setting.
		/// </summary>
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static string loadedLevelName { get; internal set; }
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("FOJ_DATA_PATH");
				// This stub takes the folder from the FOJ_DATA_PATH environment variable, or falls
				// back to the temp folder, and creates it if needed. Unity gives a per-application
				// folder chosen by the platform.
				if (string.IsNullOrEmpty(path)) path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FistOfJesus");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		public static string streamingAssetsPath { get { return System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		public static bool CanStreamedLevelBeLoaded(string levelName) { return levelName != null && Host.scenes.ContainsKey(levelName); }
		public static void LoadLevelAdditive(string levelName) { LoadLevelAdditiveAsync(levelName); }
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			AsyncOperation op = new AsyncOperation();
			if (!CanStreamedLevelBeLoaded(levelName))
			{
				Debug.LogError("Level '" + levelName + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return op;
			}
			Host.pending_loads.Add(new KeyValuePair<string, AsyncOperation>(levelName, op));
			return op;
		}
		/// <summary>
		/// This stub only logs the address. Unity opens it in the device's browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		/// <summary>
		/// This stub only sets quitRequested, so the host stops stepping frames. OnApplicationQuit
		/// is sent only when the host calls Shutdown.
		/// </summary>
		public static void Quit() { Host.quitRequested = true; }
	}

	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Func<GameObject> build;
			if (Host.prefabs.TryGetValue(path, out build))
			{
				Object asset;
				if (!Host.prefab_assets.TryGetValue(path, out asset))
				{
					Host.building_assets++;
					try { asset = build(); } finally { Host.building_assets--; }
					Host.prefab_assets[path] = asset;
				}
				return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
			}
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
			foreach (string ext in new[] { ".txt", ".json", ".bytes", "" })
			{
				string file = System.IO.Path.Combine(Root, path + ext);
				if (File.Exists(file)) return Text(file);
			}
			return null;
		}
		// The text files in that folder of the game's Resources.
		public static Object[] LoadAll(string path)
		{
			string dir = System.IO.Path.Combine(Root, path);
			if (!Directory.Exists(dir)) return new Object[0];
			return Directory.GetFiles(dir).Select(Text).ToArray();
		}
		static string Root { get { return System.IO.Path.Combine(AppContext.BaseDirectory, "Resources"); } }
		static Object Text(string file) { return new TextAsset { name = System.IO.Path.GetFileNameWithoutExtension(file), text = File.ReadAllText(file) }; }
		/// <summary>
		/// This stub frees nothing and returns an operation that is already done. Unity unloads
		/// assets that are no longer referenced and completes over later frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}

	// The host's side of the engine: the frame loop, the scene and prefab registry, and what the
	// engine does between the game's calls (life cycle, coroutines, deferred destruction).
	public static class Host
	{
		public static float frameDelta = 1f / 60f;
		public static bool quitRequested;

		internal static readonly List<GameObject> world = new List<GameObject>();
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
		internal static readonly Dictionary<string, Object> prefab_assets = new Dictionary<string, Object>();
		internal static readonly List<KeyValuePair<Object, float>> destroy_queue = new List<KeyValuePair<Object, float>>();
		internal static readonly List<KeyValuePair<string, AsyncOperation>> pending_loads = new List<KeyValuePair<string, AsyncOperation>>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<Routine> routines = new List<Routine>();
		static List<GameObject> building;
		internal static int building_assets;

		internal class Invocation { public MonoBehaviour owner; public string method; public float at; }
		class Routine
		{
			public MonoBehaviour owner; public IEnumerator body; public Coroutine handle = new Coroutine();
			public object wait; public float wake_at; public int frame;
		}

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }
		// The first scene, loaded as the player starts: the level that loadedLevelName names, as
		// additive loads leave it.
		public static void StartScene(string name, Action build)
		{
			Application.loadedLevelName = name;
			Build(build);
		}

		// An exception in a script is logged and the frame goes on, as in the engine.
		public static readonly List<Exception> exceptions = new List<Exception>();
		internal static void Report(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			exceptions.Add(e);
			Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}
		public static void RegisterPrefab(string resourcesPath, Func<GameObject> build)
		{
			prefabs[resourcesPath] = build;
			prefab_assets.Remove(resourcesPath);
		}

		// Builds objects as a scene holds them: Awake and OnEnable run once the build is done, so
		// that the fields the build sets are there, as the inspector's were.
		public static void Build(Action build)
		{
			if (building != null) { build(); return; }
			building = new List<GameObject>();
			List<GameObject> made;
			try { build(); }
			finally { made = building; building = null; }
			foreach (GameObject go in made)
				if (go.activeInHierarchy) Activate(go);
		}

		public static void Reset()
		{
			foreach (GameObject go in world.ToArray())
				if (go.transform.parent_t == null) go.DestroyNow();
			world.Clear(); scenes.Clear(); prefabs.Clear(); prefab_assets.Clear();
			destroy_queue.Clear(); pending_loads.Clear(); invokes.Clear(); routines.Clear();
			building = null; building_assets = 0;
			Time.time = 0; Time.deltaTime = 0; Time.realtimeSinceStartup = 0; Time.frameCount = 0;
			Time.fixed_time = 0; Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f; frameDelta = 1f / 60f;
			Application.loadedLevelName = null;
			exceptions.Clear();
			quitRequested = false;
			Input.Reset();
			Physics2D.Reset();
			Screen.SetResolution(1280, 720, true);
		}

		public static void Run(int frames) { for (int i = 0; i < frames && !quitRequested; i++) Step(); }
		public static void RunSeconds(float seconds)
		{
			float end = Time.realtimeSinceStartup + seconds;
			while (Time.realtimeSinceStartup < end - 1e-5f && !quitRequested) Step();
		}

		public static void Step()
		{
			Input.BeginFrame();
			Time.frameCount++;
			Time.realtimeSinceStartup += frameDelta;
			Time.deltaTime = frameDelta * Time.timeScale;
			Time.time += Time.deltaTime;
			while (Time.fixedDeltaTime > 0 && Time.fixed_time + Time.fixedDeltaTime <= Time.time + 1e-6f)
			{
				Time.fixed_time += Time.fixedDeltaTime;
				ForEachBehaviour("FixedUpdate");
				Physics2D.Simulate(Time.fixedDeltaTime);
			}
			foreach (MonoBehaviour mb in LiveBehaviours())
				if (!mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) { mb.started = true; Call(mb, "Start"); }
			ForEachBehaviour("Update");
			foreach (Invocation inv in invokes.ToArray())
			{
				if (inv.at > Time.time) continue;
				invokes.Remove(inv);
				if (inv.owner) Call(inv.owner, inv.method);
			}
			foreach (Routine r in routines.ToArray())
			{
				if (!routines.Contains(r) || !Ready(r)) continue;
				Advance(r);
			}
			ForEachBehaviour("LateUpdate");
			ForEachBehaviour("OnGUI");
			EndOfFrame();
		}

		// Sends OnApplicationQuit, as the engine does when the application ends.
		public static void Shutdown() { ForEachBehaviour("OnApplicationQuit"); }

		static void EndOfFrame()
		{
			foreach (KeyValuePair<Object, float> d in destroy_queue.ToArray())
			{
				if (d.Value > Time.time) continue;
				destroy_queue.Remove(d);
				Object.DestroyImmediate(d.Key);
			}
			foreach (KeyValuePair<string, AsyncOperation> load in pending_loads.ToArray())
			{
				pending_loads.Remove(load);
				Build(scenes[load.Key]);
				load.Value.isDone = true;
			}
		}

		static IEnumerable<MonoBehaviour> LiveBehaviours()
		{
			foreach (GameObject go in world.ToArray())
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour) yield return (MonoBehaviour)c;
		}
		static void ForEachBehaviour(string message)
		{
			foreach (MonoBehaviour mb in LiveBehaviours())
				if (mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, message);
		}

		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> method_cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
		internal static MethodInfo FindMethod(Type type, string name, bool allowArgument)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name + allowArgument);
			MethodInfo found;
			if (method_cache.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && (m.GetParameters().Length == 0 || (allowArgument && m.GetParameters().Length == 1))) { found = m; break; }
			method_cache[key] = found;
			return found;
		}
		internal static void Call(Component c, string message)
		{
			MethodInfo m = FindMethod(c.GetType(), message, false);
			if (m == null) return;
			object result;
			try { result = m.Invoke(c, null); }
			catch (TargetInvocationException e) { Report(e); return; }
			if (result is IEnumerator && c is MonoBehaviour && message != "OnDestroy" && message != "OnDisable")
				((MonoBehaviour)c).StartCoroutine((IEnumerator)result);
		}

		internal static void Created(GameObject go)
		{
			if (building_assets > 0) { go.is_asset = true; return; }
			go.in_world = true;
			world.Add(go);
			if (building != null) building.Add(go);
		}
		internal static bool IsBuilding(GameObject go) { return building != null && building.Contains(go); }

		internal static void Wake(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.awoken) return;
			mb.awoken = true;
			Call(mb, "Awake");
			if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
		}
		static void Activate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				if (!mb.awoken) Wake(mb);
				else if (mb.enabled) Call(mb, "OnEnable");
			}
		}
		internal static void Deactivate(GameObject go)
		{
			routines.RemoveAll(r => ReferenceEquals(r.owner.go, go));
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.awoken && mb.enabled && !mb.destroyed) Call(mb, "OnDisable");
				if (c is Animator) ((Animator)c).Rewind();
			}
		}
		internal static void ApplyActivation(List<KeyValuePair<GameObject, bool>> before)
		{
			if (building != null) return;
			foreach (KeyValuePair<GameObject, bool> b in before)
			{
				bool now = b.Key.activeInHierarchy;
				if (now == b.Value) continue;
				if (now) Activate(b.Key); else Deactivate(b.Key);
			}
		}

		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator body)
		{
			Routine r = new Routine { owner = owner, body = body };
			routines.Add(r);
			Advance(r);
			return r.handle;
		}
		static bool Ready(Routine r)
		{
			if (!r.owner || !r.owner.gameObject.activeInHierarchy) { routines.Remove(r); return false; }
			if (r.frame == Time.frameCount) return false;
			if (r.wait is WaitForSeconds) return Time.time >= r.wake_at - 1e-5f;
			if (r.wait is Coroutine) return ((Coroutine)r.wait).done;
			if (r.wait is AsyncOperation) return ((AsyncOperation)r.wait).isDone;
			if (r.wait is WWW) return ((WWW)r.wait).isDone;
			return true;
		}
		static void Advance(Routine r)
		{
			r.frame = Time.frameCount;
			bool more;
			try { more = r.body.MoveNext(); }
			catch (Exception e) { Report(e); more = false; }
			if (!more)
			{
				routines.Remove(r);
				r.handle.done = true;
				return;
			}
			r.wait = r.body.Current;
			if (r.wait is WaitForSeconds) r.wake_at = Time.time + ((WaitForSeconds)r.wait).seconds;
		}

		// Instantiate: clones the object's hierarchy with its components and their serialized fields,
		// references inside the copy pointing to the copy.
		internal static Object Clone(Object original, Action<Transform> place)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<GameObject> made = new List<GameObject>();
			List<GameObject> outer = building;
			building = made;
			try
			{
				CloneObjects(source.transform, null, map);
				foreach (KeyValuePair<Object, Object> pair in map.ToArray())
					if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
				GameObject copy = (GameObject)map[source];
				copy.transform.parent_t = null;
				copy.transform.localPosition = source.transform.position;
				copy.transform.localRotation = source.transform.rotation;
				copy.name = source.name + "(Clone)";
				if (place != null) place(copy.transform);
			}
			finally { building = outer; }
			if (outer != null) outer.AddRange(made);
			else foreach (GameObject go in made) if (go.activeInHierarchy) Activate(go);
			return map[original];
		}
		static void CloneObjects(Transform t, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject src = t.gameObject;
			GameObject dst = new GameObject(src.name) { tag = src.tag, layer = src.layer, active_self = src.active_self };
			map[src] = dst;
			map[t] = dst.transform;
			dst.transform.parent_t = parent;
			if (parent != null) parent.children.Add(dst.transform);
			dst.transform.localPosition = t.localPosition;
			dst.transform.localRotation = t.localRotation;
			dst.transform.localScale = t.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = dst;
				dst.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in t.children) CloneObjects(child, dst.transform, map);
		}
		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			bool engine = from.GetType().Assembly == typeof(Object).Assembly;
			for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					object value = f.GetValue(from);
					if (engine || Serializable(f.FieldType)) f.SetValue(to, CopyValue(value, map, engine));
				}
			}
			if (from is Behaviour) ((Behaviour)to).enabled = ((Behaviour)from).enabled;
		}
		// As Unity's serializer does for a new script: serialized strings, arrays, lists and
		// [Serializable] classes are never null.
		internal static void FillSerialized(object target, int depth)
		{
			for (Type t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
					if (f.GetValue(target) != null || !Serializable(f.FieldType)) continue;
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(target, "");
					else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType) f.SetValue(target, Activator.CreateInstance(ft));
					else if (!typeof(Object).IsAssignableFrom(ft) && ft.IsClass && depth < 7 && ft.GetConstructor(Type.EmptyTypes) != null)
					{
						object value = Activator.CreateInstance(ft);
						FillSerialized(value, depth + 1);
						f.SetValue(target, value);
					}
				}
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.Assembly == typeof(Object).Assembly && t.IsValueType) return true;
			return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !(t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>));
		}
		static object CopyValue(object value, Dictionary<Object, Object> map, bool shallow)
		{
			if (value == null) return null;
			Object o = value as Object;
			if (o != null) { Object mapped; return map.TryGetValue(o, out mapped) ? mapped : o; }
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string) return value;
			if (value is Array)
			{
				Array src = (Array)value;
				Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), map, shallow), i);
				return dst;
			}
			if (value is IList && t.IsGenericType)
			{
				IList dst = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) dst.Add(CopyValue(item, map, shallow));
				return dst;
			}
			if (shallow || t.Assembly == typeof(Object).Assembly || !t.IsSerializable) return value;
			object copy = t.IsValueType ? value : Activator.CreateInstance(t, true);
			for (Type ct = t; ct != null && ct != typeof(object); ct = ct.BaseType)
				foreach (FieldInfo f in ct.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized && !f.IsInitOnly && Serializable(f.FieldType)) f.SetValue(copy, CopyValue(f.GetValue(value), map, false));
			return copy;
		}
	}
}
