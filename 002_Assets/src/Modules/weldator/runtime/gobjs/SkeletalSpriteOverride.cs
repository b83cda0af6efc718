/*
 * Swaps sprites on a child SkeletalSprite according to named override packages and can put the
 * originals back. Awake records each original sprite by name and snapshots the default package
 * list; packages come from the inspector array, or from JSON through AddSpritePackage, into
 * package_dict. When overrideAtStart is set, OnEnable applies the default packages in order and
 * OnDisable resets the sprites and the default list. Awake has to run before the other methods,
 * since ResetSprites relies on the recorded originals.
 */
using UnityEngine;
using System.Collections.Generic;
using WeldaTor;

public class SkeletalSpriteOverride : MonoBehaviour {
	private SkeletalSprite _skel;
	
	[SerializeField]
	public List<string> packagesDefaults;
	/// <summary>
	/// Snapshot taken in Awake; OnDisable restores packagesDefaults to it, dropping defaults added
	/// later by AddSpritePackage.
	/// </summary>
	private List<string> orig_packagesDefaults;
	
	[SerializeField]
	public SpriteOverridePackage[] spritePackages;
	public Dictionary<string, SkeletalSpriteOverrideInfo[]> package_dict;
	
	private Dictionary<string, Sprite> orig_sprites;
	
	public bool overrideAtStart = true;
	
	[System.Serializable]
	public class SpriteOverridePackage {
		public string packageName;
		public SkeletalSpriteOverrideInfo[] spriteOverrides;
	}
	
	[System.Serializable]
	public class SkeletalSpriteOverrideInfo {
		public string originalSprite;
		public string overrideWithResource;
		public Sprite overrideWithSprite;
	}
	
	public void Awake() {
		_skel = GetComponentInChildren<SkeletalSprite>();
		if(packagesDefaults == null) { packagesDefaults = new List<string>(); }
		if(orig_packagesDefaults == null) { orig_packagesDefaults = new List<string>(); }
		orig_packagesDefaults.Clear();
		foreach(var pak in packagesDefaults) { orig_packagesDefaults.Add(pak); }
		
		if(orig_sprites == null) { orig_sprites = new Dictionary<string, Sprite>(); }
		for(int i = 0; i < _skel.spriteList.Count; i++) {
			if(_skel.spriteList[i].sprite == null) { continue; } // assuming if no sprite, not usable for json
			string orig_name = _skel.spriteList[i].sprite.name;
			orig_sprites[ orig_name ] = _skel.spriteList[i].sprite;
		}
		if(package_dict == null) { package_dict = new Dictionary<string, SkeletalSpriteOverrideInfo[]>(); } // don't wanna clear if someone loaded into it
		// Inspector packages overwrite earlier entries that have the same name.
		foreach(var pack in spritePackages) {
			package_dict[pack.packageName] = pack.spriteOverrides;
		}
	}
	
	/// <summary>
	/// Resets first so packages apply to the original sprites instead of stacking on earlier
	/// overrides.
	/// </summary>
	public void DoDefaults() {
		ResetSprites();
		foreach(string pakname in packagesDefaults) {
			ChangeSprites(pakname);
		}
	}
	
	public void OnEnable() { if(overrideAtStart) {
		foreach(string pakname in packagesDefaults) {
			ChangeSprites(pakname);
		}
	} }
	
	public void OnDisable() { if(overrideAtStart) {
		ResetSprites();
		packagesDefaults.Clear();
		foreach(var pak in orig_packagesDefaults) { packagesDefaults.Add(pak); }
	} }
	
	public void AddSpritePackage(JSON _package_json) {
		// Expects a "packagesDefaults" string list and a "package_dict" object whose keys are
		// package names and whose values are arrays of override entries; the defaults are appended
		// here, not applied.
		List<string> json_defs = _package_json.ToList<string>("packagesDefaults");
		foreach(var json_def in json_defs) {
			packagesDefaults.Add(json_def);
		}
		JSON json_dict = _package_json.ToJSON("package_dict");
		foreach(var json_package_name in json_dict.Keys) {
			List<JSON> json_overrides = json_dict.ToList<JSON>(json_package_name);
			SkeletalSpriteOverrideInfo[] overrides = new SkeletalSpriteOverrideInfo[json_overrides.Count];
			int xx = 0; foreach(var json_override in json_overrides) {
				overrides[xx] = new SkeletalSpriteOverrideInfo();
				JSON.LoadFromJSON(overrides[xx], json_override);
				xx++;
			}
			package_dict[json_package_name] = overrides;
		}
	}
	
	public void ChangeSprites(string package_name) {
		if(!_skel) { _skel = GetComponentInChildren<SkeletalSprite>(); }
		if(!_skel) { return; }
		SkeletalSpriteOverrideInfo[] package;
		package_dict.TryGetValue(package_name,out package);
		if(package != null) { 
			foreach(var ov in package) {
				for(int i = 0; i<_skel.spriteList.Count; i++) {
					if(_skel.spriteList[i].sprite == null) { continue; } // assuming if no sprite, not usable for json 
					// The resource is loaded once and cached in the entry, so later calls reuse
					// it.
					if(ov.overrideWithSprite == null) { ov.overrideWithSprite = (Sprite)Resources.Load(ov.overrideWithResource,typeof(Sprite)); }
					// Matching uses the current sprite name, so a later package can replace a
					// sprite an earlier one swapped in if it names that override sprite.
					if(_skel.spriteList[i].sprite.name == ov.originalSprite) {
						_skel.spriteList[i].sprite = ov.overrideWithSprite;
					}
				}
			}
			_skel.ForceSpriteUpdate();
		}
	}
	
	public void ResetSprites() {
		foreach(var package in package_dict.Values) {
			foreach(var ov in package) {
				for(int i = 0; i<_skel.spriteList.Count; i++) {
					// A slot is restored only if it holds an override sprite whose original name
					// was recorded in Awake.
					if(orig_sprites.ContainsKey(ov.originalSprite) && _skel.spriteList[i].sprite == ov.overrideWithSprite) {
						_skel.spriteList[i].sprite = orig_sprites[ ov.originalSprite ];
					}
				}
			}
		}
		_skel.ForceSpriteUpdate();
	}
}
