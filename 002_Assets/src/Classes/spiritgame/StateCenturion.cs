/*
 * Timed action loop for an enemy. While armor_health is above zero it steps through amoredSteps,
 * otherwise nakedSteps, and a switch between the lists restarts at step 0. Each step waits its
 * stepTime; a ThrowKnives step then writes projectile count and arc into the model, keyed by the
 * weapon object's name, makes that weapon current and triggers do_throw. DoEnable takes the
 * weapons from the pool and parks them on this object; step data picks one by index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StateCenturion : ControllerState
{

    /// <summary>
    /// One entry of a step list. stepWeapon indexes weapon_list, which holds only the successfully
    /// pooled non-empty paths, so blank paths shift later indexes down.
    /// </summary>
    [System.Serializable]
    public class CenturionActionStepInfo
    {
        public float stepTime;
        public CenturionActionType stepType;
        public int stepWeapon;
        public int stepProjNum;
        public float stepProjArc;
    }

    public enum CenturionActionType
    {
        ThrowKnives,
        SpawnZombie
    }

    private TimeManager.Timer centurion_timer;

    public string[] weaponPathList;

    public string[] weaponConfigList;

    private List<GameObject> weapon_list;

    public CenturionActionStepInfo[] amoredSteps;

    public CenturionActionStepInfo[] nakedSteps;

    private int current_step;

    private CenturionActionStepInfo[] cur_steps;

    public override string stateName
    {
        get
        {
            return "ai_centurion";
        }
    }

    public override void DoEnable()
    {
        base.DoEnable();

        // On re-enable, weapons still parented here are returned to the pool before a fresh set is
        // fetched, so sets do not pile up.
        if (weapon_list == null)
        {
            weapon_list = new List<GameObject>(weaponPathList.Length);
        }
        else
        {
            // a pooled centurion used again: the weapons of its last use go back to the pool
            foreach (GameObject prev_elem in weapon_list)
            {
                if (prev_elem && prev_elem.transform.parent == this.transform)
                {
                    PoolManager.RecoverObject(prev_elem);
                }
            }
            weapon_list.Clear();
        }

        for (int i = 0; i < weaponPathList.Length; i++)
        {
            if (!string.IsNullOrEmpty(weaponPathList[i]))
            {
                SpawnInfo info = new SpawnInfo();
                info.spawnPath = weaponPathList[i];
                // A config is attached only when the config list reaches this index and the entry
                // is non-empty.
                if(weaponConfigList.Length > i && !string.IsNullOrEmpty(weaponConfigList[i])) {
                    info.spawnConfigs = new List<string>();
                    info.spawnConfigs.Add(weaponConfigList[i]);
                }
                info.spawnParent = null;

                GameObject elem = PoolManager.GetPoolFX(info);
                if (elem)
                {
                    // A shorter config list leaves weaponConfig null for this weapon.
                    elem.GetComponent<HeroWeapon>().weaponConfig = weaponConfigList.Length > i ? weaponConfigList[i] : null;
                    weapon_list.Add(elem);

                    elem.transform.parent = this.transform;
                    // Kept as a child but parked far off at a large local offset until a throw
                    // uses it.
                    elem.transform.localPosition = Vector3.one*99999.9f;
                    elem.transform.localRotation = Quaternion.identity;
                    elem.transform.localScale = Vector3.one;
                    elem.SetActive(true);
                }
            }
        }
        // No weapon is current until the first ThrowKnives step selects one.
        _model.SetGameObject("weapon",null);
    }

    public override void BeginState()
    {
        base.BeginState();

        if (this.centurion_timer == null)
        {
            this.centurion_timer = new TimeManager.Timer(false, -1);
        }
        current_step = 0;
        // Always starts on the armored list; UpdateState moves to nakedSteps once armor_health
        // reaches zero.
        cur_steps = this.amoredSteps;

        if (cur_steps != null && cur_steps.Length > 0)
        {
            this.centurion_timer.Reset(cur_steps[current_step].stepTime);
        }
    }

    public override void UpdateState()
    {
        CenturionActionStepInfo[] next_steps;
        
        if (this._model.GetFloat("armor_health") > 0)
        {
            next_steps = this.amoredSteps;
        }
        else
        {
            next_steps = this.nakedSteps;
        }

        // Reference comparison: a switch of list resets to step 0 and restarts the timer with that
        // step's time.
        if (next_steps != this.cur_steps)
        {
            current_step = 0;

            if (next_steps != null && next_steps.Length > 0)
            {
                this.centurion_timer.Reset(next_steps[current_step].stepTime);
            }
        }
        this.cur_steps = next_steps;

        if (this.cur_steps != null && this.cur_steps.Length > 0 && this.centurion_timer.HasElapsed())
        {
            if (cur_steps[current_step].stepType == CenturionActionType.ThrowKnives)
            {
                // An index beyond weapon_list gives null: nothing is thrown, but the loop still
                // advances.
                GameObject knife_weapon = this.weapon_list.Count > cur_steps[current_step].stepWeapon ? this.weapon_list[cur_steps[current_step].stepWeapon] : null;
                if (knife_weapon)
                {
                    _model.SetInt(knife_weapon.name + ".num_proj", cur_steps[current_step].stepProjNum);
                    
                    _model.SetFloat(knife_weapon.name + ".arc", cur_steps[current_step].stepProjArc);
                    
                    _model.SetGameObject("weapon", knife_weapon);

                    _handler.TriggerTransition("do_throw");
                }
            }
            // Wraps around: with three steps, step 2 is followed by step 0.
            current_step = (current_step+1) % cur_steps.Length;
            this.centurion_timer.Reset(cur_steps[current_step].stepTime);
        }
    }
}
