/*
 * Loads a named texture for a source folder as a coroutine and exposes a completion flag.
 * LoadTexture first requests a .png file URL under the persistent data folder, and if no texture
 * comes back it requests a .unity3d asset bundle from the same place, keeping whatever it got in
 * the public fields. Callers start LoadTexture, then yield WaitForResource or poll
 * IsResourceLoaded before reading texture or asset.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class ResourceLoader : ScriptableObject {

	public Texture 		texture;
	public TextAsset 	text;
	public AssetBundle 	asset;
	public AudioClip 	sound;

	private bool is_resource_loaded;

	void Start()
	{
		is_resource_loaded = false;
	}

	string GetDownloadPath(string resource_name, string resource_source) 
	{
		return "file:///" + Application.persistentDataPath +"/"+ resource_source + "/" + resource_name;
	}

	/// <summary>
	/// Falls back to the ContentDL folder when the source folder has no name.jpg; the fallback path
	/// is returned without an existence check.
	/// </summary>
	string GetRawPath(string resource_name, string resource_source) 
	{
		string texture_name = resource_name + ".jpg";
		
		// first, try on the source route.
		string url = Path.Combine (Application.streamingAssetsPath, resource_source);
		url = Path.Combine (url, texture_name);
		
		if (!System.IO.File.Exists (url)){
			// second, try on the unique path
			url = Path.Combine (Application.streamingAssetsPath, "ContentDL");
			url = Path.Combine (url, texture_name);
		}
		
		return url;
	}

	string GetResourcePath(string resource_name, string resource_source) 
	{
		return resource_source + "/" + resource_name;
	}


	public IEnumerator LoadTexture(string resource_name, string resource_source)
	{
		float initDT = Time.realtimeSinceStartup;

		Debug.Log (" RESOURCE MANAGER: loading .. " + resource_source + " .. " + resource_name);

		// Cleared before the outputs are reset, so waiters block until this load ends and never
		// read a previous load's result.
		is_resource_loaded = false;

		texture = null;
		asset = null;

		// 1.- Try with disk
		WWW _www = new WWW (GetDownloadPath (resource_name, resource_source) + ".png");
		yield return _www;

		if (_www != null && string.IsNullOrEmpty(_www.error)) {
			texture = _www.texture;
		}

		// 2.- Try with unity3d disk
		if (!texture) {
			
			// Only reached when the PNG gave no texture; the bundle must hold an asset named
			// exactly resource_name.
			_www = new WWW (GetDownloadPath (resource_name, resource_source) + ".unity3d");
			yield return _www;

			if (_www != null && string.IsNullOrEmpty(_www.error)) {
				asset = _www.assetBundle;
				if(asset != null) texture = (Texture)asset.Load (resource_name, typeof(Texture));

  			}
		}

		// Set even when both attempts failed, so a waiter must still check texture for null.
		is_resource_loaded = true;

		Debug.Log (Time.realtimeSinceStartup - initDT + " : ended .. " + resource_source + " .. " + resource_name);
	}

	public IEnumerator LoadText(string resource_name, string resource_source)
	{
		float initDT = Time.realtimeSinceStartup;
		
		Debug.Log (" RESOURCE MANAGER: loading .. " + resource_source + " .. " + resource_name);

		Debug.Log (Time.realtimeSinceStartup - initDT + " : ended .. " + resource_source + " .. " + resource_name);

		return null;
	}

	public IEnumerator WaitForResource()
	{
		while (!is_resource_loaded) {
			yield return null;
		}
	}

	public bool IsResourceLoaded()
	{
		return is_resource_loaded;
	}
	
	void OnDisable()
	{
	}

}
