// Stand-in for Unity 4's audio part (AudioClip, AudioSource). Nothing is heard: a source keeps its
// settings and plays its clip for the clip's length in real time (a blank clip has no length).
namespace UnityEngine
{
	// A blank placeholder clip with a name.
	public class AudioClip : Object
	{
		internal float length_seconds;
	}

	public class AudioSource : Behaviour
	{
		bool playing;
		float played; // seconds played before the current run
		float started_at;

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;

		public bool isPlaying
		{
			get
			{
				if (!playing || clip == null) return false;
				float at = played + (Time.realtimeSinceStartup - started_at) * Mathf.Abs(pitch);
				return loop || at < clip.length_seconds;
			}
		}
		public void Play() { played = 0f; playing = true; started_at = Time.realtimeSinceStartup; }
		public void Pause()
		{
			if (!playing) return;
			played += (Time.realtimeSinceStartup - started_at) * Mathf.Abs(pitch);
			playing = false;
		}
		public void Stop() { playing = false; played = 0f; }
	}
}
