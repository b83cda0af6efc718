/*
 * Weapon categories: None is zero, and the rest count up from one.
 */
using UnityEngine;

public enum WeaponType { None=0, OneHand, TwoHand, Throw, Shoot1Hand, Shoot2Hand, Whip, Chain, Shield };
