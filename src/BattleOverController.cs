/*
 * Shows the post-battle result screen and applies the battle's rewards. Awake locks the buttons
 * and sets BlockGameFlag, then InitScreen runs, either directly or after BackdoorLogin. InitScreen
 * works out gold and XP, applies them to the user, hero, equipped skills and monster, and stores
 * each level from before the grant. RewardTextRoutine cycles the result text. RewardRoutine waits
 * for the skill buttons, then animates the user bar and the skill XP bars one after another
 * through UpdateXPBarRoutine. UnlockUIRoutine waits for BlockGameFlag to clear before re-enabling
 * input and animating the monster bar.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class BattleOverController : SceneController {
	
	public Voxelator HeroVoxelator;
	public GameObject BattleOutroPanel;
	public UILabel BattleResultLabel;
	public UILabel UserLevelLabel, Skill1LevelLabel, Skill2LevelLabel, Skill3LevelLabel;
	public ProgressBar UserXPBar, Skill1XPBar, Skill2XPBar, Skill3XPBar, MonsterXPBar;
	public UITexture MonsterTexture;
	public SkillButtonController skillButtonController1, skillButtonController2, skillButtonController3;
	public TweenPosition HeroTweenPosition;
	public UIButton RematchButton;
	public BottomUIController GameButtonsController;
	
	/// <summary>
	/// Set once in InitScreen and left at 0 on a loss. The skill XP grants, the bar animations and
	/// the reward text all read them.
	/// </summary>
	private int xpGranted, goldGranted;
	private int userLevelBeforeXPGrant;
	private int skill1LevelBeforeXPGrant, skill2LevelBeforeXPGrant, skill3LevelBeforeXPGrant;
	private int monsterLevelBeforeGrant, monsterXPGranted;
	
	/// <summary>
	/// Gates RewardRoutine, because skill buttons may be built later by the LoadUserSkills callback
	/// rather than during InitScreen.
	/// </summary>
	private bool skillButtonsInitialized;
	private bool fightingSensei;

	private void Awake(){
		SetupTopUI();
		
		if(ParseController.Instance.currentMonster == ParseController.Instance.senseiMonster){
			fightingSensei = true;
		}

		// Input stays locked until UnlockUIRoutine sees BlockGameFlag cleared. This class clears
		// it only in the sensei and no-monster branches of InitScreen.
		RematchButton.isEnabled = false;
		GameButtonsController.EnableAllButtons(false);
		ParseController.Instance.BlockGameFlag = true;
		if(ParseController.Instance.currentUser == null){
			StartCoroutine(ParseController.Instance.BackdoorLogin(InitScreen));
		}else{
			InitScreen();
		}
	}
	
	private void OpenHelp(){
		GameController.Instance.AddGameDialog(new string[] { "IF YOU WIN YOUR BATTLE YOU'LL GET XP AND GOLD. FIGHTING HIGHER LEVEL MONSTERS GIVES MORE GOLD AND XP.", 
											  "WHEN YOU GET ENOUGH XP FOR THE NEXT LEVEL YOU'LL GET EXTRA STAT POINTS TO GIVE YOUR HEREOES.", 
											  "IF YOUR HERO HAS SKILLS EQUIPPED THEN THEY WILL ALSO LEVEL UP WHEN YOU WIN BATTLES.",
											  "MONSTERS WILL ALSO LEVEL UP SO WATCH OUT FOR THEM GETTING TOO POWERFUL TO BEAT!\n\nIF YOU'RE FINDING IT HARD TO BEAT A MONSTER TRY SCANNING SOME MORE BARCODES TO FIND AN EASIER OPPONENT." });
	}
	
	private IEnumerator UnlockUIRoutine(){
		// Polls the flag once per frame.
		while(ParseController.Instance.BlockGameFlag){
			yield return null;
		}
		
		GameButtonsController.EnableAllButtons(true);
		RematchButton.isEnabled = true;

		ParseBarcodeMonster monster = ParseController.Instance.currentMonster;
		if(monster == null) yield break;
		//UI
		StartCoroutine(UpdateXPBarRoutine(MonsterXPBar, monsterLevelBeforeGrant, Util.GetCumlativeXPBasedOnLevelAndXP(monster.Level, monster.XP) - Util.GetCumlativeXPBasedOnLevelAndXP(monsterLevelBeforeGrant, MonsterXPBar.CurrentValue), null, false));
		MonsterTexture.mainTexture = (Texture2D)Resources.Load("Images/monsters/" + monster.AssetName);
		
	}
	
	private void InitScreen(){
		ParseBarcodeWarsUser user = ParseController.Instance.currentUser;
		ParseUserHero userHero = ParseController.Instance.currentUserHero;
		ParseBarcodeMonster monster = ParseController.Instance.currentMonster;
	    
		// Stays 0 when there is no current monster.
		monsterLevelBeforeGrant = monster != null ? monster.Level : 0;

		
		//Add in Bonusage
		userHero.Fights++;
		user.Fights++;
		if(GameController.Instance.userWonLastFight){
			// Example: a base award of 100 with BonusXP 0.25 gives (int)(100 × 1.25) = 125.
			// Against the sensei this becomes (int)(125 × 0.8) = 100.
			xpGranted = (int)(Util.GetXPForFightWonAgainstLevel(monster.Level) * (1.0f + userHero.BonusXP));
			goldGranted = (int)(Util.GetGoldForFightWonAgainstLevel(monster.Level) * (1.0f + userHero.BonusGold));
			
			if(fightingSensei){
				// Mathf.Max keeps each sensei reward at least 1: gold of 1 gives (int)0.5 = 0,
				// which is raised to 1.
				xpGranted = Mathf.Max(1, (int)(xpGranted * 0.8f));
				goldGranted =  Mathf.Max(1, (int)(goldGranted * 0.5f));
			}
			
			userHero.Wins++;
			user.Wins++;
			
		}else{
			HeroTweenPosition.enabled = false;
			xpGranted = 0;
			goldGranted = 0;
		}
		
		ParseController.Instance.syncManager.AddObjectToSaveCache(userHero);
		
		// Read before the grant, because UpdateXPAndLevel below may raise the level, and the bar
		// must start from the old level's total.
		int userXPRequired = Util.GetXPRequiredToLevel(user.Level);
		int userXPBeforeGrant = user.XP;
		
		userLevelBeforeXPGrant = user.Level;
		user.XP += xpGranted;
		user.Gold += goldGranted;
		user.UpdateXPAndLevel();
		
		// Shown once only, since the pref is set to 1 before the dialog and checked for 0, and
		// only when gold is from 10 up to 9999.
		if(user.Gold >= 10 && user.Gold < 10000 && Util.GetIntUserPref("USER_PREF_SKILL_CAN_BE_BOUGHT_NOTIFICATION_DISPLAYED") == 0){
			Util.SetIntUserPref("USER_PREF_SKILL_CAN_BE_BOUGHT_NOTIFICATION_DISPLAYED", 1);
			GameController.Instance.AddGameDialog("AHA! YOU NOW HAVE ENOUGH GOLD TO BUY A SKILL.\n\nGO TO THE HEROES SCREEN AND SELECT 'SKILLS', THEN 'TRAIN SKILLS' TO SELECT A SKILL TO LEARN.");
		}
		
		// If skills are already loaded, the buttons are built now; otherwise they are built in the
		// LoadUserSkills callback.
		if(ParseController.Instance.userSkillsLoaded){
			InitSkillButtons();
		}else{
			StartCoroutine(ParseController.Instance.LoadUserSkills(InitSkillButtons));
		}

		UserXPBar.TotalValue = userXPRequired;
		UserXPBar.StartingValue = userXPBeforeGrant;
			
		UserLevelLabel.text = "LEVEL " + userLevelBeforeXPGrant;
		
		StartCoroutine(RewardRoutine());
		StartCoroutine(RewardTextRoutine());
		InitHeroVoxelator();

		
		if(ParseController.Instance.currentMonster != null){
			MonsterTexture.mainTexture = (Texture2D)Resources.Load("Images/monsters/" + monster.AssetName);
			
		if(!fightingSensei){
				MonsterXPBar.TotalValue = Util.GetXPRequiredToLevel(monster.Level);
				MonsterXPBar.StartingValue = monster.XP;
				MonsterXPBar.BarLabel.text = "LEVEL " + monster.Level;
				
				// The monster gets the larger of its own scaled award and the award for the user's
				// level, capped at the XP it needs for its next level. Example: 60 and 80 with 70
				// needed gives 70.
				int monsterAwardXP = (int)(Constants.MONSTER_LEVELLING_ADVANTAGE_MULTIPLIER * Util.GetXPForFightWonAgainstLevel(ParseController.Instance.currentMonster.Level));
				int heroAwardXP = Util.GetXPForFightWonAgainstLevel(user.Level);
				int monsterXPToNextLevel = Util.GetXPRequiredToLevel(monster.Level);
				
				monsterXPGranted = Mathf.Min(Mathf.Max(monsterAwardXP, heroAwardXP), monsterXPToNextLevel);		
				// Passes 1 when the user lost and 0 when the user won.
				int levelDown = GameController.Instance.userWonLastFight ? 0 : 1;
				ParseController.Instance.currentMonster.UpdateXPAndLevel(monsterXPGranted, levelDown);
			}else{
				// The sensei has no XP bar. The sensei is updated and the flag is cleared here, so
				// the UI unlocks straight away.
				MonsterXPBar.gameObject.SetActive(false);
				ParseController.Instance.UpdateSenseiMonster();
				ParseController.Instance.BlockGameFlag = false;
			}
		}else{ //this can happen if backdoor login fails
			ParseController.Instance.UpdateSenseiMonster();
			ParseController.Instance.BlockGameFlag = false;
		}
		
		StartCoroutine(UnlockUIRoutine());
	}
	
	private void InitSkillButtons(){
		ParseController.Instance.SetEquippedHeroSkills();
		
		
		InitSkillButton(ParseController.Instance.heroEquippedSkill1, Skill1XPBar, skillButtonController1, Skill1LevelLabel, ref skill1LevelBeforeXPGrant);
		InitSkillButton(ParseController.Instance.heroEquippedSkill2, Skill2XPBar, skillButtonController2, Skill2LevelLabel, ref skill2LevelBeforeXPGrant);
		InitSkillButton(ParseController.Instance.heroEquippedSkill3, Skill3XPBar, skillButtonController3, Skill3LevelLabel, ref skill3LevelBeforeXPGrant);
		skillButtonsInitialized = true;
	}
	
	/// <summary>
	/// The ref parameter writes the per-slot pre-grant level that RewardRoutine later passes to
	/// UpdateXPBarRoutine.
	/// </summary>
	private void InitSkillButton(ParseUserSkill skill, ProgressBar xpBar, SkillButtonController buttonController, UILabel levelLabel, ref int skillLevelBeforeXPGrant){
		if(skill != null){
			skillLevelBeforeXPGrant = skill.Level;
			
			buttonController.SetSkillNameLabel(skill.SkillName);
			buttonController.SkillImage.spriteName = skill.AssetName;
			buttonController.SkillImage.MakePixelPerfect();

			
			// The bar is set from the skill's values before the grant below, so the animation
			// starts from the old XP.
			xpBar.TotalValue = Util.GetXPRequiredToLevel(skill.Level);
			xpBar.StartingValue = skill.XP;
			levelLabel.text = "LEVEL " + skill.Level;
			
			if(xpGranted > 0){
				// Skill XP is xpGranted × XP_MULTIPLIER_FOR_SKILL_LEVELLING, truncated to an int.
				// The current user's level is passed to the skill's level update.
				skill.XP += (int)(xpGranted * Constants.XP_MULTIPLIER_FOR_SKILL_LEVELLING);		
				skill.UpdateXPAndLevel(ParseController.Instance.currentUser.Level);
			}
		}else{
			// An empty slot hides its button and bar, and RewardRoutine checks the same slot to
			// skip its animation.
			buttonController.gameObject.SetActive(false);
			xpBar.gameObject.SetActive(false);
		}
	}
	
	private void InitHeroVoxelator(){
		// Reset before voxelating, so with no current hero the voxelator is left empty.
		HeroVoxelator.CleanReset();
		if(ParseController.Instance.currentUserHero != null){
			string assetName = ParseController.Instance.currentUserHero.AssetName;
		    HeroVoxelator.SourceImage = (Texture2D)Resources.Load("Images/heroes/" + assetName);
			HeroVoxelator.Voxelate();
		}
	}
	private void Start(){
		FadeIn();
	}
	
	private IEnumerator DismissOverlay(){
		SetupTopUI();
		// The fade and the wait both last 0.5 seconds, so the panel is deactivated only once it is
		// fully transparent.
		TweenAlpha.Begin(BattleOutroPanel, 0.5f, 0.0f);
		yield return new WaitForSeconds(0.5f);
		BattleOutroPanel.SetActive(false);
	}
	
	private IEnumerator RewardTextRoutine(){
		// Loops until the component is destroyed. A loss shows only "YOU LOST" again every 1.5
		// seconds, while a win cycles three labels every 4.5 seconds.
		while(true){
			BattleResultLabel.text = GameController.Instance.userWonLastFight ? "YOU WON!" : "YOU LOST";
			yield return new WaitForSeconds(1.5f);
			if(GameController.Instance.userWonLastFight){
				BattleResultLabel.text = "GOLD:[FFFF00]" + Extensions.KiloFormat(goldGranted);
				yield return new WaitForSeconds(1.5f);
				BattleResultLabel.text = "XP:[00FF00]" + Extensions.KiloFormat(xpGranted);
				yield return new WaitForSeconds(1.5f);
			}
		}
	}
	
	private IEnumerator RewardRoutine(){
		yield return new WaitForSeconds(1.5f);
		// Waits for the skill buttons, because the pre-grant skill levels are written there.
		while(!skillButtonsInitialized){
			yield return null;
		}
		if(GameController.Instance.userWonLastFight){
			yield return new WaitForSeconds(2.0f);
			SetupTopUI();
			// The user bar calls LevelUpPopOver when it finishes, and each skill bar starts one
			// second after the previous one.
			StartCoroutine(UpdateXPBarRoutine(UserXPBar, userLevelBeforeXPGrant, xpGranted, LevelUpPopOver, false));
			yield return new WaitForSeconds(1.0f);

			if(ParseController.Instance.heroEquippedSkill1 != null){
				StartCoroutine(UpdateXPBarRoutine(Skill1XPBar, skill1LevelBeforeXPGrant, (int)(xpGranted * Constants.XP_MULTIPLIER_FOR_SKILL_LEVELLING), null, true));
			}
			yield return new WaitForSeconds(1.0f);
			if(ParseController.Instance.heroEquippedSkill2 != null){
				StartCoroutine(UpdateXPBarRoutine(Skill2XPBar, skill2LevelBeforeXPGrant, (int)(xpGranted * Constants.XP_MULTIPLIER_FOR_SKILL_LEVELLING), null, true));
			}
			yield return new WaitForSeconds(1.0f);
			if(ParseController.Instance.heroEquippedSkill3 != null){
				StartCoroutine(UpdateXPBarRoutine(Skill3XPBar, skill3LevelBeforeXPGrant, (int)(xpGranted * Constants.XP_MULTIPLIER_FOR_SKILL_LEVELLING), null, true));
			}
		}
	}
	
	/// <summary>
	/// Fills the bar one level at a time until the XP runs out. Example: total 100, current 70,
	/// grant 50 leaves 50 − 30 = 20. That is ≥ 0, so the level goes up and the bar resets to the
	/// next total. On the next pass 20 − total is negative, so the loop ends. If exactly 30 is
	/// granted, the result is 0, so the level still goes up and the loop ends with an empty bar.
	/// </summary>
	private IEnumerator UpdateXPBarRoutine(ProgressBar bar, int currentLevel, int xpLeftToGrant, Action callback, bool skillBar){
		float speedUP = 0.15f;
		float maxSpeed = .05f;

	    float speed = bar.kLeadBarScaleTime;
	    float speedRatio = bar.kLeadBarScaleTime / bar.kFollowBarScaleTime;
		
		while(xpLeftToGrant > 0){
			int xpToGrant;
			// A skill at or above the user's level stops one XP short of its threshold without
			// levelling up. Example: required 200, current 150 and 80 to grant gives min(80, 49) =
			// 49, so the bar ends at 199 and the loop exits because xpLeftToGrant is −1.
			if(skillBar && currentLevel >= ParseController.Instance.currentUser.Level){
				xpToGrant = Mathf.Min(xpLeftToGrant, Util.GetXPRequiredToLevel(currentLevel) - bar.CurrentValue - 1);
				xpLeftToGrant = -1;
			}else{
				xpToGrant = xpLeftToGrant;
				xpLeftToGrant -= bar.TotalValue - bar.CurrentValue;
			}
			
			bar.CurrentValue += xpToGrant;
			
			if(xpLeftToGrant >= 0){
				currentLevel++;
				yield return new WaitForSeconds(bar.kLeadBarScaleTime);			
				bar.BarLabel.text = "LEVEL " + currentLevel;
				TweenScale t = bar.BarLabel.gameObject.GetComponent<TweenScale>();
				
				// The tween is added once, scaling from 1.1× the label's scale at that moment down
				// to that scale. Later level-ups reuse it.
				if(t == null){
					t = bar.BarLabel.gameObject.AddComponent<TweenScale>();
					
					Vector3 barScale = bar.BarLabel.transform.localScale;
					t.to = barScale;
					t.from = (barScale * 1.1f);
				}
				t.duration = bar.kLeadBarScaleTime;
				t.Reset();
				t.enabled = true;
				t.Play(true);
		
				yield return new WaitForSeconds(bar.kFollowBarScaleTime);
				// Each level-up shortens the lead time by 0.15, down to at least 0.05 (for example
				// 0.5, 0.35, 0.2, 0.05). The follow time keeps its original ratio. These values
				// are written back onto the bar, so they persist.
				speed = Mathf.Max(maxSpeed, speed - speedUP);
				bar.kLeadBarScaleTime = speed;
				bar.kFollowBarScaleTime = speed / speedRatio;
				bar.TotalValue = Util.GetXPRequiredToLevel(currentLevel);
				bar.StartingValue = 0;
			}
		}
		
		if(callback != null){
			callback();
		}
	}
	
	private void LevelUpPopOver(){
		ParseBarcodeWarsUser user = ParseController.Instance.currentUser;
		if(userLevelBeforeXPGrant != user.Level){
			// Stat points equal the constant times the number of levels gained. The message says
			// "HEROES" only when the user has two or more heroes.
			int newStatPoints = Constants.STAT_POINTS_EARNED_PER_LEVEL * (user.Level - userLevelBeforeXPGrant);
			GameController.Instance.AddGameDialog("CONGRATULATIONS! YOU'RE NOW LEVEL [00CC00]" + user.Level + "[-]. AND HAVE [00CC00]" + newStatPoints + "[-] NEW STAT POINTS TO GIVE YOUR " +
												   ((ParseController.Instance.userHeroes == null || ParseController.Instance.userHeroes.Count < 2) ? "HERO" : "HEROES"));
		}
	}
	
	
	
	private void BattleButtonPressed(){
		GameController.Instance.GoBattleScreen();
	}
	
}
