/*
 * On each enable, copies the sprite renderer's sorting layer onto the particle renderer, when both
 * components are present.
 */
using UnityEngine;

public class ParticleSystemOverride : MonoBehaviour {

	void Start () {
	}


	void OnEnable()
	{
		ParticleSystem _ps = GetComponent<ParticleSystem>();
		if(_ps) {
			SpriteRenderer _sr = GetComponent<SpriteRenderer>();
			if(_sr) {
				_ps.renderer.sortingLayerID = _sr.sortingLayerID;
				_ps.renderer.sortingLayerName = _sr.sortingLayerName;
			}
		}

	}


	void Update () {
	}
}
