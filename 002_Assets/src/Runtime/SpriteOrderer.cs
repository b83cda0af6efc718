/*
 * Each frame, sorts the direct children by world y, highest first, and gives every renderer under
 * child i either sortingOrder i or a local z of -i times zIncByOrder, so objects lower on screen
 * get higher order. It also runs in edit mode.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class SpriteOrderer : MonoBehaviour {
	public string spritesLayer;
	public bool orderWithZ = false;
	public bool onlyOnce = false;
	public float zIncByOrder = 0.0001f;
	
	bool already_done = false;
	
	private Transform _transform;
	private List<Transform> sprite_list;
	
	void Awake() {
		_transform = transform;
		if(UnityEngine.Application.isPlaying) {
			already_done = false;
		}
	}
	
	void Update() {
		if(sprite_list == null || sprite_list.Count!=_transform.childCount) {
			sprite_list = new List<Transform>(_transform.childCount);
		}
		for(int i = 0; i<_transform.childCount; i++) {
			if(i < sprite_list.Count) {
				sprite_list[i] = _transform.GetChild(i);
			} else {
				sprite_list.Add(_transform.GetChild(i));
			}
		}
		// Descending y: children at y 5, 2 and -1 get index 0, 1 and 2, so with z ordering their
		// renderers get z 0, -0.0001 and -0.0002.
		sprite_list.Sort( (_a,_b) => {
			float _ret = _a.position.y-_b.position.y;
			return (_ret<0)?1:(_ret>0)?-1:0;
		});
		for(int i = 0; i < sprite_list.Count; i++) {
			var rs = sprite_list[i].GetComponentsInChildren<Renderer>();
			foreach(var r in rs) {
				// Off-screen renderers are skipped unless onlyOnce is set, so a single pass covers
				// every renderer.
				if(!onlyOnce && !r.isVisible) { continue; }
				if(!string.IsNullOrEmpty(spritesLayer)) {
					r.sortingLayerName = spritesLayer;
				}
				if(orderWithZ) {
					Vector3 pp = r.transform.localPosition;
					pp.z = -i*zIncByOrder;
					r.transform.localPosition = pp;
				} else {
					r.sortingOrder = i;
				}
			}
		}
		// In play mode the first frame only sets the flag; with onlyOnce the component disables
		// itself on the second frame.
		if(UnityEngine.Application.isPlaying) {
			if(!already_done) {
				already_done = true;
			} else if(already_done && onlyOnce) {
				enabled = false;
			}
		}
	}
}
