// Stand-in for Unity 4's animation part (Animator, AnimatorStateInfo, controllers, clips, events).
// Without controller assets there are no transitions: the Animator keeps its parameters and, per layer,
// the state that Play (or the host, through SetState) put it in.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class AnimationClip : Object { }

	public class RuntimeAnimatorController : Object { }

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<AnimationClip, AnimationClip> overrides = new Dictionary<AnimationClip, AnimationClip>();
		public RuntimeAnimatorController runtimeAnimatorController;
		// The clip played in place of the given one (the clip itself when not overridden).
		public AnimationClip this[AnimationClip clip]
		{
			get { AnimationClip o; return overrides.TryGetValue(clip, out o) && o != null ? o : clip; }
			set { overrides[clip] = value; }
		}
	}

	public sealed class AnimationEvent
	{
		public float floatParameter;
		public int intParameter;
		public Object objectReferenceParameter;
		public string stringParameter;
	}

	public struct AnimatorStateInfo
	{
		internal int name_hash, short_hash, tag_hash;
		internal float time, state_length;
		internal bool looping;

		public int nameHash { get { return name_hash; } }
		public int tagHash { get { return tag_hash; } }
		public float normalizedTime { get { return time; } }
		public float length { get { return state_length; } }
		public bool loop { get { return looping; } }
		// True for the state's full name ("layer.state") or its short name.
		public bool IsName(string name) { int h = Animator.StringToHash(name); return h == name_hash || h == short_hash; }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>(); // triggers, read by GetBool too
		readonly List<AnimatorStateInfo> states = new List<AnimatorStateInfo>();
		readonly List<float> weights = new List<float>();
		readonly Dictionary<int, AnimatorStateInfo> known = new Dictionary<int, AnimatorStateInfo>(); // states the host described

		/// <summary>
		/// Speed has no effect in this stub, because a state's time changes only when Play or
		/// SetState sets it. Unity advances it every frame.
		/// </summary>
		public float speed = 1f;
		public bool logWarnings = true;
		public RuntimeAnimatorController runtimeAnimatorController;

		public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }
		/// <summary>
		/// An unknown name adds the parameter in this stub. Unity logs a warning and keeps no
		/// value.
		/// </summary>
		public void SetFloat(string name, float value) { floats[name] = value; }
		public bool GetBool(string name) { bool v; return bools.TryGetValue(name, out v) && v; }
		// A trigger stays set until reset (no transition consumes it here).
		public void SetTrigger(string name) { bools[name] = true; }
		public void ResetTrigger(string name) { bools[name] = false; }

		public void SetLayerWeight(int layerIndex, float weight)
		{
			while (weights.Count <= layerIndex) weights.Add(weights.Count == 0 ? 1f : 0f);
			weights[layerIndex] = weight;
		}

		public bool IsInTransition(int layerIndex) { return false; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return layerIndex >= 0 && layerIndex < states.Count ? states[layerIndex] : new AnimatorStateInfo(); }
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

		// layer -1 is the first layer; normalizedTime -infinity keeps the time when the state is already playing, else starts it at 0.
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			int dot = stateName.LastIndexOf('.');
			Enter(layer, StringToHash(stateName), StringToHash(dot < 0 ? stateName : stateName.Substring(dot + 1)), normalizedTime);
		}
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Enter(layer, stateNameHash, stateNameHash, normalizedTime);
		}
		void Enter(int layer, int hash, int short_hash, float normalizedTime)
		{
			AnimatorStateInfo s = GetCurrentAnimatorStateInfo(layer < 0 ? 0 : layer);
			bool same = s.name_hash == hash || s.short_hash == hash;
			if (!same && !known.TryGetValue(hash, out s)) s = new AnimatorStateInfo { name_hash = hash, short_hash = short_hash, state_length = 1f };
			if (!same) s.time = 0f;
			if (!float.IsNegativeInfinity(normalizedTime)) s.time = normalizedTime;
			Put(layer < 0 ? 0 : layer, s);
		}
		// As in Unity 4, a deactivated Animator loses its state: here it goes back to no state.
		internal void Rewind() { states.Clear(); }
		void Put(int layer, AnimatorStateInfo s)
		{
			while (states.Count <= layer) states.Add(new AnimatorStateInfo());
			states[layer] = s;
		}

		// Host API (what a controller asset would hold): puts a layer in the named state with its tag, time, length
		// and looping; a later Play of that state (by full or short name, or hash) enters it with them.
		public void SetState(int layer, string name, string tag, float normalizedTime, float length = 1f, bool loop = false)
		{
			int dot = name.LastIndexOf('.');
			AnimatorStateInfo s = new AnimatorStateInfo
			{
				name_hash = StringToHash(name), short_hash = StringToHash(dot < 0 ? name : name.Substring(dot + 1)),
				tag_hash = StringToHash(tag ?? ""), time = normalizedTime, state_length = length, looping = loop
			};
			known[s.name_hash] = known[s.short_hash] = s;
			Put(layer, s);
		}

		// CRC-32 of the UTF-8 bytes.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return (int)~crc;
		}
	}
}
