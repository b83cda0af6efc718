using UnityEngine;
using System.Collections.Generic;

// One attack of ActionAttack.attackList (keyed by atttackType) or of a HeroWeapon (attackInfo).
[System.Serializable]
public class AttackParameters {
	public string atttackType;
	public string attackSocket;
	public List<AudioClip> fxSoundsList;
	public SpawnInfo fxSpawnInfo = new SpawnInfo();
	public FollowTarget.RumbleData attackRumble;
	public SensorInfo attackZone = new SensorInfo();
	public float attackDuration;
	public float damageAmmount;
	public float attackFrequency;
	public bool attackOnlyFirstHit;
}
