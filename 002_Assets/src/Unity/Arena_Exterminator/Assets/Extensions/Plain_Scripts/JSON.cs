using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

using UnityEngine;

namespace WeldaTor {
	/// <summary>
	/// A JSON document: objects are JSON, arrays List&lt;object&gt;, numbers long or double, then string, bool and null.
	/// DumpToJSON / LoadFromJSON map the serializable fields of the game's classes to and from it.
	/// </summary>
	public class JSON {
		public Dictionary<string, object> fields = new Dictionary<string, object>();

		public IEnumerable<string> Keys { get { return fields.Keys; } }

		public object this[string key] {
			get { object v; fields.TryGetValue(key, out v); return v; }
			set { fields[key] = value; }
		}

		public bool ContainsKey(string key) { return fields.ContainsKey(key); }

		#region READ
		public int ToInt(string key) { object v = this[key]; return v == null ? 0 : (int)Convert.ToDouble(v, CultureInfo.InvariantCulture); }
		public float ToFloat(string key) { object v = this[key]; return v == null ? 0f : Convert.ToSingle(v, CultureInfo.InvariantCulture); }
		public bool ToBoolean(string key) { object v = this[key]; return v != null && Convert.ToBoolean(v, CultureInfo.InvariantCulture); }
		public string ToString(string key) { return Text(this[key]); }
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
				if (string.IsNullOrEmpty(value)) { return; }
				try {
					using (JsonDocument doc = JsonDocument.Parse(value)) {
						JSON parsed = Parse(doc.RootElement) as JSON;
						if (parsed != null) { fields = parsed.fields; }
					}
				} catch (JsonException e) {
					Debug.LogWarning(":JSON: can't parse: " + e.Message);
				}
			}
		}

		public string serialized_beauty { get { return Write(true); } }

		static object Parse(JsonElement e) {
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				JSON obj = new JSON();
				foreach (JsonProperty p in e.EnumerateObject()) { obj.fields[p.Name] = Parse(p.Value); }
				return obj;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in e.EnumerateArray()) { list.Add(Parse(item)); }
				return list;
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.Number: long l; return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
			}
		}

		string Write(bool indented) {
			using (MemoryStream ms = new MemoryStream()) {
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = indented, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) { Write(w, this); }
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object v) {
			if (v == null) { w.WriteNullValue(); }
			else if (v is JSON) {
				w.WriteStartObject();
				foreach (KeyValuePair<string, object> kv in ((JSON)v).fields) { w.WritePropertyName(kv.Key); Write(w, kv.Value); }
				w.WriteEndObject();
			}
			else if (v is string) { w.WriteStringValue((string)v); }
			else if (v is bool) { w.WriteBooleanValue((bool)v); }
			else if (v is float) { w.WriteNumberValue((float)v); }
			else if (v is double) { w.WriteNumberValue((double)v); }
			else if (v is decimal) { w.WriteNumberValue((decimal)v); }
			else if (v is IList) {
				w.WriteStartArray();
				foreach (object item in (IList)v) { Write(w, item); }
				w.WriteEndArray();
			}
			else if (v is IConvertible && !(v is Enum) && !(v is DateTime) && !(v is char)) { w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); }
			else { Write(w, ToValue(v)); }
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
				if (!IsReference(v)) { json.fields[f.Name] = ToValue(v); }
			}
			return json;
		}

		static object ToValue(object v) {
			if (v == null || v is string || v is bool || v is JSON) { return v; }
			if (v is Enum || v is char) { return v.ToString(); }
			if (v is DateTime) { return ((DateTime)v).ToString("o", CultureInfo.InvariantCulture); }
			if (v is IConvertible) { return v; }
			if (v is Rect) {
				Rect r = (Rect)v;
				JSON json = new JSON();
				json["x"] = r.x; json["y"] = r.y; json["width"] = r.width; json["height"] = r.height;
				return json;
			}
			if (v is IDictionary) {
				JSON json = new JSON();
				foreach (DictionaryEntry e in (IDictionary)v) { json.fields[Convert.ToString(e.Key, CultureInfo.InvariantCulture)] = ToValue(e.Value); }
				return json;
			}
			if (v is IList) {
				List<object> list = new List<object>();
				foreach (object item in (IList)v) { list.Add(IsReference(item) ? null : ToValue(item)); }
				return list;
			}
			return DumpToJSON(v);
		}

		public static void LoadFromJSON(object target, JSON src) {
			if (target == null || src == null) { return; }
			foreach (FieldInfo f in DataFields(target.GetType())) {
				object v;
				if (!src.fields.TryGetValue(f.Name, out v)) { continue; }
				if (v == null && f.FieldType.IsValueType) { continue; }
				if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) && !typeof(MonoBehaviour).IsAssignableFrom(f.FieldType)) { continue; }
				f.SetValue(target, FromValue(v, f.FieldType, f.GetValue(target)));
			}
		}

		static object FromValue(object v, Type t, object current) {
			if (v == null) { return null; }
			if (t == typeof(object) || t.IsInstanceOfType(v) && !(v is IList)) { return v; }
			if (t == typeof(string)) { return Text(v); }
			if (t.IsEnum) { return v is string ? Enum.Parse(t, (string)v, true) : Enum.ToObject(t, Convert.ToInt64(v, CultureInfo.InvariantCulture)); }
			if (t == typeof(DateTime)) { return DateTime.Parse(Text(v), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); }
			if (t.IsPrimitive || t == typeof(decimal)) { return Convert.ChangeType(v, t, CultureInfo.InvariantCulture); }
			if (t == typeof(Rect)) {
				JSON r = (JSON)v;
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
			if (!(v is JSON)) { return current; }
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
				json.serialized = File.ReadAllText(path);
			} else {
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
			string[] parts = (s ?? string.Empty).Trim().Trim('(', ')', '[', ']').Split(',');
			for (int i = 0; i < count && i < parts.Length; i++) {
				float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]);
			}
			return v;
		}
		#endregion
	}
}
