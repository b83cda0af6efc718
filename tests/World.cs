// A fresh world for each test, as a new start of the app: the engine stand-in's objects, time and
// input, the static fields of the game and of the service stand-ins as they were at start, and a
// data folder of the test's own for the user file and configs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class World
{
	static Dictionary<FieldInfo, object> start_values;

	public static string Reset()
	{
		Host.Reset();
		// The first call records start values and later calls restore them.
		if (start_values == null) start_values = StaticFields().ToDictionary(f => f, f => Copy(f.GetValue(null)));
		else foreach (KeyValuePair<FieldInfo, object> start in start_values) Restore(start.Key, start.Value);
		// Each reset gets a new, unique data folder.
		string data = Path.Combine(Path.GetTempPath(), "FistOfJesusTests", Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("FOJ_DATA_PATH", data);
		return data;
	}

	static IEnumerable<FieldInfo> StaticFields()
	{
		foreach (Type t in typeof(GameManager).Assembly.GetTypes().Concat(typeof(GameServer).Assembly.GetTypes()))
		{
			// Open generic types are skipped because their static fields cannot be read.
			if (t.ContainsGenericParameters || (t.Namespace ?? "").StartsWith("UnityEngine")) continue;
			// Static constructors are forced to run so the recorded values are the initialized
			// ones, not defaults.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!f.IsLiteral) yield return f;
		}
	}

	static void Restore(FieldInfo field, object start)
	{
		// Read-only fields cannot be set, so only a list's contents are restored. Fixed-size lists
		// such as arrays are left as they are.
		if (!field.IsInitOnly) { field.SetValue(null, Copy(start)); return; }
		IList list = field.GetValue(null) as IList;
		if (list == null || list.IsFixedSize) return;
		list.Clear();
		foreach (object item in (IList)start) list.Add(item);
	}

	static object Copy(object value)
	{
		// Arrays and generic collections are copied so a test's changes never reach the recorded
		// start values. Other values are shared.
		if (value is Array) return ((Array)value).Clone();
		if (value is ICollection && value.GetType().IsGenericType) return Activator.CreateInstance(value.GetType(), value);
		return value;
	}
}
