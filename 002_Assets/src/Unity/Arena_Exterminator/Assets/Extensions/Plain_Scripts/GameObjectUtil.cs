/*
 * Static helpers for walking the Unity hierarchy: building a slash path up to the root, climbing
 * parents to find a name or components, collecting tagged children, and gathering components
 * across the scene. It also has a reflection helper that overwrites the default culture. The
 * parent searches count the starting transform itself.
 */
using System.Collections.Generic;
using System.Globalization;
using System;
using System.Reflection;

using UnityEngine;

namespace WeldaTor {
	public static class GameObjectUtil {
		#region CULTURE
		public static string GetGameObjectPath (GameObject obj)
		{
			// Built from the object upward, so a Leaf under Root/Child gives "/Root/Child/Leaf".
			string path = "/" + obj.name;
			
			while (obj.transform.parent != null) {
				obj = obj.transform.parent.gameObject;
				path = "/" + obj.name + path;
			}
			
			return path;
		}

		public static void SetDefaultCulture (CultureInfo culture)
		{
			Type type = typeof(CultureInfo);
						
			// attempt #1
			try {
				type.InvokeMember("s_userDefaultCulture",
				                  BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
				                  null,
				                  culture,
				                  new object[] { culture });

				type.InvokeMember("s_userDefaultUICulture",
				                  BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
				                  null,
				                  culture,
				                  new object[] { culture });               	
			}
			catch {}
						
			// attempt #2
			try {
				type.InvokeMember("m_userDefaultCulture",
				                  BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
				                  null,
				                  culture,
				                  new object[] { culture });

				type.InvokeMember("m_userDefaultUICulture",
				                  BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
				                  null,
				                  culture,
				                  new object[] { culture });
			}
			catch {}
		}
		#endregion	
		
		#region FIND_FUNCTION
		public static GameObject[] FindGameObjectsWithLayer(int layer) {
			GameObject[] goArray = UnityEngine.Object.FindObjectsOfType(typeof(GameObject)) as GameObject[];
			List<GameObject> goList = new List<GameObject>();
			for (int i = 0; i < goArray.Length; i++) {
				if (goArray[i].layer == layer) {
					goList.Add(goArray[i]);
				}
			}
			// Returns null, not an empty array, when nothing is on the layer, so callers must
			// check for null.
			if (goList.Count == 0) {
				return null;
			}
			return goList.ToArray();
		}
		
		public static Transform FindParent (Transform _child, string parent_name)
		{
			while (_child) {
				if (_child.name ==  parent_name) {
					return _child;
				}
				
				_child = _child.parent;
			}
			
			return null;
		}

		public static T[] GetComponentsInParents<T> (GameObject root) where T : Component 
		{
			if (root) {
				return GetComponentsInParents<T>(root.transform);
			}
			return null;
		}
		
		public static T[] GetComponentsInParents<T> (Transform root) where T : Component 
		{
			List<T> buffer = new List<T>();
			
			Transform parent = root;
			// Results run from the root upward, with all T components of each level together.
			while(parent != null){
				buffer.AddRange(parent.GetComponents<T>());
				parent = parent.parent;
			}
			
			return buffer.ToArray();
		}
		
		public static T GetComponentInParents<T> (GameObject root, bool look_last = false) where T : Component 
		{
			if (root) {
				return GetComponentInParents<T>(root.transform, look_last);
			}
			return null;
		}
		
		public static T GetComponentInParents<T> (Transform root, bool look_last = false) where T : Component 
		{
			Transform parent = root;
			T last_component = null;
			while(parent != null){
				T component = parent.GetComponent<T>();
				if (component != null) {
					// Without look_last the nearest match wins; with it, the search carries on to
					// the top and the outermost match is returned.
					if (!look_last) {
						return component;
					}
					last_component = component;
				}
				
				parent = parent.parent;
			}
			
			return last_component;
		}
		
		public static T[] FindChildrenComponentsWithTag<T> (GameObject root, string tag)  where T : Component
		{
			List<T> cmp_list = new List<T>();
			
			// Search in the children
			foreach (Transform c in root.transform.GetComponentsInChildren (typeof(Transform), true)) {
				if (c.gameObject.CompareTag (tag)) {
					cmp_list.Add (c.gameObject.GetComponent<T> ());
				}
			}
			
			return cmp_list.ToArray ();
		}
		
		public static Transform[] FindChildrenWithTag (Transform root, string tag)
		{
			List<Transform> trans_list = new List<Transform>();
			
			// Search in the children
			foreach (Transform child in root) {
				// The recursion leaves out the starting transform and adds a child's descendants
				// before the child itself.
				trans_list.AddRange (FindChildrenWithTag (child, tag));
				if (child.gameObject.CompareTag (tag)) {
					trans_list.Add (child);
				}
			}
			
			return trans_list.ToArray ();
		}

		public static T[] FindAllObjectsOfTypeInScene<T> () where T : Component
		{
			List<T> type_list = new List<T>();
			// FindObjectsOfType returns only active objects, so the walk starts from active root
			// transforms. With includeInactive true, it then also collects inactive components
			// below them.
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType(typeof(Transform))) {
				if (t.parent == null) {
					type_list.AddRange (t.GetComponentsInChildren<T> (true));
				}
			}
			return type_list.ToArray ();
		}
		
		public static T[] FindAllObjectsOfTypeInSceneWithTag<T> (string _tag) where T : Component
		{
			List<T> type_list = new List<T>();
			// Filters the scene-wide result by tag, so it has the same reach over inactive
			// children.
			foreach (T c in FindAllObjectsOfTypeInScene<T> ()) {
				if (c.gameObject.CompareTag (_tag)) {
					type_list.Add (c);
				}
			}
			return type_list.ToArray ();
		}
		#endregion
	}
}
