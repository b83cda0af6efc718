/*
 * Contract for named, depth-ordered touch areas that report a 2D axis.
 */
using UnityEngine;

public interface mUITouchAxis {
	int GetDepth();
	string GetName();
	bool IsInside( Vector2 cam_pos, Vector3 world_pos );
	Vector2 GetAxis();
    Transform GetTransform();
}
