/*
 * One panel class serves both the game-over screen and the pause screen; the GameObject name
 * "Menu.GamePause" marks the pause case. OnEnable sets the titles, hides retry on duel and special
 * levels, and places the exit and settings buttons. It then rebuilds the objective list by cloning
 * a hidden template row once per win condition, marking each row done or failed. When the level is
 * over it logs a "KO" level_ended event. From pause, both the exit and the retry buttons log the
 * level as "Abandoned".
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuPanelGameOver : MenuPanel
{
	private GameManager.GameLevelData selected_gld;

    private LocalizeText level_title;

    /// <summary>
    /// Background tint for completed objectives; the next colour is used for objectives not yet
    /// completed.
    /// </summary>
    private static Color objective_color_ok = new Color(166f/255f, 227f/255f, 139f/255f);
    private static Color objective_color_info = new Color(216f/255f, 204f/255f, 165f/255f);

    private Transform objective_info_prefab = null;

    void OnEnable()
    {
        base.OnEnable();

        // Without current level data the panel is left as it was in the scene.
        if (GameManager.current_level_data == null)
        {
            return;
        }

        selected_gld = GameManager.game_level_data;

        level_title = transform.FindChild("panel_title").GetComponent<LocalizeText>();
        level_title.text_id = selected_gld.levelName;

        bool is_pause = (name == "Menu.GamePause");

        // Localization ids for the header, chosen by which of the two panels this is.
        transform.FindChild("panel_lbl").GetComponent<LocalizeText>().text_id = is_pause ? "PAUSE" : "GAME OVER";

        if (!is_pause)
        {
            transform.FindChild("panel_score").gameObject.SetActive(false);
            transform.FindChild("panel_score/score_num").GetComponent<TextMesh>().text = LevelManager.level_points.ToString("N0");
        }

        // Retry is offered only on levels that are neither duel nor special.
        transform.FindChild("panel_bt_retry").gameObject.SetActive(!LevelManager.IsDuelLevel() && !LevelManager.IsSpecialLevel());

        mUILayout exit_button = transform.FindChild("panel_bt_exit").GetComponent<mUILayout>();
        mUILayout settings_button = null;


        if (is_pause)
        {
            settings_button = transform.FindChild("panel_bt_settings").GetComponent<mUILayout>();
        }

        // Horizontal button offsets; e.g. on a normal level in pause, exit sits at 0 and settings
        // at -1.75, and on game over exit sits at 1.
        if (LevelManager.IsSpecialLevel())
        {
            exit_button.offsetValue_x = is_pause ? 1 : 0;
            if (settings_button != null)
                settings_button.offsetValue_x = -1;
        }
        else
        {
            exit_button.offsetValue_x = is_pause ? 0 : 1;
            if (settings_button != null)
                settings_button.offsetValue_x = -1.75f;
        }

        // Template row; earlier clones named objective_* are destroyed so showing the panel again
        // does not duplicate rows.
        objective_info_prefab = transform.FindChild("panel_objective_list/panel_objective_info");

        foreach (Transform t in objective_info_prefab.parent)
        {
            if (t.name.StartsWith("objective_"))
            {
                Destroy(t.gameObject);
            }
        }

        // Duel levels reuse the template itself as one failed "WIN 3 ROUNDS" row instead of
        // listing win conditions.
        if (LevelManager.IsDuelLevel())
        {
            objective_info_prefab.FindChild("mission_description").GetComponent<TextMesh>().text = LocalizationManager.GetText("WIN 3 ROUNDS");
            objective_info_prefab.FindChild("mission_done").gameObject.SetActive(false);
            objective_info_prefab.FindChild("mission_fail").gameObject.SetActive(true);

            objective_info_prefab.gameObject.SetActive(true);

            if (!is_pause)
            {
                transform.FindChild("panel_score").gameObject.SetActive(false);
            }
        }
        else
        {
            mUILayout last_objective_layout = null;
            for (int i = 0; i < selected_gld.levelWinConditions.Count; i++)
            {
                // One clone per win condition, named by index so the next enable can find and
                // destroy it.
                GameObject wc_instance = Object.Instantiate(objective_info_prefab.gameObject) as GameObject;
                wc_instance.name = "objective_" + i;

                Transform current = wc_instance.transform;
                current.FindChild("mission_description").GetComponent<TextMesh>().text = selected_gld.levelWinConditions[i].ToString();

                bool isCompleted = LevelManager.IsObjectiveCompleted(i);

                Color new_c = isCompleted ? objective_color_ok : objective_color_info;

                (current.FindChild("mission_bg").renderer as SpriteRenderer).color = new_c;
                (current.FindChild("mission_bg_corner_ul").renderer as SpriteRenderer).color = new_c;
                (current.FindChild("mission_bg_corner_dl").renderer as SpriteRenderer).color = new_c;
                (current.FindChild("mission_bg_corner_ur").renderer as SpriteRenderer).color = new_c;
                (current.FindChild("mission_bg_corner_dr").renderer as SpriteRenderer).color = new_c;

                current.FindChild("mission_done").gameObject.SetActive(isCompleted);
                // The fail mark appears only on game over; in pause, unfinished objectives simply
                // show no mark.
                current.FindChild("mission_fail").gameObject.SetActive(!isCompleted && !is_pause);

                // Reparented next to the template, then zeroed so the layout starts from the
                // parent origin.
                current.transform.parent = objective_info_prefab.parent;

                mUILayout objective_layout = wc_instance.GetComponent<mUILayout>();
                current.transform.localPosition = Vector3.zero;


                // Every row after the first is centred on the previous row and placed just below
                // its bottom edge, which builds a vertical list; the first row keeps the
                // template's layout.
                if (last_objective_layout)
                {
                    objective_layout.SetParentX(last_objective_layout);
                    objective_layout.offsetType_x = RefType.@global;
                    objective_layout.ref_corner_x = RefAnchorHorizontal.center;
                    objective_layout.offsetValue_x = 0;

                    objective_layout.SetParentY(last_objective_layout);
                    objective_layout.offsetType_y = RefType.self;
                    objective_layout.offsetValue_y = -0.09f;
                    objective_layout.ref_corner_y = RefAnchorVertical.bottom;
                    objective_layout.bInside_y = false;
                }
                last_objective_layout = objective_layout;

                last_objective_layout.SetDirty(false);
                wc_instance.SetActive(true);
            }

            // The template is hidden only after cloning, because clones copy its active state.
            objective_info_prefab.gameObject.SetActive(false);
        }

        // Only a real game over is logged as "KO"; leaving from pause is logged by the button
        // handlers.
        if (!is_pause)
        {
            Dictionary<string, string> gameover_p = new Dictionary<string, string>();
            gameover_p["userID"] = GameManager.game_user._id;
            gameover_p["level"] = selected_gld.levelID.ToString();
            gameover_p["times_played"] = GameManager.game_user.GetLevelRecord(selected_gld.levelID).times_played.ToString();
            gameover_p["coins_earned"] = LevelManager.level_coins.ToString();
            gameover_p["completed"] = "KO";            
            
            FlurryAgent.Instance.fLogEvent("level_ended", gameover_p);
        }


    }

    void GameOverContinue_click()
    {
        GameManager.LoadMenu(true);

        // Leaving from the pause screen counts as abandoning the level.
        bool is_pause = (name == "Menu.GamePause");

        if (is_pause)
        {
            Dictionary<string, string> gameover_p2 = new Dictionary<string, string>();
            gameover_p2["userID"] = GameManager.game_user._id;
            gameover_p2["level"] = selected_gld.levelID.ToString();
            gameover_p2["times_played"] = GameManager.game_user.GetLevelRecord(selected_gld.levelID).times_played.ToString();
            gameover_p2["coins_earned"] = LevelManager.level_coins.ToString();
            gameover_p2["completed"] = "Abandoned";

            FlurryAgent.Instance.fLogEvent("level_ended", gameover_p2);
        }
        
    }

    void GameOverRetry_click()
    {          
        // Restores the character the level started with, then reloads the same level; LoadLevel is
        // started as a coroutine on the GameManager component.
        GameManager.game_user.char_selected = LevelManager.char_begin_level;
		GameManager.GetManagerObject().GetComponent<GameManager>().StartCoroutine(GameManager.LoadLevel(GameManager.game_level_id));

        bool is_pause = (name == "Menu.GamePause");

        if (is_pause)
        {

            Dictionary<string, string> gameover_p = new Dictionary<string, string>();
            gameover_p["userID"] = GameManager.game_user._id;
            gameover_p["level"] = selected_gld.levelID.ToString();
            gameover_p["times_played"] = GameManager.game_user.GetLevelRecord(selected_gld.levelID).times_played.ToString();
            gameover_p["coins_earned"] = LevelManager.level_coins.ToString();
            gameover_p["completed"] = "Abandoned";

            FlurryAgent.Instance.fLogEvent("level_ended", gameover_p);
        }      
        
    }

    void GameOverResume_click()
    {
        // Closes the menus and unpauses play, so the level resumes where it stopped.
        MainMenu.LeaveMenus(false);
        InputTouchManager.SetDepthBlock(-100);
        LevelManager.UnpauseGamePlay();
    }

    void GameOverSettings_click()
    {
        // Opens settings without closing this panel.
        MainMenu.GoToMenu("Menu.SettingsPanel", false);
    }

}
