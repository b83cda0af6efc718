/*
 * Stores named values of seven kinds, bools, ints, floats, Vector2, Vector3, strings and
 * GameObjects, in runtime dictionaries, with defaults kept as key and value lists that Unity can
 * serialize. UnSerialize, run from Awake, copies each key with the value at the same index into
 * its dictionary through the setters. CreateModelInfo rebuilds this model from another instance's
 * default lists, and ClearModel empties the dictionaries. Getters give the type's default value
 * for a missing key.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModelInfo : MonoBehaviour {
	
	/// <summary>
	/// Unity does not serialize dictionaries, so each map is stored as a key list and a value list
	/// matched by index; each value list must be at least as long as its key list.
	/// </summary>
	[HideInInspector][SerializeField]
	public List<string> default_bools_k = new List<string>();
	[HideInInspector][SerializeField]
	public List<bool> default_bools_v = new List<bool>();
	/// <summary>
	/// Live values; edits here are not written back to the default lists.
	/// </summary>
	private Dictionary<string, bool> _bools = new Dictionary<string, bool>();
	
	[HideInInspector][SerializeField]
	public List<string> default_ints_k = new List<string>();
	[SerializeField][HideInInspector]
	public List<int> default_ints_v = new List<int>();
	private Dictionary<string, int> _ints = new Dictionary<string, int>();
	
	[HideInInspector][SerializeField]
	public List<string> default_floats_k = new List<string>();
	[HideInInspector][SerializeField]
	public List<float> default_floats_v = new List<float>();
	private Dictionary<string, float> _floats = new Dictionary<string, float>();
	
	[SerializeField][HideInInspector]
	public List<string> default_vec2_k = new List<string>();
	[SerializeField][HideInInspector]
	public List<Vector2> default_vec2_v = new List<Vector2>();
	private Dictionary<string, Vector2> _vec2 = new Dictionary<string, Vector2>();
	
	[SerializeField][HideInInspector]
	public List<string> default_vec3_k = new List<string>();
	[HideInInspector][SerializeField]
	public List<Vector3> default_vec3_v = new List<Vector3>();
	private Dictionary<string, Vector3> _vec3 = new Dictionary<string, Vector3>();
	
	[SerializeField][HideInInspector]
	public List<string> default_strings_k = new List<string>();
	[SerializeField][HideInInspector]
	public List<string> default_strings_v = new List<string>();
	private Dictionary<string, string> _strings = new Dictionary<string, string>();
	
	/// <summary>
	/// Unlike the other pairs these lists are private, yet SerializeField still saves them and
	/// shows them in the inspector.
	/// </summary>
	[SerializeField]
	private List<string> default_gos_k = new List<string>();
	[SerializeField]
	private List<GameObject> default_gos_v = new List<GameObject>() ;
	private Dictionary<string, GameObject> _gos = new Dictionary<string, GameObject>() ;
	
	private void Awake() {
		UnSerialize();
	}
	/// <summary>
	/// Outside play mode each dictionary is cleared first so repeated calls start over; in play
	/// mode existing entries stay and defaults overwrite matching keys. With duplicate keys in a
	/// list, the last value wins.
	/// </summary>
	public void UnSerialize() {
		if(!Application.isPlaying) { _bools.Clear(); }
		for(int i = 0; i < default_bools_k.Count; i++) { SetFlag(default_bools_k[i],default_bools_v[i]); }
		if(!Application.isPlaying) { _ints.Clear(); }
		for(int i = 0; i < default_ints_k.Count; i++) { SetInt(default_ints_k[i],default_ints_v[i]); }
		if(!Application.isPlaying) { _floats.Clear(); }
		for(int i = 0; i < default_floats_k.Count; i++) { SetFloat(default_floats_k[i],default_floats_v[i]); }
		if(!Application.isPlaying) { _vec2.Clear(); }
		for(int i = 0; i < default_vec2_k.Count; i++) { SetVec2(default_vec2_k[i],default_vec2_v[i]); }
		if(!Application.isPlaying) { _vec3.Clear(); }
		for(int i = 0; i < default_vec3_k.Count; i++) { SetVec3(default_vec3_k[i],default_vec3_v[i]); }
		if(!Application.isPlaying) { _strings.Clear(); }
		for(int i = 0; i < default_strings_k.Count; i++) { SetString(default_strings_k[i],default_strings_v[i]); }
		if(!Application.isPlaying) { _gos.Clear(); }
		for(int i = 0; i < default_gos_k.Count; i++) { SetGameObject(default_gos_k[i],default_gos_v[i]); }
	}
	
	
	/// <summary>
	/// Only runtime values are removed; the default lists stay, so UnSerialize can restore them.
	/// </summary>
	public void ClearModel() {
		_bools.Clear();
		_ints.Clear();
		_floats.Clear();
		_vec2.Clear();
		_vec3.Clear();
		_strings.Clear();
		_gos.Clear();
	}
	
	/// <summary>
	/// Copies the other model's default lists, not its runtime dictionaries, so values it set at
	/// runtime are not carried over. Only the key lists are null-checked.
	/// </summary>
	public void CreateModelInfo(ModelInfo _modInf) {
		_bools.Clear();
		if(_modInf.default_bools_k != null) { for(int i = 0; i < _modInf.default_bools_k.Count; i++) { SetFlag(_modInf.default_bools_k[i],_modInf.default_bools_v[i]); } }
		_ints.Clear();
		if(_modInf.default_ints_k != null) { for(int i = 0; i < _modInf.default_ints_k.Count; i++) { SetInt(_modInf.default_ints_k[i],_modInf.default_ints_v[i]); } }
		_floats.Clear();
		if(_modInf.default_floats_k != null) { for(int i = 0; i < _modInf.default_floats_k.Count; i++) { SetFloat(_modInf.default_floats_k[i],_modInf.default_floats_v[i]); } }
		_vec2.Clear();
		if(_modInf.default_vec2_k != null) { for(int i = 0; i < _modInf.default_vec2_k.Count; i++) { SetVec2(_modInf.default_vec2_k[i],_modInf.default_vec2_v[i]); } }
		_vec3.Clear();
		if(_modInf.default_vec3_k != null) { for(int i = 0; i < _modInf.default_vec3_k.Count; i++) { SetVec3(_modInf.default_vec3_k[i],_modInf.default_vec3_v[i]); } }
		_strings.Clear();
		if(_modInf.default_strings_k != null) { for(int i = 0; i < _modInf.default_strings_k.Count; i++) { SetString(_modInf.default_strings_k[i],_modInf.default_strings_v[i]); } }
		_gos.Clear();
		if(_modInf.default_gos_k != null) { for(int i = 0; i < _modInf.default_gos_k.Count; i++) { SetGameObject(_modInf.default_gos_k[i],_modInf.default_gos_v[i]); } }
	}
	
	/// <summary>
	/// Live view of the keys; Dictionary does not allow changing it while this is being enumerated.
	/// </summary>
	public IEnumerable<string> flag_keys { get { return _bools.Keys; } }
	/// <summary>
	/// TryGetValue leaves the out value at its default when the key is missing, so an absent flag
	/// reads false; the other getters likewise give 0, 0f, zero vectors or null.
	/// </summary>
	public bool GetFlag(string _name) { bool _ret; _bools.TryGetValue(_name,out _ret); return _ret; }
	/// <summary>
	/// Adds or overwrites; a null name throws from Dictionary.
	/// </summary>
	public void SetFlag(string _name, bool _val) { _bools[_name] = _val; }
	/// <summary>
	/// Removing an absent key does nothing.
	/// </summary>
	public void DeleteFlag(string _name) { _bools.Remove(_name); }
	
	public IEnumerable<string> int_keys { get { return _ints.Keys; } }
	public int GetInt(string _name) { int _ret; _ints.TryGetValue(_name,out _ret); return _ret; }
	public void SetInt(string _name, int _val) { _ints[_name] = _val; }
	public void DeleteInt(string _name) { _ints.Remove(_name); }
	
	public IEnumerable<string> float_keys { get { return _floats.Keys; } }
	public float GetFloat(string _name) { float _ret; _floats.TryGetValue(_name,out _ret); return _ret; }
	public void SetFloat(string _name, float _val) { _floats[_name] = _val; }
	public void DeleteFloat(string _name) { _floats.Remove(_name); }
	
	public IEnumerable<string> vec2_keys { get { return _vec2.Keys; } }
	public Vector2 GetVec2(string _name) { Vector2 _ret; _vec2.TryGetValue(_name,out _ret); return _ret; }
	public void SetVec2(string _name, Vector2 _val) { _vec2[_name] = _val; }
	public void DeleteVec2(string _name) { _vec2.Remove(_name); }
	
	public IEnumerable<string> vec3_keys { get { return _vec3.Keys; } }
	public Vector3 GetVec3(string _name) { Vector3 _ret; _vec3.TryGetValue(_name,out _ret); return _ret; }
	public void SetVec3(string _name, Vector3 _val) { _vec3[_name] = _val; }
	public void DeleteVec3(string _name) { _vec3.Remove(_name); }
	
	public IEnumerable<string> strings_keys { get { return _strings.Keys; } }
	/// <summary>
	/// An absent key returns null, not an empty string.
	/// </summary>
	public string GetString(string _name) { string _ret; _strings.TryGetValue(_name,out _ret); return _ret; }
	public void SetString(string _name, string _val) { _strings[_name] = _val; }
	public void DeleteString(string _name) { _strings.Remove(_name); }
	
	public IEnumerable<string> gos_keys { get { return _gos.Keys; } }
	public GameObject GetGameObject(string _name) { GameObject _ret; _gos.TryGetValue(_name,out _ret); return _ret; }
	public void SetGameObject(string _name, GameObject _val) { _gos[_name] = _val; }
	public void DeleteGameObject(string _name) { _gos.Remove(_name); }
}
