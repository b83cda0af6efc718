/*
 * Capturable item that also carries a fish count, nFishes.
 */
using UnityEngine;

public class ItemFish : ItemCapturable {

	public int nFishes;
}
