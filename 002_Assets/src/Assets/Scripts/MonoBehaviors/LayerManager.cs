/*
 * Groups scene objects under one LevelLayers root and orders their sprites by height.
 * IncludeGameElement moves an object under the child for the first group whose tags match its tag.
 * For groups with a sorting layer and height ordering, it also records the object and its
 * renderers in a per-layer list. Update then sorts each list by world y every frame and writes the
 * index into each enabled renderer's sortingOrder. The static methods share one instance, found or
 * created by Initialize, and the component also runs in edit mode.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class LayerManager : MonoBehaviour {
	private static LayerManager _instance;
	
	[System.Serializable]
	public class LayerGroupInfo {
		public string _type;
		public string[] _tags;

		/// <summary>
		/// A private field without SerializeField, so Unity does not keep it; IncludeGameElement
		/// looks the group parent up again when it is missing.
		/// </summary>
		Transform __parent;
		public Transform _parent {
			get {
				return __parent;
			}
			set {
				__parent = value;
			}
		}
		public string _layer;
		public bool _orderByHeight;
	}
	[System.Serializable]
	public class LayerStateInfo {
		public string layer_name;
		/// <summary>
		/// Unity does not serialize this list or the renderer dictionary, so this state exists only
		/// while the scene stays loaded.
		/// </summary>
		private List<Transform> _list;
		/// <summary>
		/// Renderers under each tracked transform, cached on inclusion so Update need not search
		/// the children every frame.
		/// </summary>
		public Dictionary<Transform, Renderer[]> renderer_list; 
		public List<Transform> list {
			get {
				return _list;
			}
			set {
				_list = value;
			}
		}
	}

	[SerializeField] public List<LayerGroupInfo> layerGroups;
	
	/// <summary>
	/// Not serialized, and may be null when the instance was set by OnEnable rather than
	/// Initialize, which is why callers check it.
	/// </summary>
	List<LayerStateInfo> layer_state;
	// Use this for initialization
	static void Initialize ()
	{
		// Reuses any LayerManager already in the scene before creating a LevelLayers object, then
		// makes sure both lists exist.
		if(_instance) { return; }
				
		LayerManager t = FindObjectOfType(typeof(LayerManager)) as LayerManager;
		
		if(t == null) {
			GameObject m = new GameObject("LevelLayers");
			t = m.AddComponent<LayerManager>();
		}
		
		_instance = t;
		if(_instance.layerGroups == null)
			_instance.layerGroups = new List<LayerGroupInfo>();
		if(_instance.layer_state == null)
			_instance.layer_state = new List<LayerStateInfo>();
	}
	
	public static GameObject LayerManagerObject()
	{
		return _instance ? _instance.gameObject : null;
	}
	
	public void UpdateLayerPosition()
	{
		// For each group child with a non-zero x or y, shifts its children by its position and
		// then moves it to the origin; with no rotation or scale, the children keep their world
		// positions. Example: a parent at (2,0) with a child at world (3,1) sets the child to
		// (5,1), and zeroing the parent brings it back to (3,1). The root is found by name, not
		// through this component's transform.
		GameObject go = GameObject.Find("LevelLayers");
		if(go == null) return;

		foreach(Transform t in go.transform) {
			if(t.position.x == 0 && t.position.y == 0) continue;
			foreach(Transform i in t) {
				i.position = t.position + i.position;
			}
			t.position = Vector3.zero;
		}
	}
	
	public static void IncludeGameElement(GameObject _go) {
		if(_instance == null)
			Initialize();
		
		// Picks the first group, in list order, that lists the object's tag; an object that
		// matches no group is left where it is.
		LayerGroupInfo g = null;
		foreach(LayerGroupInfo t_g in _instance.layerGroups) {
			if(t_g._tags == null) continue;
			foreach(string _tag in t_g._tags) {
				if(_go.CompareTag(_tag)) {
					g = t_g;
					break;
				}
			}
			if(g != null) break;
		}
		
		if(g != null) {
			// The cached parent is reused only while it is still a direct child of the manager;
			// otherwise it is looked up by the group's _type name or created at the origin.
			if(!g._parent || g._parent.parent != _instance.transform) {
				g._parent = _instance.transform.FindChild(g._type);
				if(g._parent == null) {
					g._parent = new GameObject().transform;
					g._parent.gameObject.name = g._type;
					g._parent.parent = _instance.transform;
					g._parent.position = Vector3.zero;
					g._parent.localScale = Vector3.one;
				}
			}
			

			if(g._parent.name != g._type) {
				g._parent.gameObject.name = g._type;
			}
			if(_go.transform.parent != g._parent) {
				_go.transform.parent = g._parent;
			}
		
	
			
			
			// Only groups with a sorting layer and height ordering are tracked for per-frame
			// sorting; others are just reparented.
			if(!string.IsNullOrEmpty(g._layer) && g._orderByHeight) {
				LayerStateInfo LS_i = null;

				// make sure not null
				if(_instance.layer_state == null) {
					_instance.layer_state = new List<LayerStateInfo>();
				}
			
				foreach(LayerStateInfo LS in _instance.layer_state) {
					if(LS.layer_name == g._layer) {
						LS_i = LS;
						break;
					}
				}
				
				if(LS_i == null) {
					LS_i = new LayerStateInfo();
					LS_i.layer_name = g._layer;
					LS_i.list = new List<Transform>();
					LS_i.renderer_list = new Dictionary<Transform, Renderer[]>();
					
					_instance.layer_state.Add(LS_i);
				}
				// Including the same object twice adds a second list entry, while its renderer
				// cache entry is overwritten.
				LS_i.list.Add(_go.transform);

				Renderer[] renderers = _go.transform.GetComponentsInChildren<Renderer>();

				if(LS_i.renderer_list == null) 
					LS_i.renderer_list = new Dictionary<Transform, Renderer[]>();
			
				LS_i.renderer_list[_go.transform] = renderers;
				foreach(Renderer r in LS_i.renderer_list[_go.transform]) {
						r.sortingLayerName = LS_i.layer_name;
				}
			}
			
		}
		
	}
	
	/// <summary>
	/// Removes the object from the sort lists only; its cached renderers stay in renderer_list and
	/// its parent does not change.
	/// </summary>
	public static void RemoveGameElement(GameObject _go) {	
		
		if(_instance == null || _instance.layer_state == null)
			return;
		
		foreach(LayerStateInfo LS_i in _instance.layer_state) {
			if(LS_i.list != null)
				LS_i.list.Remove(_go.transform);
		}
	}
	
	/// <summary>
	/// Does not initialize the manager; returns null when no instance exists or no group's _type
	/// matches.
	/// </summary>
	public static LayerGroupInfo GetGroup(string _name)
	{
		if(!_instance)
		{return null;}
		foreach(LayerGroupInfo g in _instance.layerGroups) {
			if(g._type == _name)
				return g;
		}
		return null;
	}
	
	/// <summary>
	/// Refreshes the renderer cache and sorting layer in every layer that already tracks the
	/// object, for use after its child renderers change; untracked objects are ignored.
	/// </summary>
	public static void RedoLayerSprites(GameObject _go)
	{
		if(_instance == null || _go == null)
			return;		
		if(_instance.layer_state != null && _instance.layer_state.Count > 0) {
			foreach(LayerStateInfo LS_i in _instance.layer_state) {
				if(LS_i.renderer_list.ContainsKey(_go.transform)) {
					Renderer[] renderers = _go.transform.GetComponentsInChildren<Renderer>();
					LS_i.renderer_list[_go.transform] = renderers;
					foreach(Renderer r in LS_i.renderer_list[_go.transform]) {
							r.sortingLayerName = LS_i.layer_name;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Drops the object from every layer list and cache, then tracks it under new_layer when that
	/// name is not empty. The object is not reparented, and a null or empty name only untracks it.
	/// </summary>
	public static void ChangeLayer(GameObject _go, string new_layer)
	{
		if(_instance == null)
			return;		
		
		// remove from every layer
		if(_instance.layer_state != null && _instance.layer_state.Count > 0) {
			foreach(LayerStateInfo LS_i in _instance.layer_state) {
				LS_i.list.Remove(_go.transform);
				LS_i.renderer_list.Remove(_go.transform);
			}
		}
		
		if(!string.IsNullOrEmpty(new_layer)) {
			LayerStateInfo LS_i = null;
		
			// make sure not null
			if(_instance.layer_state == null) {
				_instance.layer_state = new List<LayerStateInfo>();
			}
			
			foreach(LayerStateInfo LS in _instance.layer_state) {
				if(LS.layer_name == new_layer) {
					LS_i = LS;
					break;
				}
			}
			
			if(LS_i == null) {
				LS_i = new LayerStateInfo();
				LS_i.layer_name = new_layer;
				LS_i.list = new List<Transform>();
				LS_i.renderer_list = new Dictionary<Transform, Renderer[]>();
				
				_instance.layer_state.Add(LS_i);
			}
			LS_i.list.Add(_go.transform);
			
			Renderer[] renderers = _go.transform.GetComponentsInChildren<Renderer>();
			LS_i.renderer_list[_go.transform] = renderers;
			foreach(Renderer r in LS_i.renderer_list[_go.transform]) {
				r.sortingLayerName = LS_i.layer_name;
			}
		}
	}
	
	/// <summary>
	/// Claims the singleton when none is set and flattens group positions; because of
	/// ExecuteInEditMode this also runs in the editor.
	/// </summary>
	void OnEnable() {
		if(!_instance) { _instance = this; }
		
		UpdateLayerPosition();
	}
	
	void Update() {
		if(layer_state != null && layer_state.Count > 0) {
			foreach(LayerStateInfo LS_i in layer_state) {
				// make sure not null
				if(LS_i.list == null)
					continue;
	
				// Sorts by descending y, so higher objects get lower sortingOrder; equal y falls
				// back to instance id, and null entries go first. Example: objects at y 3, 1 and
				// -2 get orders 0, 1 and 2, so the one at -2 draws in front.
				LS_i.list.Sort(
				delegate(Transform _a, Transform _b) { 
					if(_a == null) return -1;
					
					if(_b == null) return 1;
					// if the y pos is the same, sort by instance id
					if(_a.position.y == _b.position.y)
						return _a.gameObject.GetInstanceID() - _b.gameObject.GetInstanceID();
					
					return ((_a.position.y - _b.position.y) < 0) ? 1 : -1;
				});
	
				// Index i counts every entry, including skipped nulls, so orders can start above
				// 0. Only objects whose grandparent is this manager, meaning they sit under a
				// group parent, are updated, and disabled renderers keep their old order.
				for (int i = 0; i < LS_i.list.Count; i++) {
					if(LS_i.renderer_list == null) break;
					if(LS_i.list[i] == null) continue;
					if(LS_i.list[i].parent == null) continue;
					if(LS_i.list[i].parent.parent != transform) continue;
					
					foreach(Renderer r in LS_i.renderer_list[LS_i.list[i]]) {
						if(!r)
							continue;
						if(!r.enabled) continue;
						if(r.sortingOrder != i)
						r.sortingOrder = i;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Looks for a direct child named _layer_name, then falls back to the cached parent of a group
	/// with that _type; -1 means neither was found.
	/// </summary>
	public static int GetChildCount(string _layer_name)
	{
		if(_instance == null)
			return -1;
		Transform t = _instance.transform.FindChild(_layer_name);
		if(t)
		return t.childCount;
		else {
			foreach (LayerGroupInfo LS_i in _instance.layerGroups) {
				if(LS_i._type == _layer_name)
				{
					if(LS_i._parent)
					{
						return LS_i._parent.childCount;
				}
				}
			}
		}
		return -1;
	}
	/// <summary>
	/// Same lookup as GetChildCount; the group fallback returns null when _idx is out of range.
	/// </summary>
	public static Transform GetChildByIdx(int _idx, string _layer_name)
	{
		if(_instance == null)
			return null;
		Transform t = _instance.transform.FindChild(_layer_name);
		if(t)
			return t.GetChild(_idx);
		else {
			foreach (LayerGroupInfo LS_i in _instance.layerGroups) {
				if(LS_i._type == _layer_name)
				{
					if(LS_i._parent && LS_i._parent.childCount > _idx)
					{
						return LS_i._parent.GetChild(_idx);
					}
				}
			}
		}
		return null;
	}

}
