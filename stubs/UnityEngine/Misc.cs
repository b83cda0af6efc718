// Stand-in for small Unity 4 types: AssetBundle and the RuntimePlatform / SystemLanguage enums.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Holds only some of Unity's platforms.
	/// </summary>
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

	public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Portuguese = 28, Spanish = 34, Unknown = 42 }

	// A bundle of named assets; a bundle nobody filled answers null.
	public class AssetBundle : Object
	{
		internal readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		public Object Load(string name, Type type)
		{
			Object o;
			return assets.TryGetValue(name, out o) && type.IsInstanceOfType(o) ? o : null;
		}
	}
}
