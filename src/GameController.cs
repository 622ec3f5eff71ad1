/*
 * Keeps one controller alive across scenes, reached through the static Instance property, which
 * finds or builds it on first use. Start fixes portrait orientation, starts in-app billing and the
 * Parse connection, and the billing events record whether purchases are allowed. Error, popover,
 * yes/no and logout dialogs are loaded from Resources prefabs as children of
 * gameControllerUIPanel, so that panel must be set before any dialog is added. Every scene change
 * goes through SwitchScene, which fades to black first. The two forced-logout paths share the
 * forcingLogout flag. Ad state is cached in _adsRemoved, where -1 means the stored preference must
 * be read again.
 */
using UnityEngine;
using System;
using Prime31;
using CodeStage.AntiCheat.ObscuredTypes;
using Parse;
using System.Threading.Tasks;

public class GameController : MonoBehaviour
{
	/// <summary>
	/// Backing field for Instance; it is null until the first access and is cleared again in
	/// OnApplicationQuit.
	/// </summary>
	private static GameController instance;
	public bool 			userWonLastFight;
	
	public	UIPanel			gameControllerUIPanel;
	/// <summary>
	/// Subtracted from the -100 base z of each popover and yes/no dialog, then lowered by
	/// Constants.DIALOG_SEPARATION after each one; with an offset of 0 and a separation s, the
	/// first dialog sits at z -100 and the next at -100 + s.
	/// </summary>
	public	float			gameDialogZOffset;
	public	bool			showTutorialOnScreenLoad;
	
	/// <summary>
	/// Set by the first forced logout; after that both ForceLogin paths do nothing, and no method
	/// in this class clears it.
	/// </summary>
	public	bool			forcingLogout;
	
	public	bool			IAPPurchasingAllowed;
	
	/// <summary>
	/// Cached ad preference: -1 means not yet read, 1 means ads removed, and any other stored value
	/// counts as ads shown in AdsRemoved.
	/// </summary>
	public int 				_adsRemoved = -1;
	
	public static GameController Instance 
	{
		get
		{
			// Lookup order: the cached reference first, then any GameController already in the
			// scene, and only then a newly built one.
			if (instance == null) 
			{
				Debug.Log("no game controller instance");
				instance = FindObjectOfType(typeof (GameController)) as GameController;
				if (instance == null) 
				{
					Debug.Log("no existing GameController found - creating one");
					// A new host object gets the component, and the NGUI prefab is instantiated
					// under it; the prefab's child UIPanel becomes the parent for every dialog
					// this class adds.
					instance = new GameObject("_GameController").AddComponent<GameController>();
					GameObject gameControllerPrefab = Instantiate( Resources.Load("Prefabs/SceneLayout/GameController NGUI") ) as GameObject;
					
					gameControllerPrefab.transform.parent = instance.transform;

					instance.gameControllerUIPanel = gameControllerPrefab.GetComponentInChildren<UIPanel>();
					
					// Marked to survive scene loads, so the same controller and its dialog panel
					// outlive each SwitchScene. A controller found in the scene keeps whatever
					// panel it was given in the inspector.
					DontDestroyOnLoad(instance);
				} 
				else 
				{
					Debug.Log("found existing game controller");
					DontDestroyOnLoad(instance);
				}
			}
			
			return instance;
		}
	}
	
	
	
	
	
	public void OnApplicationQuit()
	{
		// With the static reference cleared, a later Instance access searches or builds again
		// instead of returning this object.
		instance = null;
		
		AdMob.failedToReceiveAdEvent -= FailedToGetAd;
	}
	
	
	private void Start()
	{
		Debug.Log("Gamecontroller Start");
		
		Screen.orientation = ScreenOrientation.Portrait;
		
		Json.useSimpleJson = true;
        // The handlers are attached before IAP.init, so a billing result raised during
        // initialisation reaches IAPPurchasingAllowed.
        GoogleIABManager.billingSupportedEvent += OnBillingSupported;
        GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;

        // pass in your base64 encoded RSA public key
        IAP.init("YOUR_BASE64_RSA_PUBLIC_KEY");

		_adsRemoved = -1; // cause user pref to be loaded on next check

		// Both obscured types are given the same crypto key.
		ObscuredInt.SetNewCryptoKey(133754423);
		ObscuredFloat.SetNewCryptoKey(133754423);

		ParseController.Instance.InitParse();
	}
	
	
	/// <summary>
	/// Billing callbacks only flip IAPPurchasingAllowed; the not-supported path also logs the
	/// reason it receives.
	/// </summary>
	void OnBillingSupported()
	{
		Debug.Log("IAP Purchasing Allowed");
		IAPPurchasingAllowed = true;
	}
	
	void OnBillingNotSupported(string message)
	{
		Debug.Log("IAP Purchasing NOT Allowed: " + message);
		IAPPurchasingAllowed = false;
	}
	
	
	//
	// Trap some app level events many app like.
	//
	private void Update()
	{
		// Escape also reports the Android back button in Unity. A dialog is added only while a
		// Parse user is logged in, and each press adds another one; its z of -200 lies past the
		// -100 base the other dialogs use.
		if (Input.GetKeyDown(KeyCode.Escape)) 
		{
			if (ParseController.Instance.currentUser != null) {
				
				GameObject loadedPrefab 	= Resources.Load("Prefabs/UI/General/Logout Dialog") as GameObject;
				GameObject lockDialog		= NGUITools.AddChild( gameControllerUIPanel.gameObject, loadedPrefab);
				lockDialog.transform.localPosition = new Vector3(0, 0, -200);
				
			}
			
		}
	}
	
	
	private void SwitchScene(string newSceneName)
	{
		// The scene is loaded only from the fade's completion callback, so the screen is black
		// before the old scene goes away.
		CameraFade.StartAlphaFade(Color.black, false, Constants.SCREEN_FADE_OUT_TIME, 0f, () => { Application.LoadLevel(newSceneName);} );
		
	}
	
	/// <summary>
	/// Parse task continuations can run off Unity's main thread, so the dialog work is queued
	/// through Loom; the message shown is the title, a blank line, then the message of the task's
	/// first inner exception, which is cast to ParseException.
	/// </summary>
	public static void ShowErrorFromParseTask(Task t, string errorTitle)
	{
		Loom.QueueOnMainThread(() =>  {
			ParseException exception = (ParseException)t.Exception.InnerExceptions[0];
			Instance.AddErrorDialog(errorTitle + "\n\n" + exception.Message );
		});
	}
	
	
	public void AddErrorDialog(string errorMessage)
	{
		// Error dialogs always sit at z -100 and, unlike popovers, neither use nor change
		// gameDialogZOffset; the message is upper-cased before display.
		GameObject loadedPrefab 	= Resources.Load("Prefabs/UI/General/ErrorDialog") as GameObject;
		GameObject errorDialog		= NGUITools.AddChild( gameControllerUIPanel.gameObject, loadedPrefab);
		
		errorDialog.transform.localPosition = new Vector3(0, 0, -100);
		
		ErrorDialog dialogController 	= errorDialog.GetComponent<ErrorDialog>();
		dialogController.errorText.text	= errorMessage.ToUpper();
	}
	
	
	/// <summary>
	/// The shorter overloads all forward to the four-argument one, passing null for whatever they
	/// lack; a single text becomes a one-element snippet array.
	/// </summary>
	public void AddGameDialog(string[] snippets)
	{
		AddGameDialog(snippets, null, null, null);
	}
	
	
	public void AddGameDialog(string[] snippets, string finalLabelText)
	{
		AddGameDialog(snippets, null, null, finalLabelText);
	}
	
	
	
	
	public void AddGameDialog(string text)
	{ 
		AddGameDialog(new string[] { text }, null, null, null);
	}
	
	
	public void AddGameDialog(string text, string texturePath)
	{
		AddGameDialog(new string[] { text }, null, texturePath, null);
	}
	
	
	
	public void AddGameDialog(string[] snippets, System.Action callback, string texturePath, string finalLabelText)
	{
		GameObject loadedPrefab 	= Resources.Load("Prefabs/UI/General/Popover Dialog") as GameObject;
		GameObject gameDialog		= NGUITools.AddChild( gameControllerUIPanel.gameObject, loadedPrefab);

		// The z is taken before the offset is lowered, so each later dialog gets a different depth
		// from the one before it.
		gameDialog.transform.localPosition = new Vector3(0, 0, -100 - gameDialogZOffset);
		
		PopoverDialog popoverDialog = gameDialog.GetComponent<PopoverDialog>();
		popoverDialog.ShowWithParams(snippets, callback, texturePath, finalLabelText);
		
		gameDialogZOffset -= Constants.DIALOG_SEPARATION;
	}
	
	
	/// <summary>
	/// The callbacks arrive as no-then-yes but are handed to the dialog as yes-then-no.
	/// </summary>
	public void AddYesNoDialog(System.Action noCallback, System.Action yesCallback, string text)
	{
		GameObject loadedPrefab 	= Resources.Load("Prefabs/UI/General/YesNo Dialog") as GameObject;
		GameObject gameDialog		= NGUITools.AddChild( gameControllerUIPanel.gameObject, loadedPrefab);

		gameDialog.transform.localPosition = new Vector3(0, 0, -100 - gameDialogZOffset);
		
		YesNoDialog popoverDialog = gameDialog.GetComponent<YesNoDialog>();
		popoverDialog.SetupWithActionsAndText(yesCallback, noCallback, text);
		
		gameDialogZOffset -= Constants.DIALOG_SEPARATION;
	}
	
	
	public void GoHomeScreen()
	{
		SwitchScene("Home");
	}
	
	public static void ForceLoginFromTaskError(Task t, string errorTitle)
	{
		Debug.Log("error:" + errorTitle);
		// The flag is tested and set at once, before the dialog is queued, so further task errors
		// arriving before the main thread runs the queued work are dropped.
		if ( Instance.forcingLogout == false)
		{
			
			Instance.forcingLogout = true;
			Loom.QueueOnMainThread(() => {
				try
				{
					// If the first inner exception is not a ParseException, the cast throws and
					// the catch shows a generic system error instead; both dialogs end with a "LOG
					// OUT" button that calls GoLoginScreen.
					ParseException exception = (ParseException)t.Exception.InnerExceptions[0];
					Instance.AddGameDialog(new string[] { errorTitle + "\n\n" + exception.Message + "\n\nLOGGING OUT."}, Instance.GoLoginScreen, null, "LOG OUT");	
				}
				catch (System.Exception e)
				{
					Instance.AddGameDialog(new string[] { "SYSTEM ERROR!\n\nLOGGING OUT."}, Instance.GoLoginScreen, null, "LOG OUT");	
					Debug.Log("exception trying to display message: " + e.Message);
				}
				
			});
		}
	}
	
	
	// callbacks can't accept parameters, so we'll replicate this:
	
	public void ForceLogin(string error)
	{
		// Same once-only logout as ForceLoginFromTaskError, but for a plain error string; the
		// dialog is added at once instead of queued through Loom, and the [00CC00]…[-] tags are
		// NGUI colour markup.
		Debug.Log("parse error: " + error);
		if ( forcingLogout == false)
		{
			forcingLogout = true;
			Instance.AddGameDialog(new string[] { "FAILED TO SYNC TO SERVER, ERROR: [00CC00]" + error + "[-]\n\nLOGGING OUT [00CC00]:([-]"}, GoLoginScreen, null, "LOG OUT");	
		}
	}
	
	
	/// <summary>
	/// Parameterless form fits the System.Action callback of AddGameDialog; it logs out but keeps
	/// the saved credentials and the ParseController state.
	/// </summary>
	private void GoLoginScreen()
	{
		GoLoginScreen(false, false);
	}
	
	public void GoLoginScreen(bool killParse, bool wipeLogin)
	{
		
		// The Parse user is always logged out first; wiping the stored username and password and
		// resetting ParseController are optional, and the Login scene load waits for the fade.
		ParseUser.LogOut();
		if (wipeLogin) {
			CryptoPlayerPrefs.DeleteKey("USER_PREF_USERNAME");
			CryptoPlayerPrefs.DeleteKey("USER_PREF_PASSWORD");
		}
			
		if (killParse) {
			ParseController.Instance.CleanReset();
		}
		SwitchScene("Login");
	}
	
	public void GoInitialHeroSelect()
	{
		SwitchScene("InitialHeroSelect");
	}
	
	public void GoHeroSelectScreen()
	{
		SwitchScene("HeroSelect");
	}
	
	
	public void GoBattleScreen()
	{
		SwitchScene("Battle");
	}
	
	public void GoMonstersScreen()
	{
		SwitchScene("Monsters");
	}
	
	public void GoShopScreen()
	{
		SwitchScene("Shop");
	}
	
	public void GoQuestScreen()
	{
		SwitchScene("Quest");
	}
	
	public void GoItemsScreen()
	{
		SwitchScene("Items");
	}
	
	public void GoScanScreen()
	{
		SwitchScene("Scanner");
	}
	
	public void GoBattleOverScreen ()
	{
		SwitchScene("BattleOver");
	}
	
	
	
	public void ToggleAds()
	{
		_adsRemoved = -1; // cause user pref to be loaded on next check
		// The cache was reset just above, so when ShowAds calls AdsRemoved it re-reads the 0
		// written here; with a stale cached 1, ShowAds would skip the banner.
		if (CryptoPlayerPrefs.GetInt("USER_PREF_ADS_REMOVED", 0) == 1) {
			
			CryptoPlayerPrefs.SetInt("USER_PREF_ADS_REMOVED", 0);
			ShowAds();
						
		} else {
			
			CryptoPlayerPrefs.SetInt("USER_PREF_ADS_REMOVED", 1);
			RemoveAds();
			
		}
	}
	
	// faster than asking parse for a cache of user settings.
	// also allows to check preferences from GameConfig.
	public bool AdsRemoved()
	{
		// Reads the preference only when the cache is -1; for example, after ToggleAds stores 1,
		// the next call loads 1 and returns true, and later calls reuse it without reading
		// storage.
		if (_adsRemoved == -1) {
			
			_adsRemoved = CryptoPlayerPrefs.GetInt("USER_PREF_ADS_REMOVED", 0);
		}
		return _adsRemoved == 1 ? true : false;
	}
	
	
	public void ShowAds()
	
	{
		// Runs only when ads are not removed and the game is playing, which keeps the AdMob calls
		// out of the editor's edit mode.
		if (AdsRemoved() == false && Application.isPlaying)
		{
			CryptoPlayerPrefs.SetInt("USER_PREF_ADS_REMOVED", 0);
			Debug.Log(">>> showing ads");
			AdMob.init("YOUR_ADMOB_PUBLISHER_ID", "YOUR_ADMOB_PUBLISHER_ID");
			AdMob.createBanner (  "YOUR_ADMOB_AD_UNIT_ID_1",
								"YOUR_ADMOB_AD_UNIT_ID_2",
								AdMobBanner.SmartBanner, AdMobLocation.BottomCenter );
			
			// The failure handler only logs; it is removed again in OnDestroy and
			// OnApplicationQuit.
			AdMob.failedToReceiveAdEvent += FailedToGetAd;
		}
	}
	
	
	public float AdHeight()
	{
		// Outside play mode a fixed height of 100 is returned in place of the native banner view
		// height.
		return Application.isPlaying ? AdMobAndroid.getAdViewHeight() : 100;
	}
	
	private void FailedToGetAd(string error)
	{
		Debug.Log("failed to get ads because :" + error);
	}
	
	
	public void RemoveAds()
	{
		// Preference and cache are both set to 1, so AdsRemoved reports true at once without
		// reading storage.
		CryptoPlayerPrefs.SetInt("USER_PREF_ADS_REMOVED", 1);
		_adsRemoved = 1;
		AdMob.destroyBanner();
	}
	
	private void OnDestroy()
	{
		AdMob.failedToReceiveAdEvent -= FailedToGetAd;
	}
	
	
}
