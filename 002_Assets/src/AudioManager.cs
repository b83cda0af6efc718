/*
 * Plays sound effects and music through a singleton that builds itself on first use. Effects are
 * pooled GameObjects that carry an AudioSource: playing ones sit in all_sounds or looped_sounds,
 * and idle ones wait, inactive and parented under the manager, in free_sounds. Update returns
 * finished one-shots to the pool, while looped sounds go back only through the stop methods.
 * Volumes come from named categories that Awake copies from the inspector list into
 * categories_dict. Music uses a separate looping object that is created once and then reused.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour {
	
	private static AudioManager _instance;

	[System.Serializable]
	public class Sounds {
		public AudioClip muerteJugador;
		public AudioClip nivelCompletado;
	}

	[SerializeField]
	public Sounds 							gameSounds;
	public static Sounds game_sounds {
		get {
			// Returns null when no manager exists yet; this getter does not create one.
			return (_instance) ? _instance.gameSounds : null;
		}
	}

	private bool 							mute_sounds = false;

	private GameObject 						current_music;

	[System.Serializable]
	public class AudioCategory {
		public string category;
		public float 	volume = 1f;
	}

	[SerializeField]
	public List<AudioCategory> 				AudioCategories = new List<AudioCategory>();
	public Dictionary<string, AudioCategory> categories_dict = new Dictionary<string, AudioCategory>();

	/// <summary>
	/// Returns 0 when there is no instance or the category name is unknown.
	/// </summary>
	public static float GetAudioCategoryValue (string _cat) {
		if (_instance && _instance.categories_dict.ContainsKey(_cat)) {
			return _instance.categories_dict[_cat].volume;
		}
		return 0f;
	}
	
	public static void SetAudioCategoryValue (string _cat, float _val) {
		if (!_instance) { return; }
		// An unknown category is ignored, not added.
		if (_instance.categories_dict.ContainsKey(_cat)) {
			_instance.categories_dict[_cat].volume = _val;
		}
	}

	public static void SetCurrentMusicVolume () {
		if (!_instance) { return; }
			
		// Expects music to have been started and a category named "Music" to exist.
		_instance.current_music.audio.volume = 1f * _instance.categories_dict["Music"].volume;
	}
	
	private List<GameObject> free_sounds   = new List<GameObject>();
	private List<GameObject> looped_sounds = new List<GameObject>();
	private List<GameObject> all_sounds    = new List<GameObject>();

	public static void Initialize () {
		_instance = Object.FindObjectOfType(typeof(AudioManager)) as AudioManager;
		if (!_instance && Application.isPlaying) {
			_instance = GameManager.GetManagerObject().GetComponent<AudioManager>();
			if (!_instance) { _instance = GameManager.GetManagerObject().AddComponent<AudioManager>(); }
		}
	}
	
	void Awake () {
		// instance the sound object
		if (!_instance) {
			_instance = this;
		}
		// Rebuilds the lookup from the inspector list. Entries with empty names are skipped, and a
		// later entry with the same name replaces an earlier one.
		categories_dict.Clear();
		foreach (AudioCategory _cat in AudioCategories) {
			if (!string.IsNullOrEmpty(_cat.category)) {
				categories_dict[_cat.category] = _cat;
			}
		}
	}
	
	void Update () {
		// Walks the list backwards so that RemoveAt does not shift entries not yet visited.
		// Destroyed objects are dropped; stopped ones are deactivated, moved back under the
		// manager and added to the free pool.
		for (int i = all_sounds.Count - 1; i >= 0; i--) {
			if (all_sounds[i] == null) {
				all_sounds.RemoveAt(i);
				continue;
			}
			if (!all_sounds[i].audio.isPlaying) {
				all_sounds[i].SetActive(false);
				all_sounds[i].transform.parent = transform;
				free_sounds.Add(all_sounds[i]);
				all_sounds.RemoveAt(i);
			}
		}
	}
	
	public static AudioSource 	PlaySound 	(AudioClip _clip, bool bLooped = false, string category = "SFX") {
		if (!_instance) {
			Initialize();
		}
		if (_clip == null) {
			return null;
		}
		// The category must exist in categories_dict, or the indexer throws KeyNotFoundException;
		// the default category is "SFX".
		float v = 1f * _instance.categories_dict[category].volume;
		GameObject _new_sound = null;
		AudioSource _sound = null;
		// When muted, the pool is left untouched and the caller gets null.
		if (!_instance.mute_sounds) {
			// Takes the oldest free object first; a new one is created only when the pool is
			// empty.
			if (_instance.free_sounds.Count > 0) {
				_new_sound = _instance.free_sounds[0];
				_instance.free_sounds.RemoveAt(0);
				_new_sound.SetActive(true);
				_new_sound.name = "sound_tmp_" + _clip.name;
				_sound = _new_sound.GetComponent<AudioSource>();
			}
			else {
				_new_sound = new GameObject("sound_tmp_"+_clip.name);
				_new_sound.tag = "Sound";
				_sound = _new_sound.AddComponent<AudioSource>();
			}
			
			_sound.playOnAwake 	= false;
			_sound.clip 		= _clip;
			_sound.volume 		= v;
			_sound.pitch 		= 1.0f;

			// Parenting the sound to the camera at local zero keeps it at the listener's position
			// as the camera moves.
			_new_sound.transform.parent = CameraAdaptable.cam_t;
			_new_sound.transform.localPosition = Vector3.zero;

			// Looped sounds are kept out of all_sounds, so Update does not recycle them; they
			// return to the pool only through StopLoopedSound or StopAllLoopedSound.
			if (bLooped) {
				_sound.loop = true;
				_instance.looped_sounds.Add(_new_sound);
			}
			else {
				_sound.loop = false;
				_instance.all_sounds.Add(_new_sound);
			}
			_sound.Play();
			
			return _sound;
		}
		return null;
	}
	
	public static bool 			IsSoundPlaying	(AudioClip _sound) {
		// Checks only looped sounds, and returns true for any looped object that holds the clip,
		// even a paused one.
		for (int i = 0; i < _instance.looped_sounds.Count; i++) { 
			GameObject _o = _instance.looped_sounds[i];
			if (_o.audio.clip == _sound) { 
				return true;
			}
		}
		return false;
	}
	
	public static void 			Mute (bool _mute) {
		_instance.mute_sounds = _mute;
		// Muting stops both looped and one-shot sounds; the one-shots go back to the pool on the
		// next Update, once they report that they are not playing.
		if (_instance.mute_sounds) {
			StopAllSounds();
		}
	}
	
	/// <summary>
	/// Returns true when at least one looped or one-shot source was stopped.
	/// </summary>
	public static bool 			StopAllSounds () {
		bool result = StopAllLoopedSound ();
		for (int i = 0; i < _instance.all_sounds.Count; i++) {
			GameObject _o = _instance.all_sounds[i];
			if (_o != null && _o.audio != null) {
				_o.audio.Stop();
				result = true;
			}
		}
		return result;
	}
	
	public static bool 			StopLoopedSound (AudioClip _sound) {
		bool result = false;
		// Stops every looped instance of the clip, not just the first, and walks backwards because
		// matches are removed.
		for (int i = _instance.looped_sounds.Count - 1; i >= 0; i--) {
			GameObject _o = _instance.looped_sounds[i];
			if (_o != null && _o.audio != null && _o.audio.clip == _sound) { 
				_o.audio.Stop();
				_instance.looped_sounds.RemoveAt(i);
				_o.SetActive(false);
				_o.transform.parent = _instance.transform;
				_instance.free_sounds.Add(_o);
				result = true;
			}
		}
		return result;
	}
	
	public static bool 			StopAllLoopedSound () {
		bool result = false;
		for (int i = _instance.looped_sounds.Count - 1; i >= 0; i--) {
			GameObject _o = _instance.looped_sounds[i];
			if (_o != null && _o.audio != null) { 
				_o.audio.Stop();
				_instance.looped_sounds.RemoveAt(i);
				_o.SetActive(false);
				_o.transform.parent = _instance.transform;
				_instance.free_sounds.Add(_o);
				result = true;
			}
		}
		return result;
	}
	
	public static void 			PauseAllLoopedSound () {
		for (int i = 0; i < _instance.looped_sounds.Count; i++) {
			GameObject _o = _instance.looped_sounds[i];
			if (_o != null && _o.audio != null) { 
				_o.audio.Pause();
			}
		}
	}
	
	public static void 			ResumeAllLoopedSound () {
		for (int i = 0; i < _instance.looped_sounds.Count; i++) {
			GameObject _o = _instance.looped_sounds[i];
			if (_o != null && _o.audio != null) { 
				_o.audio.Play();
			}
		}
	}
	
	public static void 			PlayMusic (AudioClip _music, string _category = "Music", bool restart = false) {
		if (!_instance) {
			Initialize();
		}
		if (_music == null) { return; }
		
		// The music object is made once, parented to the main camera and set to loop.
		if (!_instance.current_music) {
			_instance.current_music = new GameObject("MusicAudio");
			_instance.current_music.tag = "Sound";
			AudioSource _audio = _instance.current_music.AddComponent<AudioSource>();
			_audio.playOnAwake 	= false;
			_audio.clip 		= _music;
			_audio.volume 		= 1f * _instance.categories_dict[_category].volume;
			_audio.pitch 		= 1.0f;
			_audio.loop = true;
			_instance.current_music.transform.parent = Camera.main.transform;
			_instance.current_music.transform.localPosition = Vector3.zero;		
			_audio.Play();
 		}
		else if (_instance.current_music.audio.clip != _music || restart) {
			_instance.current_music.audio.Stop();
			_instance.current_music.audio.clip = _music;
			_instance.current_music.audio.volume = 1f * _instance.categories_dict[_category].volume;
			_instance.current_music.audio.Play();
		}
	}

	public static void 			StopMusic () {
		if (!_instance) {
			Initialize();
		}
		if (_instance.current_music) {
			// Stops playback but keeps the object and its clip for reuse.
			_instance.current_music.audio.Stop();
		}
	}
}
