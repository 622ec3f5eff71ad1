/*
 * Lets a new player pick one of two free starter heroes, name it, and save it as their first hero.
 * Start makes sure a user exists, then loads base heroes, and DisplayHeroes fills the two slots
 * when loading finishes. Picking a slot builds an unsaved ParseUserHero from that base hero and
 * switches to the naming controls. Create then saves the hero, points the user at it, updates
 * ParseController's caches and sends the player home. newlyCreatedUserHero is the state shared by
 * selection, naming and saving.
 */
using UnityEngine;
using System.Collections;
using Parse;
using System.Collections.Generic;

public class InitialHeroSelectController : SceneController
{
	public GameObject heroA;
	public GameObject heroB;
	
	public Voxelator heroAVoxelator;
	public Voxelator heroBVoxelator;
	
	public UIButton heroASelect;
	public UIButton heroBSelect;
	public UIButton cancelButton;
	public UIButton createButton;
	
	public UIInput heroNameInput;
	
	public UILabel infoText;
	public UILabel titleText;
	
	private ParseUserHero newlyCreatedUserHero;
	private ParseBaseHero baseHeroA;
	private ParseBaseHero baseHeroB;
	
	private string startingInfoText;
	private string startingTitleText;
	
	void Awake () {
		// The hero models stay hidden until base heroes are loaded and voxelated in DisplayHeroes.
		heroA.SetActive(false);
		heroB.SetActive(false);
	}
	void Start () {
		// The label texts from the scene are kept so ShowCreateUI(false) can restore them after a
		// cancel.
		startingInfoText = infoText.text;
		startingTitleText = titleText.text;
		StartCoroutine(ShowTutorial());
		
		// backdoor in case the user didn't create a user hero but still has an account
		if (ParseController.Instance.currentUser == null) {
			StartCoroutine(ParseController.Instance.BackdoorLogin(LoadBaseHeroes));
		} else {
			LoadBaseHeroes();
		}
	}
	
	void LoadBaseHeroes () {
		StartCoroutine(ParseController.Instance.LoadBaseHeroes(DisplayHeroes));
	}
	
	IEnumerator ShowTutorial() {
		yield return new WaitForSeconds(0.5f);
		GameController.Instance.AddGameDialog(new string[] {
			"WELCOME TO BARCODE WARS. I AM YOUR SENSEI AND WILL GUIDE YOU TO GREATNESS!",
			"THE SKELETAL DRAGON [00CC00]ABASSY[-] HAS RELEASED HIS HORDE OF MONSTERS INTO THE BARCODE REALM. WE MUST STOP HIM!",
			"THE FIRST THING TO DO IS TO CREATE A [00CC00]HERO[-] TO FIGHT WITH. HEROES HAVE DIFFERENT BONUSES SO CHOOSE CAREFULLY."
		});
	}
	
	void DisplayHeroes () {
		// Takes the first two zero-cost heroes in list order. For costs [0, 100, 0, 0], slot A
		// gets the first hero, slot B the third, and the fourth is ignored.
		foreach (ParseBaseHero bh in ParseController.Instance.baseHeroes) {
			if (bh.GoldCost == 0) {
				if (baseHeroA == null) {
					baseHeroA = bh;
				} else if (baseHeroB == null) {
					baseHeroB = bh;
				}
			}
		}
		heroA.SetActive(true);
		heroB.SetActive(true);
		heroAVoxelator.SourceImage = (Texture2D)Resources.Load("Images/heroes/" + baseHeroA.AssetName);
		heroAVoxelator.Voxelate();
		heroBVoxelator.SourceImage = (Texture2D)Resources.Load("Images/heroes/" + baseHeroB.AssetName);
		heroBVoxelator.Voxelate();
		
		heroASelect.gameObject.SetActive(true);
		heroBSelect.gameObject.SetActive(true);
		heroASelect.GetComponentInChildren<UILabel>().text = "SELECT\n" + baseHeroA.HeroName;
		heroBSelect.GetComponentInChildren<UILabel>().text = "SELECT\n" + baseHeroB.HeroName;
	}
	
	void SelectHeroA() {
		// Only the chosen model stays visible. ShowCreateUI(false) shows both again on cancel.
		heroB.SetActive(false);
		SetNewHeroUp(baseHeroA);
		ShowCreateUI(true);
	}
	
	void SelectHeroB() {
		heroA.SetActive(false);
		SetNewHeroUp(baseHeroB);
		ShowCreateUI(true);
	}
	
	void SetNewHeroUp(ParseBaseHero baseHero) {
		// Copies the base stats and bonuses, links the hero to the current user, and starts it
		// with zero fights and wins. The name stays empty until CreateHeroButtonPressed fills it
		// from the input.
		newlyCreatedUserHero = new ParseUserHero() {
			AssetName = baseHero.AssetName,
			STR = baseHero.STR,
			DEX = baseHero.DEX,
			INT = baseHero.INT,
			VIT = baseHero.VIT,
			BonusXP = baseHero.BonusXP,
			BonusGold = baseHero.BonusGold,
			BonusMagicalDamage = baseHero.BonusMagicalDamage,
			BonusPhysicalDamage = baseHero.BonusPhysicalDamage,
			UserId = ParseController.Instance.currentUser,
			HeroName = string.Empty,
			Element = baseHero.Element,
			Fights = 0,
			Wins = 0,
		};
	}
	
	void CancelPressed() {
		ShowCreateUI(false);
	}
	
	/// <summary>
	/// Switches between select mode and create mode. In create mode the name is cleared, Create
	/// starts disabled, and the info label shows the chosen hero's base stats.
	/// </summary>
	void ShowCreateUI(bool show) {
		heroASelect.gameObject.SetActive(!show);
		heroBSelect.gameObject.SetActive(!show);
		cancelButton.gameObject.SetActive(show);
		heroNameInput.gameObject.SetActive(show);
		createButton.gameObject.SetActive(show);
		if (!show) {
			infoText.text = startingInfoText;
			titleText.text = startingTitleText;
			heroA.SetActive(true);
			heroB.SetActive(true);
		} else {
			heroNameInput.text = string.Empty;
			createButton.isEnabled = false;
			titleText.text = string.Empty;
			infoText.text = newlyCreatedUserHero.BaseHeroStatsString();
		}
	}
	
	void OnUserHeroNamed() {
		// Create is enabled only while the name is non-empty, and the title shows the typed name.
		// Clearing the name disables Create but leaves the last title text.
		if (heroNameInput.text != string.Empty) {
			createButton.isEnabled = true;
			titleText.text = heroNameInput.text;
		} else {
			createButton.isEnabled = false;
		}
	}
	
	void CreateHeroButtonPressed() {
		// The controls are hidden while the saves are in flight so Create cannot be pressed twice.
		// If either save fails, they are shown again on the main thread so the player can retry.
		createButton.isEnabled = false;
		createButton.gameObject.SetActive(false);
		cancelButton.gameObject.SetActive(false);
		heroNameInput.gameObject.SetActive(false);
		ParseBarcodeWarsUser user = ParseController.Instance.currentUser;
		Debug.Log("creating hero!");
		newlyCreatedUserHero.HeroName = heroNameInput.text;
		// The hero is saved before the user, so CurrentUserHeroPointer refers to a stored hero.
		// The user save starts only after the hero save succeeds.
		newlyCreatedUserHero.SaveAsync().ContinueWith(heroT => {
			if (heroT.IsFaulted) {
				GameController.ShowErrorFromParseTask(heroT, "ERROR CREATING HERO");
				Loom.QueueOnMainThread(() => {
					createButton.isEnabled = true;
					createButton.gameObject.SetActive(true);
					cancelButton.gameObject.SetActive(true);
					heroNameInput.gameObject.SetActive(true);
				});
			} else {
				Debug.Log("syncing user");
				user.CurrentUserHeroPointer = newlyCreatedUserHero;
				user.SaveAsync().ContinueWith(userT => {
					if (userT.IsFaulted) {
						GameController.ShowErrorFromParseTask(userT, "ERROR SYNCING USER");
						Loom.QueueOnMainThread(() => {
							createButton.isEnabled = true;
							createButton.gameObject.SetActive(true);
							cancelButton.gameObject.SetActive(true);
							heroNameInput.gameObject.SetActive(true);
						});
					} else {
						Loom.QueueOnMainThread(() => {
							Debug.Log("added hero and set it to be users current hero");
							// After both saves succeed, the local caches are brought in line: the
							// hero becomes current, and the hero list is created if null before
							// the hero is added. The tutorial flag makes HomeController show its
							// tutorial, and the dialog's DONE button calls GoHomeScreen.
							ParseController.Instance.UpdateCurrentUserHero(newlyCreatedUserHero);
							if (ParseController.Instance.userHeroes == null) {
								ParseController.Instance.userHeroes = new List<ParseUserHero>();
							}
							ParseController.Instance.userHeroes.Add(newlyCreatedUserHero);
							GameController.Instance.showTutorialOnScreenLoad = true;
							GameController.Instance.AddGameDialog(
								new string[] { 
									"WOOHOO!\n[00CC00]" + newlyCreatedUserHero.HeroName + "[-] IS YOUR FIRST HERO.\n\nAS YOU GAIN LEVELS AND GOLD YOU CAN GIVE YOUR HERO MORE STAT POINTS AND SPECIAL SKILLS.",
									"HIT THE 'DONE' BUTTON TO GO TO THE HOME SCREEN."
								}, GameController.Instance.GoHomeScreen, null, "DONE");
						});
					}
				});
			}
		});
	}
}
