/*
 * Runs the barcode scanner screen. Awake hides the buttons and subscribes to EasyCodeScanner's
 * events. Start waits for a logged-in user and the found-monster list, then enables scanning
 * unless the stored-monster limit is reached. The camera scanner, the manual input and the editor
 * test counter all send the same barcode and level arguments to the "getCodeInfo" cloud function.
 * On success the monster is shown at once; the found list is then reloaded and the monster added
 * or its scan count raised. The manualEntry and scannedFirstCode flags decide whether the screen
 * fades back in and which buttons reappear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;

public class ScannerController : SceneController 
{
	public Voxelator voxelator;

	public UIButton ScanButton;
	public UIButton ManualButton;
	public UIButton ReManualButton;
	public UIButton RescanButton;
	public UIButton BattleButton;
	public UIButton CancelManualEntryButton;
	public UILabel MonsterNameLabel;
	public UILabel MonsterInfoLabel;
	public TweenPosition MonsterTweenPositionIn;
	public UIInput ManualBarcodeInput;

	private ParseBarcodeMonster foundMonster;
	/// <summary>
	/// Only the macOS editor path uses this; it increments it so each test press sends a new
	/// barcode "1", "2" and so on.
	/// </summary>
	private int testBarcodeNumber = 0;

	/// <summary>
	/// True while the manual input path is active. GotCodeInfo uses it to skip the fade-in, because
	/// only the camera path fades to black.
	/// </summary>
	bool manualEntry = false;
	/// <summary>
	/// After the first scan or submitted code, cancelling manual entry shows the Rescan and
	/// Re-manual buttons instead of the first-time ones.
	/// </summary>
	bool scannedFirstCode = false;

	/// <summary>
	/// Scanning stays disabled until LoadFoundMonsters confirms there is room for another monster.
	/// </summary>
	void Awake()
	{	
		BottomMenuUI.GetComponent<BottomUIController>().ScanButton.isEnabled = false;
		voxelator.CleanReset();
		EasyCodeScanner.Initialize();
		// These are static events, so the handlers keep this controller referenced until OnDestroy
		// removes them.
		EasyCodeScanner.OnScannerMessage += onScannerMessage;
		EasyCodeScanner.OnScannerEvent += onScannerEvent;
		MonsterNameLabel.text = "SCANNER";
		MonsterInfoLabel.text = "Loading found barcodes ...";
		ScanButton.isEnabled = false;
		ManualButton.isEnabled = false;
		RescanButton.gameObject.SetActive(false);
		ReManualButton.gameObject.SetActive(false);
		BattleButton.gameObject.SetActive(false);
	}

	void Start()
	{
		Flurry.LogEvent("Screen - Scanner");
        FadeIn();
        SetupTopUI();
		StartCoroutine(LoadFoundMonsters());
		// The flag is set right after the delayed dialog coroutine starts, so the tutorial is
		// shown only once even if the screen is left during the one-second wait.
		if(Util.GetIntUserPref("USER_PREF_SCANNER_TUTORIAL_SEEN") == 0)
		{
			StartCoroutine(ShowTutorial());
			Util.SetIntUserPref("USER_PREF_SCANNER_TUTORIAL_SEEN", 1);
		}
	}

	IEnumerator ShowTutorial()
	{
		yield return new WaitForSeconds(1.0f);
		GameController.Instance.AddGameDialog(new string[]{"THIS IS THE CODE SCANNER.\n\nIF YOU HIT THE SCAN BUTTON AND POINT YOUR DEVICE AT A BARCODE THE MONSTER HIDING IN THE CODE WILL POP OUT!",
			"ONCE YOU'VE FOUND A MONSTER YOU CAN BATTLE IT RIGHT AWAY OR SEE IT LATER IN THE [00CC00]CODES[-] SCREEN.\n\nSCAN LOTS OF BARCODES TO FIND DIFFERENT MONSTERS!"});
	}

	/// <summary>
	/// Starts a login or a list load only when one is needed, then polls once per frame until
	/// ParseController reports it done. Both waits have no timeout.
	/// </summary>
	IEnumerator LoadFoundMonsters()
	{
		if(ParseController.Instance.currentUser == null)
		{
			StartCoroutine(ParseController.Instance.BackdoorLogin());
		}
		while(ParseController.Instance.currentUser  == null)
			yield return null;

		if(!ParseController.Instance.foundBarcodeMonstersLoaded)
		{
			StartCoroutine(ParseController.Instance.LoadFoundBarcodeMonsters());
		}
		while(!ParseController.Instance.foundBarcodeMonstersLoaded)
			yield return null;
		
		// Only the first-time buttons are enabled here; the retry buttons are handled after a
		// monster is found.
		List<UIButton> buttonsToEnable = new List<UIButton>() {ScanButton, ManualButton};
		CheckNumberOfFoundMonsters(buttonsToEnable);
	}

	void OpenHelp()
	{
		GameController.Instance.AddGameDialog(new string[]{
			"HIT THE SCAN BUTTON TO SCAN A NEW BARCODE AND REVEAL A MONSTER. EVERYONE FINDS THE SAME MONSTER WHEN THEY SCAN AND MONSTERS GET MORE POWERFUL EVERY TIME THEY'RE FOUGHT.", 
			"HIGHER LEVEL MONSTERS REWARD MORE XP AND GOLD BUT WILL BE MUCH HARDER TO FIGHT", 
			"YOU CAN ONLY HAVE " + Constants.MAX_NUMBER_OF_FOUND_MONSTERS_ALLOWED + " STORED AT ONCE, TO REMOVE MONSTERS GO TO THE CODES SCREEN.", 
			"SCANNING WORKS BEST IN DAYLIGHT, IF YOU'RE SCANNING AT NIGHT MAKE SURE THERE'S PLENTY OF LIGHT AND NO REFLECTIONS ON THE BARCODE.", 
			"FOR SCANNING TO WORK WELL YOUR DEVICE NEEDS TO HAVE AUTO-FOCUS, IF YOU'RE HAVING PROBLEMS WITH THE SCANNER YOU CAN ENTER A BARCODE MANUALLY."});
	}
	
	/// <summary>
	/// Gates the given buttons on the found-monster limit: at or above it they are disabled and a
	/// dialog explains how to free space, and below it they are shown and enabled. Pass updateText
	/// false to keep a displayed monster's info text.
	/// </summary>
	void CheckNumberOfFoundMonsters(List<UIButton> buttonsToEnable, bool updateText = true)
	{
		if(updateText)
			MonsterInfoLabel.text = "Scan barcodes to find monsters!";
		if(ParseController.Instance.foundBarcodeMonsters.Count >= Constants.MAX_NUMBER_OF_FOUND_MONSTERS_ALLOWED)
		{
			foreach(UIButton button in buttonsToEnable)
				button.isEnabled = false;
			GameController.Instance.AddGameDialog(new string[]{"WOW!\n\nYOU'VE REACHED THE MAXIMUM NUMBER OF MONSTERS YOU CAN SAVE AT ONE TIME ([00CC00]" + Constants.MAX_NUMBER_OF_FOUND_MONSTERS_ALLOWED + "[-]).",
				"TO FREE UP SPACE TO SCAN MORE BARCODES GO TO THE [00CC00]CODES[-] SCREEN AND USE THE X BUTTON TO REMOVE MONSTERS."});
		} else {
			foreach(UIButton button in buttonsToEnable)
			{
				button.gameObject.SetActive(true);
				button.isEnabled = true;
			}
		}
	}

	/// <summary>
	/// Removes the handlers added in Awake, so scanner events do not reach a destroyed scene
	/// object.
	/// </summary>
	void OnDestroy()
	{
		EasyCodeScanner.OnScannerMessage -= onScannerMessage;
		EasyCodeScanner.OnScannerEvent -= onScannerEvent;
	}

	void StartManualEntry()
	{
		manualEntry = true;
		ManualBarcodeInput.text = string.Empty;
		Flurry.LogEvent("Scanner - Manual Entry Started");
		HideStartingUI();
		MonsterNameLabel.text = "CODE ENTRY";
		MonsterInfoLabel.text = "Enter your barcode and hit return to see what monster is hiding!";
		ManualBarcodeInput.gameObject.SetActive(true);
		CancelManualEntryButton.gameObject.SetActive(true);
	}

	void ManualCodeEntrySubmit()
	{
		string testGtin = ManualBarcodeInput.text;
		// IsValidGtin's result replaces the typed text and is what gets sent. A null result counts
		// as invalid.
		testGtin = Util.IsValidGtin(testGtin);
		// The 8 to 14 character check is made on the raw input, not on the value returned by
		// IsValidGtin.
		if(ManualBarcodeInput.text.Length >= 8 && ManualBarcodeInput.text.Length <= 14 && testGtin != null)
		{
			scannedFirstCode = true;
			ManualBarcodeInput.gameObject.SetActive(false);
			CancelManualEntryButton.gameObject.SetActive(false);
			MonsterNameLabel.text = string.Empty;
			MonsterInfoLabel.text = "Getting monster info ...";
			Dictionary<string, object> args = new Dictionary<string, object>() 
			{
				{"barcode", testGtin},
				{"level", ParseController.Instance.currentUser.Level}
			};
			GetCodeInfo(args);
		} else {
			GameController.Instance.AddErrorDialog("OOPS!\n\nTHIS DOESN'T APPEAR TO BE A VALID BARCODE. PLEASE TRY AGAIN.");
		}
	}

	void CancelManualEntry()
	{
		MonsterNameLabel.text = "SCANNER";
		MonsterInfoLabel.text = "Scan barcodes to find monsters!";
		manualEntry = false;
		ManualBarcodeInput.gameObject.SetActive(false);
		CancelManualEntryButton.gameObject.SetActive(false);
		// Before any code has been found, the first-time buttons come back; after one, the retry
		// pair does.
		if(scannedFirstCode)
		{
			RescanButton.gameObject.SetActive(true);
			ReManualButton.gameObject.SetActive(true);
		} else {
			ScanButton.enabled = true;
			ScanButton.gameObject.SetActive(true);
			ManualButton.gameObject.SetActive(true);
		}
	}

	void ButtonLaunchScanner()
	{
		manualEntry = false;
		scannedFirstCode = true;
		Flurry.LogEvent("Scanner - Scanner Launched");
		HideStartingUI();
		// The editor has no device camera, so a counter string is sent straight to the server and
		// skips GTIN validation.
		if(Application.platform == RuntimePlatform.OSXEditor)
		{
			testBarcodeNumber++;
			TestMonsterCall("" + testBarcodeNumber);
		} else {
			// The scanner is launched in the fade's completion callback, so it opens only after
			// the screen has gone black.
			CameraFade.StartAlphaFade(Color.black, false, Constants.SCREEN_FADE_OUT_TIME, 0f, () => { EasyCodeScanner.launchScanner(true, "Scanning...", 13, false); });
		}
	}

	void HideStartingUI()
	{
		voxelator.CleanReset();
		ScanButton.enabled = false;
		ScanButton.gameObject.SetActive(false);
		ManualButton.gameObject.SetActive(false);
		RescanButton.gameObject.SetActive(false);
		ReManualButton.gameObject.SetActive(false);
		BattleButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Runs after the found list has been reloaded. A monster is matched by ObjectId. A new one is
	/// added to the local list and to the user's list, and the user is saved; a known one has its
	/// local Scans count raised.
	/// </summary>
	void UpdateFoundAndCurrentMonsters()
	{
		int foundMonsterIndex = ParseController.Instance.foundBarcodeMonsters.FindIndex(m => m.ObjectId == foundMonster.ObjectId);
		if(foundMonsterIndex == -1)
		{
			ParseController.Instance.foundBarcodeMonsters.Add(foundMonster);
			ParseController.Instance.currentUser.FoundBarcodeMonsters.Add(foundMonster);
			ParseController.Instance.Save(ParseController.Instance.currentUser, "synced up found monsters with parse", "FAILED TO SAVE FOUND MONSTER", true);
			// The index is looked up again after the add so the current-monster assignment below
			// points at the entry just appended.
			foundMonsterIndex = ParseController.Instance.foundBarcodeMonsters.FindIndex(m => m.ObjectId == foundMonster.ObjectId);
		} else {
			ParseBarcodeMonster existing = ParseController.Instance.foundBarcodeMonsters[foundMonsterIndex];
			existing.Scans++;
		}
		ParseController.Instance.currentMonster = ParseController.Instance.foundBarcodeMonsters[foundMonsterIndex];
		List<UIButton> buttonsToEnable = new List<UIButton>(){ReManualButton, RescanButton};
		// Passing false keeps the monster's info text that DisplayMonster set, while the retry
		// buttons are still checked against the limit.
		CheckNumberOfFoundMonsters(buttonsToEnable, false);
		// Battling needs a hero, so the button appears only when one is loaded.
		if(ParseController.Instance.currentUserHero != null)
		{
			BattleButton.gameObject.SetActive(true);
		}
		
	}

	/// <summary>
	/// A null monster leaves the model cleared and the labels unchanged.
	/// </summary>
	void DisplayMonster(ParseBarcodeMonster monster)
	{
		voxelator.CleanReset();
		if(monster != null)
		{
			MonsterNameLabel.text = monster.MonsterName;
			MonsterInfoLabel.text = monster.DisplayText();
			// The texture is loaded by the monster's AssetName from the Resources folder
			// "Images/monsters/".
			voxelator.SourceImage = Resources.Load("Images/monsters/"+monster.AssetName) as Texture2D;
			voxelator.Voxelate();
			// Rotation and spin are reset so each new monster starts face-on and still, not
			// carrying the last drag.
			voxelator.transform.localRotation = Quaternion.identity;
			voxelator.gameObject.GetComponent<RotateOnDrag>().CurrentSpinSpeed = Vector3.zero;
			MonsterTweenPositionIn.Reset();
			MonsterTweenPositionIn.Play(true);
		}
	}

	void OnFailedToGetMonsterInfo(System.Exception e)
	{
		GameController.Instance.ForceLogin(e.Message);
	}

	void TestMonsterCall(string barcode)
	{
		MonsterNameLabel.text = string.Empty;
		MonsterInfoLabel.text = "Getting monster info ...";
		Dictionary<string, object> args = new Dictionary<string, object>() 
		{
			{"barcode", barcode},
			{"level", ParseController.Instance.currentUser.Level}
		};
		GetCodeInfo(args);
	}

	void onScannerMessage(string data)
	{
		Debug.Log ("EasyCodeScanner - onScannerMessage data=:" + data);
		MonsterNameLabel.text = string.Empty;
		MonsterInfoLabel.text = "Getting monster info ...";
		// The camera result goes through Util.IsValidGtin and is sent with the user's level, the
		// same arguments as the other two paths.
		Dictionary<string, object> args = new Dictionary<string, object>() 
		{
			{"barcode", Util.IsValidGtin(data)},
			{"level", ParseController.Instance.currentUser.Level}
		};
		GetCodeInfo(args);
	}

	void GetCodeInfo(Dictionary<string, object> dict)
	{
		ParseController.Instance.CallCloudFunction("getCodeInfo", dict, GotCodeInfo, FailedToGetCodeInfo);
	}

	/// <summary>
	/// Fades back in first, because the camera path may have left the screen black, then hands the
	/// message to ForceLogin.
	/// </summary>
	void FailedToGetCodeInfo(string failMessage)
	{
		CameraFade.StartAlphaFade(Color.clear, true, Constants.SCREEN_FADE_IN_TIME);
		GameController.Instance.ForceLogin(failMessage);
	}

	void GotCodeInfo(ParseObject po)
	{
		// Manual entry never fades out, so the fade-in and the scanned-monster analytics event
		// apply only to the camera and editor paths.
		if(!manualEntry)
		{
			CameraFade.StartAlphaFade(Color.clear, true, Constants.SCREEN_FADE_IN_TIME);
			Flurry.LogEvent("Scanner - Scanned Monster");
		}
			else
				Flurry.LogEvent("Scanner - Manual Entry Monster");

		Debug.Log ("success on get code");
		foundMonster = (ParseBarcodeMonster) po;
		DisplayMonster(foundMonster);
		// The monster is displayed before this reload, so it appears without waiting for the list.
		// UpdateFoundAndCurrentMonsters is passed as the callback for the list update.
		StartCoroutine(ParseController.Instance.LoadFoundBarcodeMonsters(UpdateFoundAndCurrentMonsters));
	}

	/// <summary>
	/// When the scanner reports "EVENT_CLOSED", the screen fades back in and the retry buttons are
	/// offered, whether or not a code was read.
	/// </summary>
	void onScannerEvent(string eventStr)
	{
		Debug.Log("EasyCodeScanner - onScannerEvent:" + eventStr);
		if (eventStr == "EVENT_CLOSED")
		{
			CameraFade.StartAlphaFade(Color.clear, true, Constants.SCREEN_FADE_IN_TIME);
			RescanButton.gameObject.SetActive(true);
			ReManualButton.gameObject.SetActive(true);
		}
	}
}
