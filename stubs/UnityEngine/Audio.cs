// Stand-in for Unity 4's audio part (AudioClip, AudioSource). Nothing is heard: a source keeps its
// settings; clips are blank and have no length, so a played clip ends at once and only a looped one
// plays, until stopped or paused.
namespace UnityEngine
{
	// A blank placeholder clip with a name.
	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		bool playing;

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		/// <summary>
		/// This stub ignores playOnAwake, because nothing starts the source. Unity plays the clip
		/// when the source is enabled.
		/// </summary>
		public bool playOnAwake = true;

		public bool isPlaying { get { return playing && loop && clip != null; } }
		public void Play() { playing = true; }
		public void Pause() { playing = false; }
		public void Stop() { playing = false; }
	}
}
