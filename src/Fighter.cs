/*
 * Runs one side of a battle, either the player's hero or a monster, chosen by IsPlayer.
 * InitFighter loads the mob, hit points and up to four skills from ParseController.Instance, then
 * sets up the HP bar, name label and voxel model. While FIGHTING, Update checks for death and, for
 * the monster, fires a random ready skill. Every trigger passes the shared skillTriggered gate and
 * lets Skill.Trigger roll the result. ApplySkillEffects then puts the skills on the global
 * cooldown and changes this fighter's or EnemyFighter's HP.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;

public class Fighter : MonoBehaviour {

	public enum FighterStatus {
		WAITFORSTART,FIGHTING,DEAD,WON
	}

	public BattleController battleController;
	public FighterStatus FighterState;

	public bool IsPlayer;

	public Fighter EnemyFighter;

	public Voxelator fighterVoxelator;
	public UILabel fighterNameLabel;

	public ProgressBar FighterHPBar;

	public List<Skill> Skills = new List<Skill>();
	public Skill AttackSkill;
	public Skill SpecialSkill1;
	public Skill SpecialSkill2;
	public Skill SpecialSkill3;

	public double LastHitTime;

	public GameObject ParentForParticleEffects;
	/// <summary>
	/// Seconds that skills are held for after any skill fires. The monster gets an extra constant
	/// added on init, so it reacts slower than the player.
	/// </summary>
	public float globalCoolDown = 1.0f;

	public GameObject HitPrefab;
	public GameObject CriticalHitPrefab;

	public TweenPosition EnemyMonsterOffsetTweenPosition;
	public TweenPosition FighterOffsetTweenPosition;

	/// <summary>
	/// Writing through this property also moves the HP bar. Nothing clamps it, so damage can take
	/// it below zero, which Update reads as death.
	/// </summary>
	[SerializeField]
	public int CurrentHP {
		get {
			return _currentHP;
		}
		set {
			_currentHP = value;
			FighterHPBar.CurrentValue = _currentHP;
		}
	}

	public ParseMob parseMob;

	public bool skillTriggered = false;

	[SerializeField]
	private int _currentHP;

	public void InitFighter() {
		if (IsPlayer) {
			InitAsUserFighter();
		}
		else {
			InitAsMonsterFighter();
		}
	}


	void InitAsUserFighter() {
		battleController.playerButtonsUI.SetActive(true);
		battleController.playerUI.SetActive(true);
		battleController.player.gameObject.SetActive(true);

		parseMob = ParseController.Instance.currentUserHero;

		// Sets the backing field directly, so the bar is set up through TotalValue and
		// StartingValue instead of through the property setter.
		_currentHP = parseMob.HitPoints(ParseController.Instance.currentUser.Level);
		FighterHPBar.TotalValue  = _currentHP;
		FighterHPBar.StartingValue = _currentHP;

		// A slot with no equipped skill keeps its current parseSkill, and if that is null its
		// button is disabled in the loop below.
		if (ParseController.Instance.heroEquippedSkill1 != null)
			SpecialSkill1.parseSkill = ParseController.Instance.heroEquippedSkill1;

		if (ParseController.Instance.heroEquippedSkill2 != null)
			SpecialSkill2.parseSkill = ParseController.Instance.heroEquippedSkill2;

		if (ParseController.Instance.heroEquippedSkill3 != null)
			SpecialSkill3.parseSkill = ParseController.Instance.heroEquippedSkill3;

		AttackSkill.parseSkill = new ParseUserSkill {SkillName = "ATTACK!"};
		AttackSkill.parseSkill.CommonInit();
		// All four slots are added even when empty, so the player's list always has four entries
		// and empty ones are disabled instead of removed.
		Skills.Add(AttackSkill);
		Skills.Add(SpecialSkill1);
		Skills.Add(SpecialSkill2);
		Skills.Add(SpecialSkill3);

		foreach (Skill skill in Skills) {
			if (skill.parseSkill != null) {
				skill.ButtonController.SetSkillNameLabel(skill.parseSkill.SkillName.ToUpper());
				skill.CoolDown = skill.parseSkill.GetCooldown();

				if (skill.parseSkill.AssetName != null) {
                    skill.ButtonController.SkillImage.spriteName = skill.parseSkill.AssetName;
					skill.ButtonController.SkillImage.MakePixelPerfect();
				}
			}
			else {
				skill.ButtonController.DisableButton();
			}
		}

		fighterNameLabel.text = ParseController.Instance.currentUserHero.HeroName;
		fighterVoxelator.CleanReset();
		fighterVoxelator.SourceImage = (Texture2D)Resources.Load("Images/heroes/"+parseMob.AssetName);
		fighterVoxelator.Voxelate ();
	}

	void InitAsMonsterFighter() {
		parseMob = ParseController.Instance.currentMonster;

		var parseBarcodeMonster = (ParseBarcodeMonster)parseMob;

		globalCoolDown += Constants.MONSTER_REACTION_SPEED_SLOWED_AMOUNT;

		// With no current monster, the fighter falls back to 1000 HP.
		_currentHP = (parseMob != null) ? parseMob.HitPoints(parseBarcodeMonster.Level) : 1000;
		FighterHPBar.TotalValue  = _currentHP;
		FighterHPBar.StartingValue = _currentHP;

		AttackSkill.parseSkill = new ParseUserSkill {SkillName = "ATTACK!"};
		AttackSkill.parseSkill.CommonInit();
		Skills.Add(AttackSkill);

		if (parseBarcodeMonster != null) {
			// Each base skill whose ObjectId matches one of the monster's three skills is copied
			// at the monster's level into the first free special slot. Slots fill in baseSkills
			// order, and a match found after all three are full is dropped.
			foreach (ParseBaseSkill baseSkill in ParseController.Instance.baseSkills ) {
				if ((parseBarcodeMonster.Skill1 != null && baseSkill.ObjectId == parseBarcodeMonster.Skill1.ObjectId ) ||
				    (parseBarcodeMonster.Skill2 != null && baseSkill.ObjectId == parseBarcodeMonster.Skill2.ObjectId ) ||
				    (parseBarcodeMonster.Skill3 != null && baseSkill.ObjectId == parseBarcodeMonster.Skill3.ObjectId ) ) {
					var parseUserSkill = new ParseUserSkill
					{
						SkillName = baseSkill.SkillName,
						Level = parseBarcodeMonster.Level,
						PowerLevel = baseSkill.PowerLevel,
						Element = baseSkill.Element,
						BaseMultiplier = baseSkill.BaseMultiplier,
						PerLevelMultiplier =   baseSkill.PerLevelMultiplier,
						Healing = baseSkill.Healing,
						Ticks = baseSkill.Ticks,
						Frequency = baseSkill.Frequency,
						Physical = baseSkill.Physical
					};
					if (SpecialSkill1.parseSkill == null) {
						SpecialSkill1.parseSkill = parseUserSkill;
						Skills.Add(SpecialSkill1);
					}
					else if (SpecialSkill2.parseSkill == null) {
						SpecialSkill2.parseSkill = parseUserSkill;
						Skills.Add(SpecialSkill2);
					}
					else if (SpecialSkill3.parseSkill == null) {
						SpecialSkill3.parseSkill = parseUserSkill;
						Skills.Add(SpecialSkill3);
					}
				}
			}
		}

		// Matched by reference. For this monster the hero's equipped skills overwrite any slot
		// filled above, and each one is added to Skills.
		if (ParseController.Instance.currentMonster == ParseController.Instance.senseiMonster) {
			if (ParseController.Instance.heroEquippedSkill1 != null) {
				SpecialSkill1.parseSkill = ParseController.Instance.heroEquippedSkill1;
				Skills.Add(SpecialSkill1);
			}
			if (ParseController.Instance.heroEquippedSkill2 != null) {
				SpecialSkill2.parseSkill = ParseController.Instance.heroEquippedSkill2;
				Skills.Add(SpecialSkill2);
			}
			if (ParseController.Instance.heroEquippedSkill3 != null) {
				SpecialSkill3.parseSkill = ParseController.Instance.heroEquippedSkill3;
				Skills.Add(SpecialSkill3);
			}
		}

		foreach (Skill skill in Skills) {
			if (skill.parseSkill != null) {
				skill.CoolDown = skill.parseSkill.GetCooldown();
			}
		}

		string spriteName;
		string monsterName;
		if (parseBarcodeMonster != null) {
			spriteName = parseBarcodeMonster.AssetName;
			monsterName = parseBarcodeMonster.MonsterName;

			fighterVoxelator.CleanReset();
			fighterVoxelator.SourceImage = (Texture2D)Resources.Load("Images/monsters/"+spriteName);
			fighterVoxelator.Voxelate ();

		}
		else {
			// Without a monster, the voxelator keeps whatever image it already has, and that
			// image's name doubles as the displayed name.
			spriteName = fighterVoxelator.SourceImage.name;
			monsterName = spriteName;
			Debug.LogWarning ("no current monster found, using whatevers there");
		}

		fighterNameLabel.text = monsterName;
		battleController.monsterUI.SetActive(true);
		battleController.monster.gameObject.SetActive(true);
	}

	void Update () {
		if (FighterState == FighterStatus.FIGHTING) {
			// Death is checked before the monster's choice, so a fighter that just died never
			// attacks in the same frame. Leaving FIGHTING also keeps FightOver from running twice.
			if (_currentHP <= 0 && FighterState == FighterStatus.FIGHTING) {
				FighterState = FighterStatus.DEAD;
				EnemyFighter.FighterState = FighterStatus.WON;
				battleController.FightOver();
				Debug.Log(gameObject.name + " died!");
			}

			if (!IsPlayer && FighterState == FighterStatus.FIGHTING) {
				// Monster is FIGHTING an automated algorithm chooses to do an attack
				Skills.Shuffle();
				// The first off-cooldown skill in the shuffled list is used and the loop stops. If
				// none is ready, or skillTriggered is still set, nothing fires this frame.
				foreach (Skill skill in Skills) {
					if (skill.TimeUntilOffCooldown <= 0) {
						if (skill == AttackSkill) {
							TriggerAttack();
						}
						else if (skill == SpecialSkill1) {
							TriggerSpecialSkill1();
						}
						else if (skill == SpecialSkill2) {
							TriggerSpecialSkill2();
						}
						else if (skill == SpecialSkill3) {
							TriggerSpecialSkill3();
						}
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Each Trigger method does nothing while skillTriggered is set, so no skill fires until the
	/// last countdown has ended.
	/// </summary>
	void TriggerAttack() {
		if (!skillTriggered) {
			skillTriggered = true;
			AttackSkill.Trigger();
			ApplySkillEffects(AttackSkill);
		}
	}
	
	void TriggerSpecialSkill1() {
		if (!skillTriggered) {
			skillTriggered = true;
			SpecialSkill1.Trigger();
			ApplySkillEffects(SpecialSkill1);
		}
	}
	
	void TriggerSpecialSkill2() {
		if (!skillTriggered) {
			skillTriggered = true;
			SpecialSkill2.Trigger();
			ApplySkillEffects(SpecialSkill2);
		}
	}
	
	void TriggerSpecialSkill3() {
		if (!skillTriggered) {
			skillTriggered = true;
			SpecialSkill3.Trigger();
			ApplySkillEffects(SpecialSkill3);
		}
	}

	/// <summary>
	/// The GCD is applied after Skill.Trigger and only raises countdowns. With a 1.0 s GCD, a
	/// just-used skill with a 3 s cooldown keeps 3 s, while one with a 0.5 s cooldown is raised to
	/// 1.0 s.
	/// </summary>
	void ApplySkillEffects(Skill s) {
		ApplyGCDToAllSkills();

		if (s.parseSkill.Healing) {
			CurrentHP += s.Healing;
			StartCoroutine(AnimateFighterHealed(s));
		}
		else {
			EnemyFighter.CurrentHP -= s.Damage;
			StartCoroutine(AnimateEnemyHit(s));
		}

	}	

	IEnumerator AnimateEnemyHit(Skill s) {
		// On a hit, a particle effect plays and the enemy is knocked back. A critical starts the
		// tween at z -5 (player) or -3 (monster) over 1.5 s; a normal hit starts at z -1 over 0.75
		// s.
		if (s.skillHit) {
			if (s.Critical) {
				AddParticleEffect(CriticalHitPrefab);
				EnemyMonsterOffsetTweenPosition.from = new Vector3(0,0,IsPlayer ? -5 : -3);
				EnemyMonsterOffsetTweenPosition.duration = 1.5f;
			}
			else {
				AddParticleEffect(HitPrefab);
				EnemyMonsterOffsetTweenPosition.from = new Vector3(0,0,IsPlayer ? -1 : -1);
				EnemyMonsterOffsetTweenPosition.duration = 0.75f;
			}

			EnemyMonsterOffsetTweenPosition.Reset();
			EnemyMonsterOffsetTweenPosition.Play(true);

		}
		// The labels wait 0.25 s and still show on a miss, where the name label reads MISS!.
		yield return new WaitForSeconds(0.25f);

		s.AnimateHitLabel();
	}

	IEnumerator AnimateFighterHealed(Skill s) {
		s.AnimateHitLabel();

		yield return null;
	}

	void ApplyGCDToAllSkills() {
		foreach (Skill skill in Skills) {
			if (skill.TimeUntilOffCooldown < globalCoolDown) {
				skill.InvokeGCD(globalCoolDown);
			}
		}
	}

	/// <summary>
	/// Zeroing the countdown stops Skill.Update from ever calling HideCooldownLayer, so each button
	/// stays covered and disabled after this.
	/// </summary>
	public void DisablePlayerButtons() {
		foreach (Skill skill in Skills) {
			skill.DisableSkill();
		}
	}

	public void AddParticleEffect(GameObject particlePrefab) {
		GameObject g = (GameObject)Instantiate(particlePrefab);

		// The prefab's local position is read before reparenting and written back after, because
		// assigning transform.parent keeps the world position and would change the local offset.
		Vector3 localPosition = g.transform.localPosition;
		g.transform.parent = ParentForParticleEffects.transform;
		g.transform.localPosition = localPosition;
	}

	/// <summary>
	/// After 1 s, bounces the fighter up 5 units and back in a repeating PingPong loop.
	/// </summary>
	public IEnumerator AnimateWin() {
		yield return new WaitForSeconds(1);
		FighterOffsetTweenPosition.duration = 0.5f;
		FighterOffsetTweenPosition.from = new Vector3(0,0,0);
		FighterOffsetTweenPosition.to = new Vector3(0,5,0);
		FighterOffsetTweenPosition.method = UITweener.Method.BounceOut;
		FighterOffsetTweenPosition.style = UITweener.Style.PingPong;
		FighterOffsetTweenPosition.Reset();
		FighterOffsetTweenPosition.Play(true);
  }

	public void AnimateLose() {
		// Tweens are switched off first so they do not fight the added Rigidbody, which is pushed
		// toward +z for the player and -z for the monster.
		TweenRotation voxelatorRotationTweener = fighterVoxelator.GetComponent<TweenRotation>();
		if (voxelatorRotationTweener != null)
			voxelatorRotationTweener.enabled = false;

		TweenPosition voxelatorPositionTweener = fighterVoxelator.GetComponent<TweenPosition>();
		if (voxelatorPositionTweener != null)
			voxelatorPositionTweener.enabled = false;

		fighterVoxelator.gameObject.AddComponent<Rigidbody>();
		fighterVoxelator.rigidbody.AddForce(new Vector3(20,20,IsPlayer ? 100 : -100));
	}
}
