using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
	private mUILayout curtain_layout;
	private TextMesh loading_text;
	private string loading_text_localized;
	private Animator anim;

	public AudioClip loadingSound;

	private bool disappear_requested;
	private bool ad_showed = false;

	private Transform old_cam_t = null;
	// Use this for initialization
	void Awake ()
	{
		// Keep at a fixed distance from camera
		transform.position = CameraAdaptable.cam_t.position + (5.0f * Vector3.forward);
	}

	void Start()
	{
		// This will prevent pause/normal button pressed while loading.
		InputTouchManager.PushLayerBlock(name);

		if(!anim)
			anim = GetComponent<Animator>();

		if(!loading_text)
			loading_text = transform.FindChild("loading_text").GetComponent<TextMesh>();

		curtain_layout = transform.FindChild("curtain/curtain_drops").GetComponent<mUILayout>();

		transform.parent = CameraAdaptable.cam_t;

		loading_text_localized = LocalizationManager.GetText(loading_text.text);
	}

	void OnEnable()
	{
		// Reset on each enable, so a reused object asks for at most one ad and waits for a fresh
		// Disappear call.
		disappear_requested = false;
		ad_showed = false;

		AudioManager.PlaySound(loadingSound, false, "SFX");
	}

	public bool CanLoad()
	{
		if(!anim)
			anim = GetComponent<Animator>();
		// Without an Animator, loading may start at once; with one, only once the curtain has
		// reached its idle state.
		return !anim || anim.GetCurrentAnimatorStateInfo(0).IsName("base.idle_FX");
	}

	public void Disappear()
	{
		disappear_requested = true;
	}

	// Update is called once per frame
	void Update ()
	{
		// Update text first
		float cycle_time = TimeManager.time*3.0f;
		// Three phases per second: at time 0.5, cycle_time is 1.5, 1.5 % 3 falls in [1,2), and two
		// dots show.
		loading_text.text = loading_text_localized + (cycle_time % 3 < 1.0f? "." : (cycle_time % 3 < 2.0f ? ".." : "..."));

		if (CanLoad() && !ad_showed && GameManager.showAds)
		{
			if (!GameManager.game_user.money_buy_done) //check for this is important!
			{
				AdManager.ShowInterstitialAd();
				ad_showed = true;
			}
		}

		// The curtain stays up while an interstitial is on screen, even after Disappear was
		// called.
		if (disappear_requested && !AdManager.IsShowingInterstitial())
		{
			// Make the curtain go away. Start animation
			anim.SetTrigger("destroy");
			// We can pop block like this because there are not overlapping loading invocations
			InputTouchManager.PopLayerBlock();
			disappear_requested = false;
		}

		if (anim)
		{
			if(anim.GetCurrentAnimatorStateInfo(0).IsName("base.destroy_FX"))
			{
				if(anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
				{
					// MainMenu turns ads off before the first load from the splash, and this turns
					// them back on for later loads.
					GameManager.showAds = true;
					Destroy(gameObject);
				}
			}
		}

		curtain_layout.SetDirty (false);

	}
}
