/*
 * Subclass of ActionDamage that adds no members to the base behaviour.
 */
using UnityEngine;

public class ActionDamageEnemy : ActionDamage {
}
