/*
 * Contract for named, depth-ordered touch areas tested by screen or world point.
 */
using UnityEngine;

public interface mUITouchElement {
	
	int GetDepth();
	string GetName();
	bool IsInside( Vector2 cam_pos, Vector3 world_pos );
	Transform GetTransform();
}
