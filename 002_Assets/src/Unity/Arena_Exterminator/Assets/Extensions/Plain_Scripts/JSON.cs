/*
 * Holds a JSON object as a string-keyed dictionary whose values are nested JSON, List<object> or
 * MiniJSON's scalars, and converts it to text and to game objects. Setting serialized parses with
 * Json.Deserialize, and Parse rewraps every nested dictionary as JSON; the getter and
 * serialized_beauty print through the recursive Write. DumpToJSON and ToValue turn the fields
 * chosen by DataFields into those value kinds. LoadFromJSON and FromValue turn them back,
 * recursing into nested objects, arrays, lists and dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

using UnityEngine;
using Facebook.MiniJSON;

namespace WeldaTor {
	/// <summary>
	/// A JSON document: objects are JSON, arrays List&lt;object&gt;, numbers long or double, then string, bool and null.
	/// DumpToJSON / LoadFromJSON map the serializable fields of the game's classes to and from it.
	/// </summary>
	public class JSON {
		public Dictionary<string, object> fields = new Dictionary<string, object>();

		public IEnumerable<string> Keys { get { return fields.Keys; } }

		public object this[string key] {
			// A missing key reads as null instead of throwing. The To* readers below turn that
			// null into 0, false, an empty string or an empty JSON.
			get { object v; fields.TryGetValue(key, out v); return v; }
			set { fields[key] = value; }
		}

		public bool ContainsKey(string key) { return fields.ContainsKey(key); }

		#region READ
		/// <summary>
		/// Going through double truncates, so 2.7 gives 2 where Convert.ToInt32 would round to 3. A
		/// string such as "3.5" converts too.
		/// </summary>
		public int ToInt(string key) { object v = this[key]; return v == null ? 0 : (int)Convert.ToDouble(v, CultureInfo.InvariantCulture); }
		public float ToFloat(string key) { object v = this[key]; return v == null ? 0f : Convert.ToSingle(v, CultureInfo.InvariantCulture); }
		public bool ToBoolean(string key) { object v = this[key]; return v != null && Convert.ToBoolean(v, CultureInfo.InvariantCulture); }
		public string ToString(string key) { return Text(this[key]); }
		/// <summary>
		/// A missing or non-object value gives a new empty JSON, so chained reads never meet null.
		/// </summary>
		public JSON ToJSON(string key) { return this[key] as JSON ?? new JSON(); }
		public T[] ToArray<T>(string key) { return ToList<T>(key).ToArray(); }
		public List<T> ToList<T>(string key) {
			List<T> list = new List<T>();
			IList items = this[key] as IList;
			if (items != null) {
				foreach (object item in items) { list.Add((T)FromValue(item, typeof(T), null)); }
			}
			return list;
		}

		static string Text(object v) {
			if (v == null) { return string.Empty; }
			if (v is JSON) { return ((JSON)v).serialized; }
			if (v is bool) { return (bool)v ? "true" : "false"; }
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}
		#endregion

		#region TEXT
		public string serialized {
			get { return Write(false); }
			set {
				fields.Clear();
				// Fields are cleared first, so empty or unparsable text leaves an empty object and
				// never a mix of old and new keys.
				if (string.IsNullOrEmpty(value)) { return; }
				object parsed = Json.Deserialize(value);
				if (parsed == null) {
					Debug.LogWarning(":JSON: can't parse: " + value);
					return;
				}
				JSON obj = Parse(parsed) as JSON;
				// A top-level array or scalar parses but is not an object, so fields stay empty.
				if (obj != null) { fields = obj.fields; }
			}
		}

		public string serialized_beauty { get { return Write(true); } }

		static object Parse(object v) {
			IDictionary<string, object> dict = v as IDictionary<string, object>;
			if (dict != null) {
				JSON obj = new JSON();
				foreach (KeyValuePair<string, object> kv in dict) { obj.fields[kv.Key] = Parse(kv.Value); }
				return obj;
			}
			IList items = v as IList;
			if (items != null) {
				List<object> list = new List<object>();
				foreach (object item in items) { list.Add(Parse(item)); }
				return list;
			}
			return v;
		}

		string Write(bool indented) {
			StringBuilder sb = new StringBuilder();
			// Pretty output starts from "\n", so every member goes on its own line with two more
			// spaces per level. Compact output passes null, and appending null adds nothing.
			Write(sb, this, indented ? "\n" : null);
			return sb.ToString();
		}

		// indent: null on one line, else the line break and indentation the value starts on
		static void Write(StringBuilder sb, object v, string indent) {
			string inner = indent == null ? null : indent + "  ";
			if (v == null) { sb.Append("null"); }
			else if (v is JSON) {
				sb.Append('{');
				int n = 0;
				foreach (KeyValuePair<string, object> kv in ((JSON)v).fields) {
					// Trace for {"a":1} pretty: "{", then inner "\n  ", "\"a\"", ": ", "1", then
					// indent "\n" and "}".
					sb.Append(n++ > 0 ? "," : "").Append(inner);
					WriteString(sb, kv.Key);
					sb.Append(indent == null ? ":" : ": ");
					Write(sb, kv.Value, inner);
				}
				// An empty object prints as {} with no line break inside.
				sb.Append(n > 0 ? indent : "").Append('}');
			}
			else if (v is string) { WriteString(sb, (string)v); }
			else if (v is bool) { sb.Append((bool)v ? "true" : "false"); }
			else if (v is float) { sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture)); }
			else if (v is double) { sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture)); }
			else if (v is decimal) { sb.Append(((decimal)v).ToString(CultureInfo.InvariantCulture)); }
			else if (v is IList) {
				sb.Append('[');
				int n = 0;
				foreach (object item in (IList)v) {
					sb.Append(n++ > 0 ? "," : "").Append(inner);
					Write(sb, item, inner);
				}
				sb.Append(n > 0 ? indent : "").Append(']');
			}
			else if (v is IConvertible && !(v is Enum) && !(v is DateTime) && !(v is char)) { sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); }
			else { Write(sb, ToValue(v), indent); }
		}

		static void WriteString(StringBuilder sb, string s) {
			sb.Append('"');
			foreach (char c in s) {
				switch (c) {
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < ' ') { sb.Append("\\u").Append(((int)c).ToString("x4")); }
					else { sb.Append(c); }
					break;
				}
			}
			sb.Append('"');
		}
		#endregion

		#region OBJECTS
		// The fields Unity would serialize: public ones and [SerializeField] ones, not the engine's own on its objects.
		static IEnumerable<FieldInfo> DataFields(Type t) {
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				if (f.IsNotSerialized || f.IsInitOnly) { continue; }
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) { continue; }
				if (typeof(UnityEngine.Object).IsAssignableFrom(t) && f.DeclaringType.Assembly == typeof(UnityEngine.Object).Assembly) { continue; }
				yield return f;
			}
		}

		// References to engine objects (assets, scene objects) are not data; a MonoBehaviour on no GameObject is.
		static bool IsReference(object v) {
			MonoBehaviour mb = v as MonoBehaviour;
			return v is UnityEngine.Object && (mb == null || mb.gameObject != null);
		}

		public static JSON DumpToJSON(object obj) {
			JSON json = new JSON();
			foreach (FieldInfo f in DataFields(obj.GetType())) {
				object v = f.GetValue(obj);
				// Reference fields are left out entirely rather than written as null. Inside lists
				// they become null, which keeps the indexes.
				if (!IsReference(v)) { json.fields[f.Name] = ToValue(v); }
			}
			return json;
		}

		static object ToValue(object v) {
			if (v == null || v is string || v is bool || v is JSON) { return v; }
			if (v is Enum || v is char) { return v.ToString(); }
			if (v is DateTime) { return ((DateTime)v).ToString("o", CultureInfo.InvariantCulture); }
			// Numbers keep their own type here; Write formats them.
			if (v is IConvertible) { return v; }
			if (v is Rect) {
				Rect r = (Rect)v;
				JSON json = new JSON();
				json["x"] = r.x; json["y"] = r.y; json["width"] = r.width; json["height"] = r.height;
				return json;
			}
			if (v is IDictionary) {
				JSON json = new JSON();
				// Keys become invariant strings, for example int 5 becomes "5". FromValue converts
				// them back to the dictionary's key type.
				foreach (DictionaryEntry e in (IDictionary)v) { json.fields[Convert.ToString(e.Key, CultureInfo.InvariantCulture)] = ToValue(e.Value); }
				return json;
			}
			if (v is IList) {
				List<object> list = new List<object>();
				foreach (object item in (IList)v) { list.Add(IsReference(item) ? null : ToValue(item)); }
				return list;
			}
			// Any other class or struct becomes a nested object of its data fields, for example a
			// Vector2 becomes {"x":…,"y":…}.
			return DumpToJSON(v);
		}

		public static void LoadFromJSON(object target, JSON src) {
			if (target == null || src == null) { return; }
			foreach (FieldInfo f in DataFields(target.GetType())) {
				object v;
				// A key absent from src leaves the field's current value.
				if (!src.fields.TryGetValue(f.Name, out v)) { continue; }
				if (v == null && f.FieldType.IsValueType) { continue; }
				// Fields holding assets or scene objects are never overwritten. MonoBehaviour
				// fields are, through FromValue.
				if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) && !typeof(MonoBehaviour).IsAssignableFrom(f.FieldType)) { continue; }
				// The current value is passed so that a nested object is filled in place rather
				// than replaced.
				f.SetValue(target, FromValue(v, f.FieldType, f.GetValue(target)));
			}
		}

		static object FromValue(object v, Type t, object current) {
			if (v == null) { return null; }
			// A value already of the target type is returned unchanged, except lists, which are
			// rebuilt so their elements get converted. A long 3 passes for a long field; for an
			// int field it goes on to ChangeType.
			if (t == typeof(object) || t.IsInstanceOfType(v) && !(v is IList)) { return v; }
			if (t == typeof(string)) { return Text(v); }
			// Enum names match case-insensitively. Numbers map to the underlying value.
			if (t.IsEnum) { return v is string ? Enum.Parse(t, (string)v, true) : Enum.ToObject(t, Convert.ToInt64(v, CultureInfo.InvariantCulture)); }
			if (t == typeof(DateTime)) { return DateTime.Parse(Text(v), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); }
			if (t.IsPrimitive || t == typeof(decimal)) { return Convert.ChangeType(v, t, CultureInfo.InvariantCulture); }
			if (t == typeof(Rect)) {
				JSON r = (JSON)v;
				// A missing coordinate reads as 0 through ToFloat.
				return new Rect(r.ToFloat("x"), r.ToFloat("y"), r.ToFloat("width"), r.ToFloat("height"));
			}
			if (t.IsArray) {
				IList items = (IList)v;
				Array array = Array.CreateInstance(t.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++) { array.SetValue(FromValue(items[i], t.GetElementType(), null), i); }
				return array;
			}
			if (typeof(IDictionary).IsAssignableFrom(t)) {
				Type[] kv = t.GetGenericArguments();
				// Only generic dictionaries work, because the key and value types come from the
				// generic arguments. Each key string is converted, for example "5" to int 5.
				IDictionary dict = (IDictionary)Activator.CreateInstance(t);
				foreach (KeyValuePair<string, object> e in ((JSON)v).fields) { dict[FromValue(e.Key, kv[0], null)] = FromValue(e.Value, kv[1], null); }
				return dict;
			}
			if (typeof(IList).IsAssignableFrom(t)) {
				Type elem = t.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v) { list.Add(FromValue(item, elem, null)); }
				return list;
			}
			// A non-object value for a class or struct type leaves the current value.
			if (!(v is JSON)) { return current; }
			// With no current instance, one is made through a parameterless constructor, which may
			// be non-public. For a struct, the boxed copy from GetValue is filled and returned,
			// and SetValue stores it.
			object obj = current ?? Activator.CreateInstance(t, true);
			LoadFromJSON(obj, (JSON)v);
			return obj;
		}
		#endregion

		#region FILES_AND_VECTORS
		/// <summary>A config: a file at that path, else the text asset of that name (extension dropped) in Resources.</summary>
		public static JSON ReadFromFile(string path) {
			JSON json = new JSON();
			if (File.Exists(path)) {
				// The file takes precedence over a Resources asset. A missing or bad config gives
				// an empty JSON, never null.
				json.serialized = File.ReadAllText(path);
			} else {
				// Resources paths carry no extension, so "configs/level1.json" loads
				// "configs/level1".
				TextAsset asset = Resources.Load(Path.ChangeExtension(path, null), typeof(TextAsset)) as TextAsset;
				if (asset != null) { json.serialized = asset.text; }
				else { Debug.LogWarning(":JSON: config not found: " + path); }
			}
			return json;
		}

		/// <summary>"(x, y)" as Vector2.ToString() prints it; brackets and spaces optional.</summary>
		public static Vector2 parseVector2(string s) {
			float[] v = ParseFloats(s, 2);
			return new Vector2(v[0], v[1]);
		}

		/// <summary>"(x, y, z)" as Vector3.ToString() prints it; brackets and spaces optional.</summary>
		public static Vector3 parseVector3(string s) {
			float[] v = ParseFloats(s, 3);
			return new Vector3(v[0], v[1], v[2]);
		}

		static float[] ParseFloats(string s, int count) {
			float[] v = new float[count];
			// Example: "(1.5, -2)" trims to "1.5, -2" and gives 1.5 and -2. Missing or unparsable
			// parts stay 0, and extra parts are ignored.
			string[] parts = (s ?? string.Empty).Trim().Trim('(', ')', '[', ']').Split(',');
			for (int i = 0; i < count && i < parts.Length; i++) {
				float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]);
			}
			return v;
		}
		#endregion
	}
}
