using UnityEngine;

[System.Serializable]
public class PathControlPoint {
	public Vector3 pos;
	/// <summary>
	/// Seconds to reach this point from the previous one.
	/// </summary>
	public float duration = 20.0f;
}
