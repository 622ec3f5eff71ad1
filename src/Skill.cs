/*
 * Handles one skill slot of a fighter: it counts its cooldown down, rolls hit, critical and damage
 * or healing when triggered, and spawns the floating labels. Fighter calls Trigger and then reads
 * Damage, Healing, skillHit and Critical, so those fields hold the last roll. When a countdown
 * reaches zero, Update clears the owner's skillTriggered gate. For player skills, Update also
 * mirrors the countdown on the button.
 */
using UnityEngine;
using Parse;

public class Skill : MonoBehaviour {

	public ParseUserSkill parseSkill;

	public Fighter SkillOwner;     
	public bool IsPlayerSkill;

	public float CoolDown = 1.0f;
	
	public float TimeUntilOffCooldown; 
	
	public int Damage;
	public int Healing;
	
	public bool Critical;
	public bool skillHit;
	
	public SkillButtonController ButtonController;
	
	public GameObject EffectPrefab;
	public GameObject NGUIParentForHitLabel;
	public GameObject hitLabelPrefab;
	public GameObject skillNameLabelPrefab;
	
	/// <summary>
	/// True when the current countdown came from the GCD, which hides the numeric countdown text.
	/// </summary>
	bool GCDTriggeredCooldown = false;

	// Use this for initialization
	void Start () {	}

	// Update is called once per frame
	void Update () {
		// Counts down only while positive, so the branch for reaching zero runs once per
		// countdown.
		if (TimeUntilOffCooldown > 0) {
			TimeUntilOffCooldown -= Time.deltaTime;

			if (IsPlayerSkill) {
				if (TimeUntilOffCooldown <= 0) {
					if (!GCDTriggeredCooldown)
						ButtonController.CooldownLabel.text = "0.00";
					ButtonController.HideCooldownLayer();
					SkillOwner.skillTriggered = false;
				}
				else if (!GCDTriggeredCooldown) {
					ButtonController.CooldownLabel.text = TimeUntilOffCooldown.ToString("F2");
				}
			}
			else {
				if (TimeUntilOffCooldown <= 0) {
					SkillOwner.skillTriggered = false;
				}
			}
		}
	}
	
	public void Trigger() {
		// Does nothing while the skill is still counting down.
		if (TimeUntilOffCooldown <= 0) {
			TimeUntilOffCooldown = CoolDown;
			GCDTriggeredCooldown = false;

			if (IsPlayerSkill) {
				ButtonController.CooldownLabel.text = TimeUntilOffCooldown.ToString("F2");
				ButtonController.ShowCooldownLayer();
			}

			if (EffectPrefab) {
				SkillOwner.AddParticleEffect(EffectPrefab);
			}

			if (parseSkill.Healing) {
				CalculateSkillHealing();
			}
			else {
				CalculateSkillDamage();
				
				if (!skillHit) {
					SoundController.PlayClip (SkillOwner.battleController.missClip);
				}
				else if (Critical) {
					SoundController.PlayClip (SkillOwner.battleController.critClip);
				}
				else {
					SoundController.PlayClip (SkillOwner.battleController.hitClip);
				}
			}

		}
	}
	
	public void InvokeGCD (float gcdTime) {
		GCDTriggeredCooldown = true;
		TimeUntilOffCooldown = gcdTime;
		if (IsPlayerSkill) {
			ButtonController.CooldownLabel.text = string.Empty;
			ButtonController.ShowCooldownLayer();
		}
	}

	public void DisableSkill() {
		TimeUntilOffCooldown = 0f;
		ButtonController.CooldownLabel.text = string.Empty;
		ButtonController.ShowCooldownLayer();
	}

	void CalculateSkillDamage() {
		var parseMobUsingSkill = SkillOwner.parseMob;
		int skillOwnerLevel, skillReceiverLevel;
		// The player's level comes from the current user and the monster's from its
		// ParseBarcodeMonster record, so the monster's mob must be of that type.
		if (IsPlayerSkill) {
			skillOwnerLevel = ParseController.Instance.currentUser.Level;
			skillReceiverLevel = ((ParseBarcodeMonster)SkillOwner.EnemyFighter.parseMob).Level;
		}
		else {
			skillReceiverLevel = ParseController.Instance.currentUser.Level;
			skillOwnerLevel = ((ParseBarcodeMonster)parseMobUsingSkill).Level;
		}

		var hitChance = parseMobUsingSkill.HitChance(
			parseMobUsingSkill.DEX, 
			SkillOwner.EnemyFighter.parseMob.DEX, 
			skillOwnerLevel,
			skillReceiverLevel);
		// A hit happens when the chance exceeds a random value from 0 to 1.
		skillHit = hitChance > Random.Range(0f, 1f);

		if (skillHit) {
			Critical = Random.Range(0f,1f) < parseMobUsingSkill.CritChance();

			var baseEffect = parseSkill.Physical ? parseMobUsingSkill.BasePhysicalEffect() : parseMobUsingSkill.BaseMagicalEffect();

			// For example, a base effect of 50 with no critical and a skill multiplier of 1.5
			// gives 75, and the 0.8 to 1.2 spread then gives 60 to 90.
			float baseDamage = (int)(baseEffect * (Critical ? Constants.BASE_CRITICAL_STRIKE_MULTIPLIER : 1) * parseSkill.GetSkillMultiplier());
			Damage = (int)(baseDamage * Random.Range(0.8f,1.2f)) ;
			
			// Low-level monsters deal less. At level 3 or below both cuts apply, so 80 becomes 40
			// and then 30 (0.375 overall), while levels 4 and 5 get 0.75 only.
			if (!IsPlayerSkill) {
				if (((ParseBarcodeMonster)SkillOwner.parseMob).Level <= 3) {
					Damage = (int)(Damage * .50f);
				}
				if (((ParseBarcodeMonster)SkillOwner.parseMob).Level <= 5) {
					Damage = (int)(Damage * .75f);
				}
			}
		}
		else {
			Damage = 0;
		}
		
	}
	
	void CalculateSkillHealing() {

		var parseMobUsingSkill = SkillOwner.parseMob;

		// Heals always land and have no random spread, but they can still be critical.
		skillHit = true;
		Critical = Random.Range(0f,1f) < parseMobUsingSkill.CritChance();
		
		var baseEffect = parseSkill.Physical ? parseMobUsingSkill.BasePhysicalEffect() : parseMobUsingSkill.BaseMagicalEffect();

		float baseHeal = (int)(baseEffect * (Critical ? Constants.BASE_CRITICAL_STRIKE_MULTIPLIER : 1) * parseSkill.GetSkillMultiplier());
		
		Healing = (int)baseHeal;
	}
	
	public void AnimateHitLabel() {
		// Both labels share these offsets, X from -50 to 49 and Y from -20 to 19, since Unity's
		// integer Random.Range excludes the maximum.
		int randomXOffset = Random.Range(-50,50);
		int randomYOffset = Random.Range(-20,20);

		GameObject hitLabelObject = NGUITools.AddChild(NGUIParentForHitLabel, hitLabelPrefab);
		
		HitLabelController h = hitLabelObject.GetComponent<HitLabelController>();
		
		h.SetupWithSkill(this,SkillOwner,randomXOffset,randomYOffset);
		
		GameObject skillNameLabelObject = NGUITools.AddChild(NGUIParentForHitLabel, skillNameLabelPrefab);
		
		SkillNameLabelController s = skillNameLabelObject.GetComponent<SkillNameLabelController>();
		
		s.SetupWithSkill(this,randomXOffset,randomYOffset);
		
	}
	
	
	
}
