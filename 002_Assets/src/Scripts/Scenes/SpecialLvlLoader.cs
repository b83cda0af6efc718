/*
 * Builds a special level at scene start from the data in GameManager.game_spLvlInfo, and does
 * nothing when that data is absent. CreateGameObjects runs first and fills the scene: decorations,
 * scrolling backgrounds, items and projectiles are cloned from Resources prefabs and placed under
 * fixed parent objects, while spawners are built from scratch. Spawners are set up in two passes,
 * so a parent spawner can be linked by name wherever it sits in the list. After that, Awake finds
 * the two hero models and copies their start position and tuning values from the level data into
 * their ModelInfo as named settings.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpecialLvlLoader : MonoBehaviour {

    private void Awake() {

        // Without special-level data the scene stays as authored: no objects are created and
        // neither hero is retuned.
        if (GameManager.game_spLvlInfo == null) return;

        // Level objects are created before the heroes are tuned, so the heroes are configured
        // against a scene that already holds the level's decorations, items and spawners.
        CreateGameObjects();

        //----------------------------------------------------------------------
        // Setup Jesus preferences
        //----------------------------------------------------------------------
        ModelInfo mSonJesus = GameObject.Find("Heros/Jesus").GetComponent<ModelInfo>();
        // ModelInfo is a Unity object, so this test is false when the component is missing, and
        // the whole Jesus block is skipped.
        if (mSonJesus) {

            // The stored start position is applied relative to the hero's parent, not in world
            // space.
            mSonJesus.transform.localPosition   = GameManager.game_spLvlInfo.initPosJesus;

            // Each value is stored in ModelInfo under a string key, so these keys must be spelled
            // exactly as wherever the settings are read back.
            mSonJesus.SetFloat  ("fish.damage_mult",                GameManager.game_spLvlInfo.jesus.fish_damage_mult);
            mSonJesus.SetFloat  ("fish_count",                      GameManager.game_spLvlInfo.jesus.fish_count);

            mSonJesus.SetFloat  ("health",                          GameManager.game_spLvlInfo.jesus.health);
            // health and maxHealth take the same value, so the hero starts the level at full
            // health.
            mSonJesus.SetFloat  ("maxHealth",                       GameManager.game_spLvlInfo.jesus.health);

            mSonJesus.SetFloat  ("power.damage_mult",               GameManager.game_spLvlInfo.jesus.power_damage_mult);
            mSonJesus.SetFloat  ("special_breads_charge",           GameManager.game_spLvlInfo.jesus.special_breads_charge);
            mSonJesus.SetFloat  ("special_breads_charge_time",      GameManager.game_spLvlInfo.jesus.special_breads_charge_time);
            mSonJesus.SetFloat  ("special_breads_num_items" ,       GameManager.game_spLvlInfo.jesus.special_breads_num_items);
            mSonJesus.SetFloat  ("special_breads_prob_bread",       GameManager.game_spLvlInfo.jesus.special_breads_prob_bread);
            mSonJesus.SetFloat  ("special_breads_prob_coin",        GameManager.game_spLvlInfo.jesus.special_breads_prob_coin);
            mSonJesus.SetFloat  ("special_breads_prob_fish",        GameManager.game_spLvlInfo.jesus.special_breads_prob_fish);
            mSonJesus.SetFloat  ("special_breads_prob_globe",       GameManager.game_spLvlInfo.jesus.special_breads_prob_globe);
            mSonJesus.SetFloat  ("special_breads_prob_shield",      GameManager.game_spLvlInfo.jesus.special_breads_prob_shield);
            mSonJesus.SetFloat  ("special_breads_prob_weapon",      GameManager.game_spLvlInfo.jesus.special_breads_prob_weapon);
            mSonJesus.SetFloat  ("special_breads_prob_wait_btw_items", GameManager.game_spLvlInfo.jesus.special_breads_prob_wait_btw_items);
            // The weapon list is the only Jesus setting passed as a string; every other one goes
            // through SetFloat, including type selectors and counts.
            mSonJesus.SetString ("special_breads_weapon_list",      GameManager.game_spLvlInfo.jesus.special_breads_weapon_list);



            mSonJesus.SetFloat  ("special_explosion_charge",        GameManager.game_spLvlInfo.jesus.special_explosion_charge);
            mSonJesus.SetFloat  ("special_explosion_charge_time",   GameManager.game_spLvlInfo.jesus.special_explosion_charge_time);
            mSonJesus.SetFloat  ("special_explosion_dist_0",        GameManager.game_spLvlInfo.jesus.special_explosion_dist_0);
            mSonJesus.SetFloat  ("special_explosion_dist_1",        GameManager.game_spLvlInfo.jesus.special_explosion_dist_1);
            mSonJesus.SetFloat  ("special_explosion_ring_0",        GameManager.game_spLvlInfo.jesus.special_explosion_ring_0);
            mSonJesus.SetFloat  ("special_explosion_ring_1",        GameManager.game_spLvlInfo.jesus.special_explosion_ring_1);
            // The explosion type is stored as a float, like the other numeric settings here.
            mSonJesus.SetFloat  ("special_explosion_type",          GameManager.game_spLvlInfo.jesus.special_explosion_type);

            mSonJesus.SetFloat  ("special_fire_charge",             GameManager.game_spLvlInfo.jesus.special_fire_charge);
            mSonJesus.SetFloat  ("special_fire_charge_time",        GameManager.game_spLvlInfo.jesus.special_fire_charge_time);
            mSonJesus.SetFloat  ("special_fire_dist_0",             GameManager.game_spLvlInfo.jesus.special_fire_dist_0);
            mSonJesus.SetFloat  ("special_fire_dist_1",             GameManager.game_spLvlInfo.jesus.special_fire_dist_1);
            mSonJesus.SetFloat  ("special_fire_dist_2",             GameManager.game_spLvlInfo.jesus.special_fire_dist_2);
            mSonJesus.SetFloat  ("special_fire_dist_btw_fires",     GameManager.game_spLvlInfo.jesus.special_fire_dist_btw_fires);
            mSonJesus.SetFloat  ("special_fire_duration",           GameManager.game_spLvlInfo.jesus.special_fire_duration);
            mSonJesus.SetFloat  ("special_fire_type",               GameManager.game_spLvlInfo.jesus.special_fire_type);
            mSonJesus.SetFloat  ("special_fire_wait_btw_fires",     GameManager.game_spLvlInfo.jesus.special_fire_wait_btw_fires);

        }

        //----------------------------------------------------------------------
        // Setup Judas preferences
        //----------------------------------------------------------------------
        ModelInfo mSonJudas = GameObject.Find("LevelLayers/Heros/Judas").GetComponent<ModelInfo>();
        // The Judas block follows the same pattern and is skipped in the same way when no
        // ModelInfo is found.
        if (mSonJudas) {

            mSonJudas.transform.localPosition = GameManager.game_spLvlInfo.initPosJudas;

            mSonJudas.SetFloat  ("fish.damage_mult",                GameManager.game_spLvlInfo.judas.fish_damage_mult);
            mSonJudas.SetFloat  ("fish_count",                      GameManager.game_spLvlInfo.judas.fish_count);

            // Keys that carry a slash or a dot are passed to SetFloat exactly as written, so they
            // must match the spelling used where they are read back.
            mSonJudas.SetFloat  ("FX/special_ki.duration",          GameManager.game_spLvlInfo.judas.fx_special_ki_duration);
            mSonJudas.SetFloat  ("FX/special_ki.recover_health" ,   GameManager.game_spLvlInfo.judas.fx_special_ki_recover_health);
            mSonJudas.SetFloat  ("FX/special_rain.proj_interval",   GameManager.game_spLvlInfo.judas.fx_special_rain_proj_interval);
            mSonJudas.SetFloat  ("FX/special.rain_proj_num",        GameManager.game_spLvlInfo.judas.fx_special_rain_proj_num);

            mSonJudas.SetFloat  ("health",                          GameManager.game_spLvlInfo.judas.health);
            // As with Jesus, both health values come from one field, so Judas also starts at full
            // health.
            mSonJudas.SetFloat  ("maxHealth",                       GameManager.game_spLvlInfo.judas.health);

            mSonJudas.SetFloat  ("power.damage_mult",               GameManager.game_spLvlInfo.judas.power_damage_mult);

            mSonJudas.SetFloat  ("special_kame.damage_mult",        GameManager.game_spLvlInfo.judas.special_kame_damage_mult);
            mSonJudas.SetFloat  ("special_kame.level",              GameManager.game_spLvlInfo.judas.special_kame_level);
            mSonJudas.SetFloat  ("special_kame_charge",             GameManager.game_spLvlInfo.judas.special_kame_charge);
            mSonJudas.SetFloat  ("special_kame_charge_time",        GameManager.game_spLvlInfo.judas.special_kame_charge_time);

            mSonJudas.SetFloat  ("special_ki_charge",               GameManager.game_spLvlInfo.judas.special_ki_charge);
            mSonJudas.SetFloat  ("special_ki_charge_time",          GameManager.game_spLvlInfo.judas.special_ki_charge_time);

            mSonJudas.SetFloat  ("special_rain_charge",             GameManager.game_spLvlInfo.judas.special_rain_charge);
            mSonJudas.SetFloat  ("special_rain_charge_time",        GameManager.game_spLvlInfo.judas.special_rain_charge_time);

            mSonJudas.SetFloat  ("special_ray.attack_size_mult",    GameManager.game_spLvlInfo.judas.special_ray_attack_size_mult);
            mSonJudas.SetFloat  ("special_ray.damage_mult",         GameManager.game_spLvlInfo.judas.special_ray_damage_mult);

            mSonJudas.SetFloat  ("special_star.damage_mult",        GameManager.game_spLvlInfo.judas.special_star_damage_mult);

        }


    }

    //--------------------------------------------------------------------------
    private void Update() {
    }

    //--------------------------------------------------------------------------
    private void CreateGameObjects() {

        // Both parents are looked up once. Every decoration ends up under one of them, chosen by
        // its tag.
        Transform mTransformBackground = GameObject.Find("Background").transform;
        Transform mTransformDeco = GameObject.Find("Deco").transform;

        //----------------------------------------------------------------------
        // Instantiate all decorations
        //----------------------------------------------------------------------
        foreach (gmObInfo oInfo in GameManager.game_spLvlInfo.decorationList) {

            // Resources.Load takes a path relative to a Resources folder, Instantiate clones the
            // loaded prefab, and the "as" cast gives a GameObject.
            GameObject goInstance = Instantiate(Resources.Load(oInfo.resourcePath)) as GameObject;

            // Unity names a clone "<prefab>(Clone)". Cutting at the first '(' restores the prefab
            // name, e.g. "Tree(Clone)" becomes "Tree". A prefab whose own name holds a '(' is also
            // cut at that point.
            int iCloneIdx = goInstance.name.IndexOf('(');
            goInstance.name = goInstance.name.Remove(iCloneIdx);
            goInstance.tag = oInfo.tag;
            // Only the exact tag "Background" puts a decoration under Background. Any other tag
            // places it under Deco.
            goInstance.transform.parent = goInstance.tag == "Background" ? mTransformBackground : mTransformDeco;
            // Position, rotation and scale are set after parenting, so they are taken relative to
            // the new parent and replace the world pose kept by the parent assignment.
            goInstance.transform.localPosition = oInfo.pos;
            goInstance.transform.localRotation = oInfo.rot;
            goInstance.transform.localScale = oInfo.scale;


            //------------------------------------------------------------------
            // Special case: on special level, background decs must not run
            // the explicit process, for ex. The Bird Decs
            //------------------------------------------------------------------
            if (goInstance.tag == "Background") {

                GameElement gameElement = goInstance.GetComponent<GameElement>();
                // Disabling the component stops Unity from calling its per-frame methods. The
                // object itself stays active and visible.
                if (gameElement != null) { gameElement.enabled = false; }
            }


            //------------------------------------------------------------------
            // Setup Sorting layers/orders
            //------------------------------------------------------------------
            SpriteRenderer sprRenderer = goInstance.GetComponent<SpriteRenderer>();
            if (sprRenderer) {
                // sortingLayerID expects a layer's unique id, not its index in the layer list, so
                // the stored value is assigned as is. Within a layer, a higher order is drawn on
                // top.
                sprRenderer.sortingLayerID = oInfo.sortingLayer;
                sprRenderer.sortingOrder = oInfo.orderInLayer;
            }
        }

        //----------------------------------------------------------------------
        // Instantiate scrolls
        //----------------------------------------------------------------------
        foreach (gmObScrollInfo sInfo in GameManager.game_spLvlInfo.scrollsList) {

            // Scrolls follow the same load, rename and placement steps, but they always go under
            // Background, whatever their tag.
            GameObject goInstance = Instantiate(Resources.Load(sInfo.resourcePath)) as GameObject;

            int iCloneIdx = goInstance.name.IndexOf('(');
            goInstance.name = goInstance.name.Remove(iCloneIdx);
            goInstance.tag = sInfo.tag;
            goInstance.transform.parent = mTransformBackground;
            goInstance.transform.localPosition = sInfo.pos;
            goInstance.transform.localRotation = sInfo.rot;
            goInstance.transform.localScale = sInfo.scale;

            // The scroll prefab carries a ScrollSprite, whose tiling counts and camera-limit flags
            // are copied straight from the level data.
            ScrollSprite scrollSprite = goInstance.GetComponent<ScrollSprite>();
            scrollSprite.nSpritesOnX = sInfo.nSpritesOnX;
            scrollSprite.nSpritesOnY = sInfo.nSpritesOnY;
            scrollSprite.useCamLimX = sInfo.useCamLimX;
            scrollSprite.useCamLimY = sInfo.useCamLimY;
            scrollSprite.useInitSpritePos = sInfo.useInitSpritePos;
        }
        
        
        //----------------------------------------------------------------------
        // Instantiate items
        //----------------------------------------------------------------------
        Transform mTransformItems = GameObject.Find("Items").transform;
        // Items are all parented under Items. Their own component set-up depends on which optional
        // blocks the item data carries.
        foreach (itemInfo iInfo in GameManager.game_spLvlInfo.itemsList) {

            GameObject goInstance = Instantiate(Resources.Load(iInfo.resourcePath)) as GameObject;

            int iCloneIdx = goInstance.name.IndexOf('(');
            goInstance.name = goInstance.name.Remove(iCloneIdx);
            // Items always get the tag "Item"; the level data supplies no tag for them.
            goInstance.tag = "Item";
            goInstance.transform.parent = mTransformItems;
            goInstance.transform.localPosition = iInfo.pos;
            goInstance.transform.localRotation = iInfo.rot;
            goInstance.transform.localScale = iInfo.scale;

            //------------------------------------------------------------------
            // Handle different type of items
            //------------------------------------------------------------------
            if (iInfo.spawner != null) {
                // Spawner settings are copied only when the item data has a spawner block and the
                // prefab has a Spawner component.
                Spawner spawner = goInstance.GetComponent<Spawner>();
                if (spawner != null) {
                    spawner.loopCount = iInfo.spawner.loopCount;
                    spawner.spawnCount = iInfo.spawner.spawnCount;
                    spawner.spawnList = iInfo.spawner.spawnList;
                    spawner.spawnPoints = iInfo.spawner.spawnPoints;
                    spawner.spawnType = iInfo.spawner.spawnType;
                    spawner.spawnConditions = iInfo.spawner.spawnConditions;
                }
            }


            // The capturable set-up needs both the data block and an ItemCapturable component on
            // the prefab.
            if (iInfo.itemCapturable != null) {
                ItemCapturable itemCap = goInstance.GetComponent<ItemCapturable>();
                if (itemCap) {
                    itemCap.regenerate_timer = iInfo.itemCapturable.regenerateTimer;
                    itemCap.mercy_time = iInfo.itemCapturable.mercyTime;
                    itemCap.timeItemActive = iInfo.itemCapturable.timeItemActive;
                    itemCap.speed = iInfo.itemCapturable.speed;

                    ModelInfo mInfo = goInstance.GetComponent<ModelInfo>();
                    // The item's ModelInfo is filled from the level data before OnEnable is run
                    // again below, so that call sees the new model values.
                    mInfo.CreateModelInfo(iInfo.modelInfo);

                    // Instantiate already ran OnEnable with the prefab's values. Calling it again
                    // makes the enable-time logic run with the timers, speed and model data just
                    // assigned.
                    itemCap.OnEnable();
                }
            }
        }
        
        //----------------------------------------------------------------------
        // Instantiate projectiles
        //----------------------------------------------------------------------
        Transform mTransformProjs = GameObject.Find("Projectiles").transform;
        Dictionary<string, GameObject> OBJECTS_MAP_PROJS = new Dictionary<string, GameObject>();
        // Projectiles are only placed and tagged; none of their components are changed.
        foreach (gmObInfo pInfo in GameManager.game_spLvlInfo.projectileList) {

            GameObject goInstance = Instantiate(Resources.Load(pInfo.resourcePath)) as GameObject;

            int iCloneIdx = goInstance.name.IndexOf('(');
            goInstance.name = goInstance.name.Remove(iCloneIdx);
            goInstance.tag = pInfo.tag;
            goInstance.transform.parent = mTransformProjs;
            goInstance.transform.localPosition = pInfo.pos;
            goInstance.transform.localRotation = pInfo.rot;
            goInstance.transform.localScale = pInfo.scale;
        }

        //----------------------------------------------------------------------
        // Setup spawners
        //----------------------------------------------------------------------
        Transform mTransformSpawner = GameObject.Find("Spawners").transform;
        Dictionary<string, GameObject> OBJECTS_MAP_SPAWNERS = new Dictionary<string, GameObject>();
        Dictionary<SpawnerInfo, GameObject> OBJECTS_OF_SPAWNER_INFOS = new Dictionary<SpawnerInfo, GameObject>();
        // A single counter is shared by all spawners for renaming duplicates, so suffixes keep
        // rising across different base names.
        int iNSpawner = 0;
        foreach (SpawnerInfo sInfo in GameManager.game_spLvlInfo.spawnersList) {

            // Spawners are new empty GameObjects rather than prefab clones, so no "(Clone)" suffix
            // has to be removed.
            GameObject goInstance = new GameObject();
            goInstance.name = sInfo.name;
            goInstance.tag = "Spawner";
            goInstance.transform.parent = mTransformSpawner;
            // Unlike the other objects, spawners are placed by world position.
            goInstance.transform.position = sInfo.position;

            // On an active object, AddComponent runs the Spawner's Awake and OnEnable at once,
            // before the fields below are assigned.
            Spawner spawner = goInstance.AddComponent<Spawner>();
            spawner.loopCount = sInfo.loopCount;
            spawner.dontWaitParentLoop = sInfo.dontWaitParentLoop;
            spawner.spawnCount = sInfo.spawnCount;
            spawner.spawnList = sInfo.spawnList;
            spawner.spawnPoints = sInfo.spawnPoints;
            spawner.spawnType = sInfo.spawnType;
            spawner.spawnConditions = sInfo.spawnConditions;

            goInstance.AddComponent<GameElement>();

            //------------------------------------------------------------------
            // Fix multi names
            //------------------------------------------------------------------
            while (OBJECTS_MAP_SPAWNERS.ContainsKey(goInstance.name))
            {
                // For example, with spawners named "Wave", "Wave", "Wave" and then "Boss", "Boss":
                // the first Wave keeps its name, the second becomes "Wave0", the third "Wave1",
                // the first Boss keeps "Boss" and the second Boss becomes "Boss2".
                goInstance.name = sInfo.name + iNSpawner;
                iNSpawner++;
            }

            // The name map holds each final, unique name. The info map lets the second pass find
            // the object built for each SpawnerInfo.
            OBJECTS_MAP_SPAWNERS.Add(goInstance.name, goInstance);
            OBJECTS_OF_SPAWNER_INFOS[sInfo] = goInstance;
        }

        //----------------------------------------------------------------------
        // Now resolve all relations
        //----------------------------------------------------------------------
        foreach (SpawnerInfo sInfo in GameManager.game_spLvlInfo.spawnersList)
        {
            // Relations are resolved only after every spawner exists, so a parent may appear later
            // in the list than its child. The parent is looked up by name, which for a duplicated
            // name is the spawner that kept the plain name.
            if (sInfo.parentSpawner != string.Empty && sInfo.parentSpawner != null) {

                OBJECTS_OF_SPAWNER_INFOS[sInfo].GetComponent<Spawner>().parentSpawner = OBJECTS_MAP_SPAWNERS[sInfo.parentSpawner].GetComponent<Spawner>();

                // OnEnable is run again after parentSpawner is set, so the child's enable-time
                // logic sees its parent. Spawners without a parent are not re-run.
                OBJECTS_OF_SPAWNER_INFOS[sInfo].GetComponent<Spawner>().OnEnable();
            }
        }
    }
}
