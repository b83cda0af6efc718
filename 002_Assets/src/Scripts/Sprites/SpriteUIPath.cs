using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Places copies of pathSprite as hidden child objects along cubic Bezier segments, one segment
/// between each pair of consecutive path_points.
/// </summary>
public class SpriteUIPath : MonoBehaviour {
	public Sprite pathSprite;
	
	public string sortingLayerName;
	public int sortingOrder;
	public int steps;
	
	[System.Serializable]
	public class PathControlPoint {
		public Vector2 point;
		public Vector2 ctrl;
	}
	
	public List<PathControlPoint> path_points;
	
	void Start () {
	
	}
	
	public void TracePath() {	
		// Delete sprites if there is anyone
		if(steps == 0) {
			// Returning here when steps is 0 also keeps the 1f / steps division below from
			// running. Runs backwards because DestroyImmediate detaches each child at once and
			// shifts later indices.
			for(int i=(transform.childCount-1); i>=0; i--) {
				DestroyImmediate(transform.GetChild(i).gameObject);
			}
			return;
		}
		
		// Create sprite childs
		if(transform.childCount != (steps+1)*(path_points.Count-1)) {
			// Delete childs and create them again
			for(int i=(transform.childCount-1); i>=0; i--) {
				DestroyImmediate(transform.GetChild(i).gameObject);
			}
			
			for(int i=0; i<=steps*(path_points.Count-1); i++) {
				GameObject spri_trace = new GameObject("path_sprite_"+i);
				spri_trace.hideFlags = HideFlags.HideInHierarchy;
				spri_trace.transform.parent = transform;
				spri_trace.transform.localPosition = Vector3.zero;
				spri_trace.transform.localScale = Vector3.one;
				
				SpriteRenderer spri_ren = spri_trace.AddComponent<SpriteRenderer>();
				spri_ren.sprite = pathSprite;
				spri_ren.sortingLayerName = sortingLayerName;
				spri_ren.sortingOrder = sortingOrder;
			}
		}
		
		// Get each point and assign sprite
		float next_step = 1f / steps;
		
		// For Each segment
		for(int j=0; j<(path_points.Count-1); j++) {
		
			// For Each step on one segment
			for(int i=0; i<=steps; i++) {
				// Neighbouring segments share their end sprite. With steps 4, segment 0 uses
				// children 0-4 and segment 1 uses 4-8, and both place child 4 on
				// path_points[1].point.
				Transform spri_trace = transform.GetChild( i+(steps*j) );
				Debug.Log("trace path : " + j + ","+ i + " : => "+spri_trace.transform.localPosition + " ,next+ "+next_step);
				(spri_trace.renderer as SpriteRenderer).sprite = pathSprite;
				spri_trace.localPosition = CubicBezier(next_step*i, j); // To work with bezier 2D
				spri_trace.localScale = Vector3.one;
			}
		}
	}
	
	
	Vector2 CubicBezier(float t, int segment) {
		if(segment < path_points.Count-1) {
			// Calculates the interpolated position between two points
			float u = 1f - t;
			// ctrl is an offset, not a position. The first handle is point + ctrl and the second
			// is the next point minus its ctrl, so each node's two handles mirror through it.
			return u*u*u*path_points[segment].point + 3f*u*u*t*(path_points[segment].point + path_points[segment].ctrl) + 3f*u*t*t*(path_points[segment+1].point - path_points[segment+1].ctrl) + t*t*t*path_points[segment+1].point;
		}
		else {
			// If its the last node, returns last point
			return path_points != null && path_points.Count > 0 ? path_points[path_points.Count-1].point : Vector2.zero;
		}
	}
}
