/*
 * Drives one skill button's look: icon, name, countdown text, and a cooldown overlay that also
 * disables the button.
 */
using UnityEngine;

public class SkillButtonController : MonoBehaviour {

	public UIButton SkillButton;
	public UILabel CooldownLabel;
	public UILabel SkillNameLabel;
	public UISprite  SkillImage;
	
	public UISprite SelectedBackground;

	public GameObject CooldownLayer;

	public bool buttonDisabled;

	public void SetSkillNameLabel(string skillName) {
		SkillNameLabel.text = skillName;
	}

	public void SetCooldownText(string text) {
		CooldownLabel.text = text;
	}
	
	public void ShowCooldownLayer() {
		SkillButton.isEnabled = false;
		CooldownLayer.SetActive(true);
	}
	
	public void HideCooldownLayer() {
		// Once DisableButton has run, this returns early, so an empty slot stays covered and
		// disabled for the whole fight.
		if (buttonDisabled) return;

		SkillButton.isEnabled = true;
		CooldownLayer.SetActive(false);
	}

	public void DisableButton() {
		buttonDisabled = true;
		SkillImage.gameObject.SetActive(false);
		SkillButton.isEnabled = false;
		CooldownLayer.SetActive(true);
		SetSkillNameLabel(string.Empty);
		SetCooldownText(string.Empty);
	}
}
