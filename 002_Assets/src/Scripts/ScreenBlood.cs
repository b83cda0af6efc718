/*
 * On every enable, with probability splashProb, requests a GameUI blood splash at this position.
 */
using UnityEngine;

public class ScreenBlood : MonoBehaviour {
	public float splashProb;
	public float splashRadius;
	
	void OnEnable() {
		DoBloodScreenSplash();
	}
	
	public void DoBloodScreenSplash() {
		if (Random.value < splashProb)
			GameUI.SplashBlood(transform.position, splashRadius);
	}
}
