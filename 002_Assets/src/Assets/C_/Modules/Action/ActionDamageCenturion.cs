/*
 * Armoured variant whose armor_health absorbs whole hits before health is touched, and which steps
 * the animator's armor_state down as the armor wears.
 */
using UnityEngine;

public class ActionDamageCenturion : ActionDamage {

	public int armorStateCount = 5;

	public override void DoAwake()
	{
		base.DoAwake();

		// The starting armor becomes the maximum used for the armor state ratio.
		_model.SetFloat("max_armor_health", _model.GetFloat("armor_health"));
		_anim.SetFloat("armor_state", (float) armorStateCount);
	}

	public override void ApplyModelHealth(float damage)
	{
		// subtract from the armor
		float _saved_damage = _model.GetFloat("armor_health");

		// if the armor is still there
		if (_saved_damage > 0f) {
			float _max_armor_health = _model.GetFloat("max_armor_health");
			float _armor_health = Mathf.Max(_saved_damage - damage, 0f);
			_model.SetFloat("armor_health", _armor_health);

			// armor state
			if (_max_armor_health > 0f) {
				int past_armor = (int) Mathf.Floor(_anim.GetFloat("armor_state"));
				// The state is ceil(armorStateCount × armor / max); count 5 with armor 55 of 100
				// gives 3, and a drop from 4 to 3 triggers destroy_armor.
				_anim.SetFloat("armor_state", Mathf.Ceil(armorStateCount * _armor_health / _max_armor_health));
				int curr_armor = (int) Mathf.Floor(_anim.GetFloat("armor_state"));
				if (past_armor != curr_armor) {
					_handler.TriggerTransition("destroy_armor");
				}
			}
		} else {
			base.ApplyModelHealth(damage);
		}
	}

}
