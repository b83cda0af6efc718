/*
 * Passes a hit on to the nearest ActionDamage above this box in the hierarchy and reports whether
 * the damage was applied. The ActionDamage, and the ModelInfo and StateHandler on the same object,
 * are looked up on first need and then cached. When the damage fails, the handler plays a blocked
 * or shielded transition and a failure effect spawns. When it succeeds, a hit effect is chosen
 * from the attack type.
 */
using UnityEngine;
using WeldaTor;

public class DamageBox : MonoBehaviour
{

    private ActionDamage parent_damage_action;
    private ModelInfo parent_model;
    private StateHandler parent_handler;

    public bool SetDamageData (DamageData _damageData) {

        bool _r = false;

        //------------------------------------------------------------------
        // Add parent ActionDamage
        //------------------------------------------------------------------
        if (!parent_damage_action) {
            // The parent search runs only until an ActionDamage is found. After that the cached
            // reference is reused on every hit.
            parent_damage_action = GameObjectUtil.GetComponentInParents<ActionDamage>(transform, false);
        }

        if (parent_damage_action && !parent_model) {
            parent_model = parent_damage_action.GetComponent<ModelInfo> ();
        }

        if (parent_damage_action && !parent_handler) {
            parent_handler = parent_damage_action.GetComponent<StateHandler> ();
        }


        //------------------------------------------------------------------
        // Get return value about the success of the attack
        //------------------------------------------------------------------
        _r = parent_damage_action ? 
            parent_damage_action.ApplyDamage (_damageData) : 
            false;


        //------------------------------------------------------------------
        //  Check shield defense
        //------------------------------------------------------------------
        if (parent_model && parent_handler && !_r) {

            // The reaction depends on the name of the "weapon" object: a name holding "shield",
            // e.g. "wood_shield", gives "punch_shielded". No weapon, or any other name, gives
            // "punch_blocked".
            GameObject shield_item = parent_model.GetGameObject ("weapon");

            parent_handler.TriggerTransition (
                shield_item && shield_item.name.Contains ("shield") ?
                    "punch_shielded"
                    : "punch_blocked"
                );

            // The failure effect is spawned locally under the model, at the "fx_hit_common"
            // socket.
            FX.SpawnNewFX (new SpawnInfo () {
                spawnPath = "FX/hit_failed",
                spawnParent = parent_model.transform,
                spawnLocally = true,
                spawnSocket = "fx_hit_common"
            });
        }


        //------------------------------------------------------------------
        // Spawn correct FX for intersection
        //------------------------------------------------------------------
        if (_r && parent_model) {

            string hit_res = string.Empty;
            // "normal_attack_01" maps to hit_knock00, "normal_attack_02" to hit_knock01, and
            // "normal_attack_03" or any type containing "knock_" to hit_knock02. Any other attack
            // type spawns no effect.
            if ( _damageData.attackType == "normal_attack_01") {
                hit_res = "FX/hit_knock00";
            }
            else if (_damageData.attackType == "normal_attack_02") {
                hit_res = "FX/hit_knock01";
            }
            else if (_damageData.attackType == "normal_attack_03" ||
                     _damageData.attackType.Contains ("knock_"))
            {
                hit_res = "FX/hit_knock02";
            }

            if (!string.IsNullOrEmpty (hit_res)) {

                FX.SpawnNewFX (new SpawnInfo () {
                    spawnPath = hit_res,
                    spawnParent = parent_model.transform,
                    spawnLocally = true,
                    spawnSocket = "fx_hit_common"
                });
            }
        }

        // Returns false when no ActionDamage is found above this box, as well as when ApplyDamage
        // reports failure.
        return _r;
    }
}
