/*
 * Detects 2D colliders inside a box, circle, cone or ray-shaped area placed relative to this
 * object, and keeps the list of what is currently sensed. SensorInfo holds the shape and can be
 * scaled or copied from another instance. In continuous mode Update re-queries on a random share
 * of frames and calls enterCB and exitCB as objects arrive and leave; otherwise SenseNow queries
 * on demand and no callbacks are made. Each query fills one reused buffer, then filters hits by
 * hierarchy, cone angle and tags.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SensorInfo {
	public SensorType sensorType;
	public Vector2 sensorOffset;
	public Vector2 sensorSize;
	public float sensorRadius;
	public float sensorAngle;
	public float sensorAngleRange;
	
	public SensorInfo() {
		
	}
	
	/// <summary>
	/// Scales size and radius by the same factor but leaves offset and angles as they are; size
	/// (2,4) and radius 3 with scale 0.5 become (1,2) and 1.5.
	/// </summary>
	public void ScaleSensorSize(float _scale) {
		sensorSize *= _scale;
		sensorRadius *= _scale;
	}
	
	/// <summary>
	/// A null source leaves every field unchanged.
	/// </summary>
	public void Copy(SensorInfo _info) {
		if(_info == null) { return; }
		sensorType = _info.sensorType;
		sensorOffset = _info.sensorOffset;
		sensorSize = _info.sensorSize;
		sensorRadius = _info.sensorRadius;
		sensorAngle = _info.sensorAngle;
		sensorAngleRange = _info.sensorAngleRange;
	}
}

public class SensorObject : MonoBehaviour {
	/// <summary>
	/// Size of the non-alloc hit buffer, so one query reports at most this many colliders.
	/// </summary>
	private const int max_sensed = 150;
	
	public string sensorName;
	public bool sensorContinuous = false;
	
	public SensorInfo sensorInfo;
	private Transform _transform;
	
	public CallbackSimple enterCB;
	public CallbackSimple exitCB;
	
	public LayerMask sensorLayers = -1;
	public string[] sensorTags = new string[0];
	
	/// <summary>
	/// Instance IDs already reported as entered, so enterCB fires once per arrival and exitCB once
	/// per departure.
	/// </summary>
	HashSet<int> _inside = new HashSet<int>();
	List<GameObject> _sensed = new List<GameObject>(max_sensed);
	private Collider2D[] _alloc_hits =  new Collider2D[max_sensed];
	
	private SkeletalSprite parent_skel;
	
	
	public IList<GameObject> sensed_objects { get { return _sensed.AsReadOnly(); } }
	
	void Awake() {
		_transform = transform;
	}
	
	void Start() {
		
	}
	
	/// <summary>
	/// Clears state so re-enabling starts with nothing inside; the SkeletalSprite is looked up in
	/// parents first, then children, and only while still unset.
	/// </summary>
	void OnEnable() {
		_inside.Clear();
		_sensed.Clear();
		
		if(parent_skel == null) {
			parent_skel = WeldaTor.GameObjectUtil.GetComponentInParents<SkeletalSprite>(_transform, false);
		}
		if(parent_skel == null) {
			parent_skel = _transform.GetComponentInChildren<SkeletalSprite>();
		}
	}
	
	void Update() {
		// Random.value lies in [0,1], so roughly two frames in three run a query.
		if(sensorContinuous) {
			// sense funcs are bit slow, so randomly don't check just to help us not fps spike
			if(Random.value > 0.33f) {
				UpdateSensor();
			}
		}
	}
	
	/// <summary>
	/// In continuous mode this returns the latest Update result without querying again.
	/// </summary>
	public IList<GameObject> SenseNow() {
		if(!sensorContinuous) {
			UpdateSensor();
		}
		return sensed_objects;
	}
	
	void UpdateSensor() {
		if(sensorInfo == null) { return; }
		
		int num = 0;
		Vector2 pos = _transform.position;
		Vector2 offset = sensorInfo.sensorOffset;
		// Mirrors the offset horizontally when the skeleton is mirrored or the object has negative
		// x scale.
		if((parent_skel && parent_skel.isMirror) || _transform.lossyScale.x<0) { offset.x = -offset.x; }
		switch(sensorInfo.sensorType) {
		// Corners are center plus and minus half the size: pos (0,0), offset (1,0), size (2,4)
		// give (0,-2) and (2,2).
		case SensorType.Box: num = Physics2D.OverlapAreaNonAlloc(pos+offset-.5f*sensorInfo.sensorSize, pos+offset+.5f*sensorInfo.sensorSize, _alloc_hits, sensorLayers); break;
		case SensorType.Circle:
		// Cone queries the whole circle here; the angle test below trims it.
		case SensorType.Cone: num = Physics2D.OverlapCircleNonAlloc(pos+offset, sensorInfo.sensorRadius, _alloc_hits, sensorLayers); break;
		case SensorType.Ray: num = Physics2D.OverlapAreaNonAlloc(pos+offset, pos+offset+Vector2.right*sensorInfo.sensorRadius, _alloc_hits, sensorLayers); break;
		}
		
		// filter hits, clear removed from _inside
		List<GameObject> _prev_sensed = new List<GameObject>(_sensed);
		_sensed.Clear();
		var _sensed_ids = new HashSet<int>();
		for(int i = 0; i < num; i++) {
			// Colliders in this sensor's own hierarchy are never sensed.
			bool ok = !_alloc_hits[i].transform.IsChildOf(_transform);
			if(ok && sensorInfo.sensorType == SensorType.Cone) {
				float rot = _transform.rotation.eulerAngles.z;
				Vector2 dir = new Vector2(Mathf.Cos(Mathf.Deg2Rad*(sensorInfo.sensorAngle+rot)),Mathf.Sin(Mathf.Deg2Rad*(sensorInfo.sensorAngle+rot)));
				// Keeps a hit only when the direction to its transform position is within
				// sensorAngleRange degrees of the aim, sensorAngle plus the z rotation; range 30
				// gives a cone 60 degrees wide.
				ok = Vector2.Angle(dir, (Vector2)_alloc_hits[i].transform.position-(pos+offset)) <= sensorInfo.sensorAngleRange;
			}
			// With tags set, a hit passes only when its tag or name equals one of the entries.
			if(ok && sensorTags != null && sensorTags.Length>0) {
				ModelInfo mod = null;
				ok = false;
				for(int n = 0; !ok && n < sensorTags.Length; n++) {
					string t = sensorTags[n];
					ok = (_alloc_hits[i].gameObject.tag == t) || (_alloc_hits[i].name == t) || (mod && mod.GetFlag(t));
				}
			}
			
			if(ok) {
				// HashSet.Add returns false for an ID already inside, so enterCB fires only on the
				// first query that finds the object.
				if(_inside.Add(_alloc_hits[i].gameObject.GetInstanceID()) && sensorContinuous) {
					enterCB.Call(_alloc_hits[i].gameObject);
				}
				_sensed.Add(_alloc_hits[i].gameObject);
				_sensed_ids.Add(_alloc_hits[i].gameObject.GetInstanceID());
			}
		}
		// Objects found last query but missing now get exitCB once, if they were inside.
		foreach(GameObject _go in _prev_sensed) {
			if(!_sensed_ids.Contains(_go.GetInstanceID()) && _inside.Remove(_go.GetInstanceID()) && sensorContinuous) {
				exitCB.Call(_go);
			}
		}
		// Drops stale IDs also in non-continuous mode, where the loop above calls nothing.
		_inside.RemoveWhere(x => !_sensed_ids.Contains(x) );
	}
	
	public static SensorObject GetSensorByName(GameObject _go, string _sensor_name) {
		var sensors = _go.GetComponentsInChildren<SensorObject>();
		foreach(var s in sensors) {
			// Null or empty names never match; the first match in child search order is returned.
			if(!string.IsNullOrEmpty(_sensor_name) && _sensor_name == s.sensorName) {
				return s;
			}
		}
		return null;
	}
}
