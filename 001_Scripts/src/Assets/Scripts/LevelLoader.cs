using UnityEngine;

[System.Serializable]
public class LevelLoader : MonoBehaviour {
	
	private BoxCollider loader_box;
	private float lastTimeScale;
	
	// Use this for initialization
	void Start () {
		loader_box = this.collider as BoxCollider;
		// Stretches the trigger to depth 1000 on its local z, keeping x and y.
		loader_box.size = new Vector3(loader_box.size.x, loader_box.size.y, 1000);
		
		lastTimeScale = Time.timeScale;
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	void OnTriggerEnter(Collider other) {
		float oldLastTimeScale = lastTimeScale;
		// Stored at every enter and exit for the next comparison.
		lastTimeScale = Time.timeScale;
		if (oldLastTimeScale != Time.timeScale) {
		}
	}
	
	void OnTriggerExit(Collider other) {
		float oldLastTimeScale = lastTimeScale;
		lastTimeScale = Time.timeScale;
		if (oldLastTimeScale != Time.timeScale) {
		}
	}
}
