/*
 * Drives a 2D bone rig. Awake collects the BoneTip components that belong to this rig rather than
 * to a nested one, records their reference pose and finds the root bones. Each LateUpdate first
 * updates every root bone's subchain, then moves the requested socket bones onto their computed
 * global pose. Sockets are made on demand by GetSocketBone and cached by name. Setting isMirror
 * dirties the root bones, RestoreRefPose writes the recorded pose back, and animation events
 * arriving on this object are forwarded to its parent.
 */
using UnityEngine;
using System.Collections.Generic;
using WeldaTor;

// The rig: its BoneTip bones place the sprites listed in spriteList; sockets are bones whose transform follows the bone.
public class SkeletalSprite : MonoBehaviour {

	[System.Serializable]
	public class SpriteInfo {
		public Sprite sprite;
		public Vector2 offset;
		public float baseRot;
	}

	[System.Serializable]
	public class SocketInfo {
		public string socket_name;
		public Transform socket_t;

		public void MakeTransform(Transform _t) {
			_t.position = socket_t.position;
			_t.rotation = socket_t.rotation;
			_t.localScale = socket_t.lossyScale;
		}
	}

	public List<SpriteInfo> spriteList = new List<SpriteInfo>();

	private bool is_mirror;
	public bool isMirror {
		get { return is_mirror; }
		set {
			// Returning early keeps an unchanged value from dirtying every bone; StateIAMove sets
			// this on each frame it stands in place.
			if(is_mirror == value) { return; }
			is_mirror = value;
			foreach(BoneTip bone in root_bones) { bone.SetDirtyBone(); }
		}
	}

	private List<BoneTip> bones = new List<BoneTip>();
	private List<BoneTip> root_bones = new List<BoneTip>();
	private List<BoneTip.PoseBone> ref_pose = new List<BoneTip.PoseBone>();
	private Dictionary<string, SocketInfo> sockets = new Dictionary<string, SocketInfo>();
	private List<BoneTip> socket_bones = new List<BoneTip>();

	void Awake() {
		if(!transform.FindChild("sprites")) { new GameObject("sprites").transform.parent = transform; }
		foreach(BoneTip bone in GetComponentsInChildren<BoneTip>(true)) {
			// GetComponentsInChildren also finds bones of rigs nested below this one. A bone is
			// kept only when GetComponentInParents resolves it to this rig.
			if(GameObjectUtil.GetComponentInParents<SkeletalSprite>(bone.gameObject) != this) { continue; }
			bones.Add(bone);
			// ref_pose is filled in the same order as bones, so RestoreRefPose pairs them by
			// index.
			ref_pose.Add(new BoneTip.PoseBone(bone));
			if(bone.parentBone == null) { root_bones.Add(bone); }
		}
	}

	void LateUpdate() {
		// Bones are posed first so that PlaceSocket reads this frame's global values.
		foreach(BoneTip bone in root_bones) { bone.UpdateBoneSubchain(); }
		foreach(BoneTip bone in socket_bones) { PlaceSocket(bone); }
	}

	public SocketInfo GetSocketBone(string _name) {
		SocketInfo sock;
		// A repeated name returns the cached SocketInfo. A name that matches no bone gives null
		// and is not cached, so it is searched again on every call.
		if(sockets.TryGetValue(_name, out sock)) { return sock; }
		BoneTip bone = bones.Find(b => b.name == _name);
		if(bone == null) { return null; }
		sock = new SocketInfo();
		sock.socket_name = _name;
		sock.socket_t = bone.transform;
		sockets[_name] = sock;
		socket_bones.Add(bone);
		// The socket is placed at once, so the caller gets a positioned transform before the next
		// LateUpdate.
		PlaceSocket(bone);
		return sock;
	}

	// the socket transform takes the bone's place; mirroring shows as a negative x scale (SensorObject, nested weapon rigs read it)
	void PlaceSocket(BoneTip _bone) {
		Transform t = _bone.transform;
		Vector3 pos = _bone.GetBoneGlobalPosition();
		pos.z = _bone.GetBoneGlobalDepth();
		t.position = pos;
		t.rotation = Quaternion.Euler(0f, 0f, _bone.GetBoneGlobalRotation());
		Vector2 scale = _bone.GetBoneGlobalScale();
		Vector3 skel_s = transform.lossyScale, parent_s = t.parent.lossyScale;
		// Dividing by the parent's lossy scale makes the world scale equal bone scale times rig
		// scale. Example: bone scale (-1, 1), rig (2, 2), parent (2, 2) gives localScale (-1, 1,
		// 1), which is world (-2, 2).
		t.localScale = new Vector3(scale.x * skel_s.x / parent_s.x, scale.y * skel_s.y / parent_s.y, 1f);
	}

	public void RestoreRefPose() {
		for(int i = 0; i < bones.Count; i++) {
			BoneTip.PoseBone pose = ref_pose[i];
			bones[i].bone_pos = pose.bone_pos;
			bones[i].bone_rot = pose.bone_rot;
			bones[i].bone_scale = pose.bone_scale;
			bones[i].bone_order = pose.bone_order;
			bones[i].spriteIdx = pose.spriteIdx;
			bones[i].visibleSprite = pose.visibleSprite;
			bones[i].spriteColor = pose.spriteColor;
			// A dirty bone is recomputed from the restored values by the next LateUpdate.
			bones[i].SetDirtyBone();
		}
	}

	public void ForceSpriteUpdate() {
		foreach(BoneTip bone in bones) { bone.UpdateSprite(true); }
	}

	// the Animator's clips send their events on the skeleton: the receivers are on the character that holds it
	void Relay(string _event, AnimationEvent _evnt) {
		// Without a parent the event is dropped. DontRequireReceiver keeps a parent with no
		// matching method from logging an error.
		if(transform.parent) { transform.parent.SendMessage(_event, _evnt, SendMessageOptions.DontRequireReceiver); }
	}
	void attackEvent(AnimationEvent _evnt) { Relay("attackEvent", _evnt); }
	void weaponEvent(AnimationEvent _evnt) { Relay("weaponEvent", _evnt); }
	void throwEvent(AnimationEvent _evnt) { Relay("throwEvent", _evnt); }
	void OpenAttackChain(AnimationEvent _evnt) { Relay("OpenAttackChain", _evnt); }
	void SkelSpawnNewFX(AnimationEvent _evnt) { Relay("SkelSpawnNewFX", _evnt); }
	void SkelSpecialProj(AnimationEvent _evnt) { Relay("SkelSpecialProj", _evnt); }
	void SpecialFXSoundEvent(AnimationEvent _evnt) { Relay("SpecialFXSoundEvent", _evnt); }
}
