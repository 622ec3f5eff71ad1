/*
 * Runs one battle scene. Awake hides both fighters and their UI behind the intro panel, and Start
 * makes sure a user exists before LoadSkills waits for the user and base skill loads. Once both
 * have loaded, the fighters are initialized and IntroSequence counts down before switching both to
 * FIGHTING. The public FightOver disables the player's buttons and runs OutroSequence, which
 * records the result on GameController and moves to the battle-over screen after three seconds.
 */
using UnityEngine;
using System.Collections;

public class BattleController : SceneController {
	
	public Fighter player, monster;
	public UIPanel FightIntroPanel;
	public UILabel FightIntroLabel;
	
	public GameObject playerUI, monsterUI, playerButtonsUI;
	
	public AudioClip hitClip, critClip, missClip;
	
	/// <summary>
	/// Seconds each intro word stays on screen: with 0.65 the countdown takes 0.15 + 4 × 0.65 =
	/// 2.75 seconds before fighting starts.
	/// </summary>
	public float kStepTime = 0.65f;
	
	private void Awake(){
		playerUI.SetActive(false);
		monsterUI.SetActive(false);
		playerButtonsUI.SetActive(false);
		player.gameObject.SetActive(false);
		monster.gameObject.SetActive(false);
		FightIntroPanel.gameObject.SetActive(true);

		// Little Hack for Only Seinsei Scenario
		if(ParseController.Instance.currentMonster == ParseController.Instance.senseiMonster){
			monster.fighterVoxelator.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
		}
		
		FadeIn();
		
		SwapSkyboxTexture();
	}
	
	private void Start(){
		Flurry.LogEvent ("Screen - Battle");
		// With no user, BackdoorLogin runs first and calls GiddyUp when it finishes, so skills are
		// only loaded once a user exists.
		if(ParseController.Instance.currentUser == null){
			StartCoroutine(ParseController.Instance.BackdoorLogin(GiddyUp));
		}else{
			StartCoroutine(LoadSkills());
		}
	}
	
	private void GiddyUp(){
		StartCoroutine(LoadSkills());
	}
	
	private IEnumerator LoadSkills(){
		// Both loads run as separate concurrent coroutines, and the loop below polls their two
		// flags once per frame until both are set.
		StartCoroutine(ParseController.Instance.LoadUserSkills());
		StartCoroutine(ParseController.Instance.LoadBaseSkills());
		
		while(!ParseController.Instance.baseSkillsLoaded || !ParseController.Instance.userSkillsLoaded){
			yield return null;
		}
		// Equipped skills are resolved only after both loads finish, and before either fighter is
		// initialized.
		ParseController.Instance.SetEquippedHeroSkills();
		player.InitFighter();
		monster.InitFighter();
		
		StartCoroutine(IntroSequence());
	}
	
	private IEnumerator IntroSequence(){
		while(!ParseController.Instance.userSkillsLoaded || !ParseController.Instance.baseSkillsLoaded){
			yield return null;
		}
		
		// Both fighters stay in WAITFORSTART for the whole countdown and switch to FIGHTING only
		// after the intro panel is hidden.
		monster.FighterState = Fighter.FighterStatus.WAITFORSTART;
		player.FighterState = Fighter.FighterStatus.WAITFORSTART;
		
		yield return new WaitForSeconds(0.15f);
		
		FightIntroLabel.text = "GET";
		
		yield return new WaitForSeconds(kStepTime);
		
		FightIntroLabel.text = "READY";
		
		yield return new WaitForSeconds(kStepTime);
		
		FightIntroLabel.text = "...";
		
		yield return new WaitForSeconds(kStepTime);
		
		FightIntroLabel.text = "GO!";
		
		yield return new WaitForSeconds(kStepTime);
		
		FightIntroPanel.gameObject.SetActive(false);
		monster.FighterState = Fighter.FighterStatus.FIGHTING;
		player.FighterState = Fighter.FighterStatus.FIGHTING;
	}

	private IEnumerator OutroSequence(){
		
		// If neither fighter is WON, no result flag is written and no animation plays, but the
		// screen still changes after the delay.
		if(player.FighterState == Fighter.FighterStatus.WON){
			GameController.Instance.userWonLastFight = true;
			monster.AnimateLose();
		}else if(monster.FighterState == Fighter.FighterStatus.WON){
			GameController.Instance.userWonLastFight = false;
			StartCoroutine(monster.AnimateWin());
			player.AnimateLose();
		}
		
		yield return new WaitForSeconds(3.0f);
		
		GameController.Instance.GoBattleOverScreen();
	}
	
	private void SwapSkyboxTexture(){
	}

	private void ButtonGoBackPressed(){
		GameController.Instance.GoHomeScreen();
	}

	public void FightOver(){
		// Buttons are disabled before the outro starts, so the player gets no input during the
		// three-second wait.
		player.DisablePlayerButtons();
		StartCoroutine(OutroSequence());
	}
	
}
