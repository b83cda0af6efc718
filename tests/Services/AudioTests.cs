using UnityEngine;
using Xunit;
using static Services.ServiceScene;

namespace Services {

public class AudioTests
{
	[Fact] // Job 6: the profile's volumes set the categories; sounds and music play at their category's volume by the camera.
	public void SoundsAndMusicPlayAtTheirCategoryVolume()
	{
		World.Reset();
		Boot();
		// The SFX category starts at 0.5 before the profile's volumes are applied.
		Assert.Equal(0.5f, AudioManager.GetAudioCategoryValue("SFX"));
		User.sfxVol = 0.25f;
		User.musicVol = 0.75f;
		// The profile's volumes reach the categories only through this call.
		GameManager.UpdateMusicAndSFXConfiguration();
		AudioSource hit = AudioManager.PlaySound(new AudioClip { name = "hit" });
		Assert.Equal(0.25f, hit.volume);
		// Sounds are parented to the camera, so they play where it is.
		Assert.Same(CameraAdaptable.cam_t, hit.transform.parent);
		AudioClip menu = new AudioClip { name = "menu" }, level = new AudioClip { name = "level" };
		AudioManager.PlayMusic(menu);
		AudioSource music = GameObject.Find("MusicAudio").GetComponent<AudioSource>();
		Assert.True(music.isPlaying && music.loop && music.clip == menu);
		Assert.Equal(0.75f, music.volume);
		AudioManager.PlayMusic(level);
		// A second PlayMusic swaps the clip on the same music source.
		Assert.Same(level, music.clip);
		AudioManager.StopMusic();
		Assert.False(music.isPlaying);
		AudioManager.Mute(true);
		// While muted no sound is played and PlaySound returns null.
		Assert.Null(AudioManager.PlaySound(new AudioClip { name = "muted" }));
		NoErrors();
	}

	[Fact] // With no manager in the scene yet, a sound plays at its category's volume, on the managers' own AudioManager.
	public void SoundPlaysWithNoManagerYet()
	{
		World.Reset();
		AudioSource hit = AudioManager.PlaySound(new AudioClip { name = "hit" });
		Assert.Equal(AudioManager.GetAudioCategoryValue("SFX"), hit.volume);
		// The first sound creates the managers' object with exactly one AudioManager.
		Assert.Single(GameManager.GetManagerObject().GetComponents<AudioManager>());
		NoErrors();
	}

	[Fact] // Finished sounds go back to the pool and are reused; looped ones play until stopped; an unknown category is ignored.
	public void SoundsAreReusedAndLoopsStop()
	{
		World.Reset();
		Boot();
		AudioSource first = AudioManager.PlaySound(new AudioClip { name = "a" });
		Host.Step();
		// A finished sound's object is deactivated after one step and returned to the pool.
		Assert.False(first.gameObject.activeSelf);
		AudioSource second = AudioManager.PlaySound(new AudioClip { name = "b" });
		// The pooled source is reused and renamed after its new clip.
		Assert.Same(first, second);
		Assert.Equal("sound_tmp_b", second.name);
		AudioClip loop = new AudioClip { name = "rain" };
		AudioManager.PlaySound(loop, true);
		Host.Run(3);
		Assert.True(AudioManager.IsSoundPlaying(loop));
		Assert.True(AudioManager.StopLoopedSound(loop));
		Assert.False(AudioManager.IsSoundPlaying(loop));
		AudioManager.SetAudioCategoryValue("Voices", 0.1f);
		// Setting an unknown category is ignored; reading it gives 0.
		Assert.Equal(0f, AudioManager.GetAudioCategoryValue("Voices"));
		// A null clip plays nothing and returns null.
		Assert.Null(AudioManager.PlaySound(null));
		NoErrors();
	}
}
}
