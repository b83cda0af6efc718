/*
 * SetCharacter binds the character's ModelInfo and refreshes at once; Update then recomputes the
 * fill every frame. SetHealthBarImg swaps the name and icon sprites.
 */
using UnityEngine;

// A HUD health bar ("health_bar", "health_boss_bar"): its fill sprite is scaled in x to the character's health / maxHealth.
public class HealthUIBar : MonoBehaviour {

    ModelInfo char_model;
    Transform fill_t;

    public void SetCharacter(GameObject _char) {
        char_model = _char.GetComponent<ModelInfo>();
        // Updating here sets the bar right away instead of waiting for the next frame.
        Update();
    }

    public void SetHealthBarImg(Sprite charName, Sprite charIcon) {
        (transform.FindChild("sprites/b_name_sprite").renderer as SpriteRenderer).sprite = charName;
        (transform.FindChild("sprites/b_icon_sprite").renderer as SpriteRenderer).sprite = charIcon;
    }

    void Update() {
        if (!char_model) {
            return;
        }
        if (!fill_t) {
            fill_t = transform.FindChild("sprites/b_health_sprite");
        }
        float maxHealth = char_model.GetFloat("maxHealth");
        // Example: health 30 with maxHealth 120 gives 0.25. Overhealing clamps to 1, and a
        // maxHealth of 0 or less shows an empty bar.
        float health_pct = maxHealth > 0f ? Mathf.Clamp01(char_model.GetFloat("health") / maxHealth) : 0f;
        Vector3 fill_scale = fill_t.localScale;
        fill_scale.x = health_pct;
        fill_t.localScale = fill_scale;
    }
}
