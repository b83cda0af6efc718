// Stand-in for Unity 4's rendering part (renderers, sprites, materials, textures, text meshes, camera,
// screen, particles, immediate GUI and gizmos). Data only: nothing is drawn; components keep their values.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureFormat { RGBA32 = 4 }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
		// The named shader (one object per name).
		public static Shader Find(string name)
		{
			Shader s;
			if (!known.TryGetValue(name, out s)) known[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Texture : Object
	{
		internal int w, h;
		public FilterMode filterMode = FilterMode.Bilinear;
		public int width { get { return w; } }
		public int height { get { return h; } }
	}

	public class Texture2D : Texture
	{
		internal byte[] raw;
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) { w = width; h = height; }
		public void LoadRawTextureData(byte[] data) { raw = data; }
		public void Apply() { }
	}

	public class Sprite : Object
	{
		Texture2D tex;
		Rect sprite_rect;
		Vector2 pivot;
		float ppu = 100f;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return new Sprite { tex = texture, sprite_rect = rect, pivot = pivot, ppu = pixelsPerUnit };
		}
		public Texture2D texture { get { return tex; } }
		// Local bounds in world units, around the pivot.
		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(sprite_rect.width / ppu, sprite_rect.height / ppu, 0f);
				return new Bounds(new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f), size);
			}
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Shader shader;
		public Texture mainTexture;

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name; shader = source.shader; mainTexture = source.mainTexture;
			floats = new Dictionary<string, float>(source.floats);
			colors = new Dictionary<string, Color>(source.colors);
		}
		public float GetFloat(string propertyName) { float v; return floats.TryGetValue(propertyName, out v) ? v : 0f; }
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
	}

	public class Renderer : Component
	{
		static readonly List<string> sorting_layers = new List<string> { "Default" };
		Material mat;
		int mat_owner;
		int layer_id;
		public bool enabled = true;
		public int sortingOrder;

		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }

		// The renderer's own copy of its material, made on first use (as Unity instantiates it).
		public Material material
		{
			get
			{
				if (mat_owner != GetInstanceID()) { mat = new Material(sharedMaterial); mat_owner = GetInstanceID(); }
				return mat;
			}
			set { mat = value; mat_owner = GetInstanceID(); }
		}
		public Material sharedMaterial
		{
			get { return mat ?? (mat = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" }); }
			set { mat = value; mat_owner = 0; }
		}

		public int sortingLayerID
		{
			get { return layer_id; }
			set { layer_id = value >= 0 && value < sorting_layers.Count ? value : 0; }
		}
		public string sortingLayerName
		{
			get { return sorting_layers[layer_id]; }
			set
			{
				int i = sorting_layers.IndexOf(value ?? "Default");
				if (i < 0) { sorting_layers.Add(value); i = sorting_layers.Count - 1; }
				layer_id = i;
			}
		}

		// World box: the sprite's box scaled and moved by the transform (rotation ignored), else an empty box at the position.
		public Bounds bounds
		{
			get
			{
				Vector3 pos = transform.position;
				SpriteRenderer sr = this as SpriteRenderer;
				if (sr == null || sr.sprite == null) return new Bounds(pos, Vector3.zero);
				Bounds b = sr.sprite.bounds;
				Vector3 s = transform.lossyScale;
				return new Bounds(pos + new Vector3(b.center.x * s.x, b.center.y * s.y, b.center.z * s.z),
					new Vector3(b.size.x * Mathf.Abs(s.x), b.size.y * Mathf.Abs(s.y), b.size.z * Mathf.Abs(s.z)));
			}
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class Font : Object { }

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
		public TextAnchor anchor = TextAnchor.UpperLeft;
		public Font font;
	}

	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;

		// The first enabled camera tagged "MainCamera", else the first camera.
		public static Camera main
		{
			get
			{
				Object[] all = FindObjectsOfType(typeof(Camera));
				foreach (Camera c in all) if (c.enabled && c.CompareTag("MainCamera")) return c;
				return all.Length > 0 ? (Camera)all[0] : null;
			}
		}

		// Screen pixels to world units through the orthographic view (camera rotation ignored).
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float units_per_pixel = 2f * orthographicSize / Screen.height;
			Vector3 cam = transform.position;
			return new Vector3(cam.x + (position.x - Screen.width * 0.5f) * units_per_pixel,
				cam.y + (position.y - Screen.height * 0.5f) * units_per_pixel, cam.z + position.z);
		}
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool showCursor = true;
		// The host sets the screen size here.
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
	}

	// Data only: no particle is simulated, so particleCount stays 0.
	public class ParticleSystem : Component
	{
		public float startSize = 1f;
		public bool isPlaying { get; private set; }
		public int particleCount { get { return 0; } }
		// Play and Stop act on the child systems too, as Unity's do.
		public void Play() { foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.isPlaying = true; }
		public void Stop() { foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.isPlaying = false; }
		public void Clear() { }
	}

	public class GUIStyle { }

	// Immediate-mode GUI: draws nothing.
	public static class GUI
	{
		public static void Box(Rect position, string text) { }
		public static void Box(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static string TextArea(Rect position, string text, GUIStyle style) { return text; }
	}

	// Editor gizmos: draw nothing.
	public static class Gizmos
	{
		public static Color color = Color.white;
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawIcon(Vector3 center, string name) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}
