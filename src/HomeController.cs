/*
 * Runs the home scene. On start it fades in, may queue a short tutorial, makes sure a user hero is
 * loaded before building its voxel model, and starts a ticker of messages based on the account.
 * DisplayHero runs either at once or as the callback of ParseController's login coroutine, so it
 * only reads currentUserHero after that field is meant to be filled. The help, logout and ads
 * handlers just forward to GameController.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;

public class HomeController : SceneController
{
	public Voxelator voxelator;
	public UILabel HeroInfoLabel;
	public UILabel HeroNameLabel;

	// panel controllers
	public SlidePanelController homePanelController;
	public SlidePanelController settingsPanelController;

    public UILabel TickerText;

	
	void Awake () {
		// This runs in Awake, before the first frame, so the bottom menu's Home button can never
		// be pressed while this scene is showing.
		BottomMenuUI.GetComponent<BottomUIController>().HomeButton.isEnabled = false;
		SetupTopUI();
	}
	
	void Start () {
		Flurry.LogEvent("Screen - Home");
		FadeIn();

		if (GameController.Instance.showTutorialOnScreenLoad) {
			// The flag is cleared before the coroutine starts, so the tutorial shows once each
			// time it is set. InitialHeroSelectController sets it after a first hero is created.
			GameController.Instance.showTutorialOnScreenLoad = false;
			StartCoroutine(ShowTutorial());
		}

		// With no hero cached, BackdoorLogin runs as a coroutine and gets DisplayHero as its
		// completion callback. Otherwise the hero is shown straight away.
		if (ParseController.Instance.currentUserHero == null) {
			StartCoroutine(ParseController.Instance.BackdoorLogin(DisplayHero));
		} else {
			DisplayHero();
		}
		
		StartCoroutine(UpdateTickerText());
	}
	
	IEnumerator UpdateTickerText() {
		TickerText.text = string.Empty;
		// Polls every half second until a user exists, for example after BackdoorLogin started
		// from Start. The messages below need the user's Sessions, Fights and Wins counts.
		while (ParseController.Instance.currentUser == null) {
			yield return new WaitForSeconds(0.5f);
		}
		int counter = 0;	
		ParseBarcodeWarsUser user = ParseController.Instance.currentUser;
		// The counts are read once here, so a fight won later does not change the ticker while
		// this coroutine runs. With Sessions of 1 the first line reads "WELCOME TO", and " BACK"
		// is added above 1. The final empty string shows a blank ticker for one step before the
		// cycle repeats.
		string[] messages = new string[] {
            "WELCOME" + (user.Sessions > 1 ? " BACK" : string.Empty) + " TO BARCODE WARS!",
            "YOU'VE LOGGED IN " + user.Sessions + " TIMES",
            user.Fights > 0 ? "YOU'VE FOUGHT " + user.Fights + " TIMES" : "YOU'VE NOT FOUGHT ANY MONSTERS YET",
            user.Fights > 0 ? "AND WON ... " + user.Wins + " TIMES!" : "SCAN SOME BARCODES AND FIGHT TO LEVEL UP!",
            "NEED HELP? TRY THE ? BUTTON AT THE TOP OF THE SCREEN.",
            "FOUND A BUG? WANT TO SEND US A GREAT IDEA?",
            "EMAIL US AT CONTACT@STUDIO.EXAMPLE",
            "LOVE THE GAME AND WANT TO SEE IT GET BETTER?",
            "PLEASE LEAVE A REVIEW ON THE " + (Application.platform == RuntimePlatform.Android ? "PLAY" : " APP") + " STORE.",
			"BARCODE WARS (c) 2013 Example Studio",
            string.Empty
        };
		// The loop never exits and wraps the index. With 11 messages, counter runs 0 to 10 and
		// then back to 0, so each message shows for 3 seconds and a full cycle takes 33 seconds.
		while (true) {
            TickerText.text = messages[counter];
            counter++;
            if (counter >= messages.Length) {
                counter = 0;
            }
            yield return new WaitForSeconds(3);
        }
	}
	
	IEnumerator ShowTutorial() {
		yield return new WaitForSeconds(0.5f);
		GameController.Instance.AddGameDialog(new string[] {
			"AH, SO, HERE WE ARE.\n\nYOU MUST SCAN MANY CODES AND FIGHT THE MONSTERS YOU FIND TO BECOME GREAT.",
			"THIS IS THE [00CC00]HOME[-] SCREEN AND FROM HERE YOU CAN SEE HELP AND SO ON ... TRY GOING TO THE OTHER SCREENS USING THE BUTTONS BELOW TO GET STARTED."
		});
	}
	
	void OpenHelp () {
		GameController.Instance.AddGameDialog(new string[] {
			"SCAN BARCODES TO FIND MONSTERS, BATTLE THEM TO GAIN XP AND GOLD.\n\nLEVEL UP AND GIVE YOUR HEROES MORE POWERFUL SKILLS OR EVEN HIRE NEW HEROES.",
			"THIS IS THE [00CC00]HOME[-] SCREEN, AS THE GAME GETS UPDATED WE'LL BE ADDING LEADERBOARDS, BOSS BATTLES, PVP AND MORE!\n\nTO NAVIGATE THE REST OF THE APP USE THE BUTTONS ALONG THE BOTTOM OF THE SCREEN.",
			"THE [00CC00]HEROES[-] SCREEN SHOWS ALL YOUR HIRED HEROES.\n\nFROM THE [00CC00]HEROES[-] SCREEN YOU CAN ASSIGN SKILLS AND, AS YOU LEVEL UP, STAT POINTS TO YOUR HEROES. HERE YOU CAN ALSO HIRE NEW HEROES AND TRAIN NEW SKILLS.",
			"THE [00CC00]SCAN[-] SCREEN IS WHERE YOU CAN SCAN BARCODES TO FIND NEW MONSTERS.\n\nTHE SAME BARCODE WILL REVEAL THE SAME MONSTER FOR EVERYONE ... UNTIL IT LEVELS UP!",
			"THE [00CC00]CODES[-] SCREEN IS WHERE YOU CAN SEE ALL THE MONSTERS YOU'VE SCANNED AND CAN FIGHT AGAINST THEM TO WIN XP AND GOLD.\n\nIF OTHER PEOPLE FIGHT AGAINST THE SAME MONSTER THEN IT WILL LEVEL UP FASTER.",
			"IN THE [00CC00]SHOP[-] SCREEN YOU CAN REMOVE ADS OR BUY EXTRA GOLD TO HIRE HEROES OR TRAIN SKILLS.",
			"[00CC00]SKILLS[-] HAVE A [00CC00]POWER LEVEL[-] WHEN BOUGHT AND LEVEL UP TO YOUR LEVEL WHEN YOU WIN FIGHTS USING THEM. HIGHER POWER LEVEL SKILLS WILL LEVEL UP TO DO MORE DAMAGE OR HEALING.",
			"SKILLS ARE EITHER PHYSICAL (LIKE THE DEFAULT ATTACK) AND GET STRONGER WITH MORE [00CC00]STRENGTH[-] OR MAGICAL AND GET MORE POWERFUL WITH [00CC00]INTELLIGENCE[-].",
			"[00CC00]XP[-] IS EARNED FROM FIGHTING MONSTERS AND WINNING - IF YOU KEEP LOSING THEN FIND AN EASIER MONSTER TO FIGHT AGAINST. MONSTERS LEVEL FASTER THAN YOU DO SO YOU'LL NEED TO SCAN AND FIND MULTIPLE MONSTERS TO FIGHT AGAINST.",
			"[00CC00]GOLD[-] IS ALSO EARNED FROM FIGHTING MONSTERS. WITH MORE GOLD YOU CAN BUY MORE POWERFUL HEROES AND BETTER SKILLS FOR YOUR HEROES",
			"THE LEVEL, XP AND GOLD SHOWN AT THE TOP OF THE SCREEN ARE RELATED TO YOUR ACCOUNT.\n\nALL OF YOUR HEROES ARE ALWAYS THE SAME LEVEL AS YOU BUT REMEMBER TO APPLY THE STAT POINTS YOU GAIN TO YOUR HEROES AS YOU LEVEL."
		});
	}
	
	void DisplayHero() {
		// Clearing first stops an earlier voxel model from staying behind. The else branch logs an
		// error and leaves the view empty.
		voxelator.CleanReset();
		ParseUserHero userHero = ParseController.Instance.currentUserHero;
		if (userHero != null) {
			// Loads the sprite from Resources under Images/heroes by the hero's AssetName, then
			// voxelates it.
			voxelator.SourceImage = (Texture2D)Resources.Load("Images/heroes/" + userHero.AssetName);
			voxelator.Voxelate();
			// Resets the rotation and zeroes the drag spin so the new model starts facing forward
			// and still.
			voxelator.transform.localRotation = Quaternion.identity;
			voxelator.gameObject.GetComponent<RotateOnDrag>().CurrentSpinSpeed = Vector3.zero;
		} else {
			Debug.LogError("DisplayHero() called when hero was null - should never happen");
		}
	}
	
	void LogoutButtonPressed() {
		GameController.Instance.GoLoginScreen(true, true);
	}
	
	void ToggleAds () {
		GameController.Instance.ToggleAds();
	}
}
