using UnityEngine;

[System.Serializable]
public class FollowPath : MonoBehaviour {
	public bool pathLoop;
	public PathControlPoint[] controlPoints;
	public bool pathVisible = false;
	
	private int cur_path_target;
	private float cur_path_time;
	
	void Start () {
		cur_path_target = 1;
		cur_path_time = 0;
	}

	void Update () {
		if (cur_path_target < controlPoints.Length) {
			// Target 0 is reached only by looping, so its segment starts at the last point.
			int prevNode = (cur_path_target == 0)? controlPoints.Length-1 : cur_path_target-1;
			transform.position = Vector3.Lerp(controlPoints[prevNode].pos, controlPoints[cur_path_target].pos, cur_path_time / controlPoints[cur_path_target].duration);
			cur_path_time += Time.deltaTime;
			if (!(cur_path_time/controlPoints[cur_path_target].duration <= 1)) {
				cur_path_target++;
				cur_path_time = 0;
			}
			// Without looping, the object stays at the last point.
			if (cur_path_target >= controlPoints.Length && pathLoop) cur_path_target = 0;
		}
	}
}
