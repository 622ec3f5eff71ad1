/*
 * Runs the splash scene. A logo animation and a version check run as parallel coroutines that
 * share the sbLogoAnimated and bwLogoAnimated flags, which the later steps poll before showing
 * dialogs or leaving the scene. The check compares a bundled build number with a remote JSON file,
 * then asks for an update, shows server messages, or moves on to login. Login uses the cached
 * credentials when both are stored, loads the user's hero and goes home; otherwise, or on failure,
 * it opens the login screen.
 */
using UnityEngine;
using System.Collections;
using System;
using LitJson;
using System.Text;
using Parse;
using System.Linq;

/// <summary>
/// Target for the remote JSON; JsonMapper fills these properties by name.
/// </summary>
public class VersionInfo {
		public int version { get; set;}
		public int gameMessagesVersion { get;set;}
		public string[] gameMessages { get; set;}
		public string[] versionMessages { get; set;}
		public string gameMessageAction { get; set; }
}

public class SplashController : SceneController {
	private const string kAndroidVersionInfoURL = "http://www.game-server.example/barcodewars/android_version.json";
	private const string kiOSVersionInfoURL = "http://www.game-server.example/barcodewars/ios_version.json";
	private const string kTestAndroidVersionInfoURL = "http://www.game-server.example/barcodewars/android_version_test.json";
	private const string kTestiOSVersionInfoURL = "http://www.game-server.example/barcodewars/ios_version_test.json";
	private const string kAndroidAppStoreURL = "https://play.google.com/store/apps/details?id=com.norlafen.BarcodeWars";
	private const string kiOSAppStoreURL = "https://itunes.apple.com/us/app/barcode-wars/id704045709";

	private string cachedUsername ;
	private string cachedPassword;

	private int thisBuildVersion;


	public GameObject SBLogo, BWLogo;

	public TweenPosition SBLogoTweenPosition, BWLogoTweenPosition;
	private bool bwLogoAnimated, sbLogoAnimated;

	public UILabel InfoText;

	public bool TestJSONMode = false;

	void Update() {
			if(Input.GetKeyDown(KeyCode.Escape)){
					if (Application.platform == RuntimePlatform.Android){
						Application.Quit();
					}
			}
	}

	// Use this for initialization
	void Start () {
			// Both values default to null when not stored, and null in either one means no
			// automatic login.
			cachedUsername = CryptoPlayerPrefs.GetString("USER_PREF_USERNAME", null);
			cachedPassword = CryptoPlayerPrefs.GetString("USER_PREF_PASSWORD", null);
			// The logos are centered horizontally, their heights are scaled by the screen
			// multiplier, and each tween starts from that scaled position.
			SBLogo.transform.localPosition = new Vector3(0, SBLogo.transform.localPosition.y * Util.GetScaleMultiplier(), SBLogo.transform.localPosition.z);
			SBLogoTweenPosition.from = SBLogo.transform.localPosition;
			BWLogo.transform.localPosition = new Vector3(0, BWLogo.transform.localPosition.y * Util.GetScaleMultiplier(), BWLogo.transform.localPosition.z);
			BWLogoTweenPosition.from = BWLogo.transform.localPosition;
			FadeIn();
			if (TestJSONMode){
					Debug.LogWarning("In test JSON mode");
			}
			InfoText.text = string.Empty;
			StartCoroutine(CheckVersion());
			StartCoroutine(SplashScreenAnimation());
	}

	private void RetryVersionCheck(){
			StartCoroutine(CheckVersion());
	}


	private IEnumerator SplashScreenAnimation(){
			yield return new WaitForSeconds(0.3f);
			SBLogoTweenPosition.enabled = true;
			yield return new WaitForSeconds(SBLogoTweenPosition.duration + 0.1f);
			GameController.Instance.AdHeight();
			yield return new WaitForSeconds(1f);
			sbLogoAnimated = true;
			TweenPosition tween = SBLogo.GetComponent<TweenPosition>();
			// Once the first logo settles, it is sent upward off screen over one second while the
			// second logo appears; bwLogoAnimated is set one second after the second logo's tween
			// duration.
			tween.to = new Vector3(0, 1000 * Util.GetScaleMultiplier(), SBLogo.transform.position.z);
			tween.from = SBLogo.transform.localPosition;
			tween.delay = 0;
			tween.duration = 1f;
			tween.Reset();
			tween.Play(true);
			BWLogo.gameObject.SetActive(true);
			yield return new WaitForSeconds(BWLogoTweenPosition.duration);
			yield return new WaitForSeconds(1f);
			bwLogoAnimated = true;
	}

	private IEnumerator CheckVersion(){
			// The version check waits until the first logo has finished, polling every 0.1 s.
			while (!sbLogoAnimated){
					yield return new WaitForSeconds(0.1f);
			}
			Flurry.Init();
			Flurry.LogEvent("Screen - Splash");
			
			TextAsset versionFile = (TextAsset) Resources.Load("Misc/bundleVersionNumber");
			// The bundled text resource must hold a plain integer, or int.Parse throws.
			thisBuildVersion = int.Parse(versionFile.text);
			Debug.Log("read current version from file as : " + thisBuildVersion);

			// The platform picks the iOS or Android file, or the test files in TestJSONMode; the
			// request body is the current tick count as bytes, so it differs on every call.
			WWW file = new WWW(Application.platform == RuntimePlatform.IPhonePlayer ? (TestJSONMode ? kTestiOSVersionInfoURL : kiOSVersionInfoURL) : (TestJSONMode ? kTestAndroidVersionInfoURL : kAndroidVersionInfoURL), (System.BitConverter.GetBytes(System.DateTime.Now.Ticks)));
			yield return file;
			if (file.error != null){
					Debug.Log("error in checking version: " + file.error);
					// The dialog's two actions are quitting and RetryVersionCheck, which starts
					// this whole check again.
					GameController.Instance.AddYesNoDialog(Application.Quit, RetryVersionCheck, "COULDN'T CONNECT TO GAME SERVER, RETRY?");
			}else{
				VersionInfo versionInfo = JsonMapper.ToObject<VersionInfo>(file.text);
				int remoteVersion = versionInfo.version;
				Debug.Log("remote v: " + remoteVersion);
				// A remote version equal to or below this build's counts as current; for example,
				// remote 12 against build 12 passes, while 13 asks for an update.
				if (remoteVersion <= thisBuildVersion) {	
						
					Debug.Log("game up to date");
					if (versionInfo.gameMessages.Length > 0){
						string finalAction = versionInfo.gameMessageAction;
						// A QUIT or EXIT action shows the messages and quits after them, with that
						// action as the last button's text.
						if (finalAction == "QUIT" || finalAction == "EXIT"){
							GameController.Instance.AddGameDialog(versionInfo.gameMessages, Application.Quit,null, finalAction);
						}
						//check cache if already done login, dont show the text!
						else if (cachedPassword == null || cachedUsername == null){
								//need to login, don't show now
								PlayerPrefs.SetInt("USER_PREF_GAME_MESSAGES_VERSION", versionInfo.gameMessagesVersion);
								// The messages version was stored just above, so after this login
								// these messages count as already seen.
								StartAllowLoginRoutine();
						}else if (versionInfo.gameMessagesVersion > PlayerPrefs.GetInt("USER_PREF_GAME_MESSAGES_VERSION",0)){
								while (!bwLogoAnimated){
										yield return new WaitForSeconds(0.1f);
								}
								PlayerPrefs.SetInt("USER_PREF_GAME_MESSAGES_VERSION", versionInfo.gameMessagesVersion);
								GameController.Instance.AddGameDialog(versionInfo.gameMessages, StartAllowLoginRoutine,null, finalAction);
						}else{
								Debug.Log("seen these messages, skipping them");
								StartAllowLoginRoutine();
						}
					}else{
							Debug.Log("no new game messages today");
							StartCoroutine(AllowLogin());
					}
				}else{
					Debug.Log("game needs to be updated");
					// The update dialog's action opens this platform's store page and then quits.
					GameController.Instance.AddGameDialog(versionInfo.versionMessages, LoadAppStore,null,"UPDATE");
				}
			}
	}

	private void LoadAppStore(){
			Debug.Log("loading app store");
			Application.OpenURL(Application.platform == RuntimePlatform.IPhonePlayer ? kiOSAppStoreURL : kAndroidAppStoreURL);
			Application.Quit();
	}

	private void StartAllowLoginRoutine(){
			StartCoroutine(AllowLogin());
	}

	private IEnumerator AllowLogin(){

		if (cachedUsername != null && cachedPassword != null){
				InfoText.text = "Logging in ...";
				while (!bwLogoAnimated){
						yield return new WaitForSeconds(0.1f);
				}
				Debug.Log("got crypto cached creds, logging in");
				// The login result arrives off the main thread, so each branch queues its work
				// through Loom.QueueOnMainThread before touching Unity objects or starting
				// coroutines.
				ParseUser.LogInAsync(cachedUsername, cachedPassword).ContinueWith(t => {
						if (t.IsFaulted){
								Debug.Log("auto login failed, going to login scene");
								Loom.QueueOnMainThread(()=>{
										StartCoroutine(GoLogin());
								});
								
						}else{
								Loom.QueueOnMainThread(()=>{
										Debug.Log("logged in");
										ParseBarcodeWarsUser newCurrentUser = (ParseBarcodeWarsUser) t.Result;
										ParseController.Instance.currentUser = newCurrentUser;
										ParseController.Instance.syncManager.UpdateUserFromCachedIfAvailable(newCurrentUser);
										// The session count and platform are changed on the user,
										// and the user is then queued in the sync manager's save
										// cache.
										newCurrentUser.Sessions++;
										if (Application.platform == RuntimePlatform.Android){
												newCurrentUser.Platform = "Android";
										}else if (Application.platform == RuntimePlatform.IPhonePlayer){
												newCurrentUser.Platform = "iOS";
										}else{
												newCurrentUser.Platform = "Unknown";
										}
									ParseController.Instance.syncManager.AddObjectToSaveCache(newCurrentUser);
									ParseUserHero hero = newCurrentUser.CurrentUserHeroPointer;
										// A user with no current hero goes to hero selection;
										// otherwise the hero is fetched, merged with cached data
										// and set as current before the home screen opens.
										if (hero == null){
											GameController.Instance.GoInitialHeroSelect();
										}else{
											Debug.Log("user has a pointer to current hero - getting info for hero " + hero.ObjectId);
											InfoText.text = "Loading hero details ...";
											hero.FetchAsync().ContinueWith(heroTask =>{
												Loom.QueueOnMainThread(()=>{
													// A failed fetch goes to the login screen, as a failed login does.
													if (heroTask.IsFaulted){
														StartCoroutine(GoLogin());
														return;
													}
													ParseController.Instance.syncManager.UpdateHeroFromCachedIfAvailable(hero);
													ParseController.Instance.currentUserHero = hero;
													StartCoroutine(GoHome());
												});
											});
										}
								});
						}
				});
		}else{
				StartCoroutine(GoLogin());
		}
	}

	private IEnumerator GoLogin(){
			// Leaving for login needs only the first logo to finish, while GoHome waits for the
			// second logo as well.
			while (!sbLogoAnimated){
					yield return new WaitForSeconds(0.25f);
			}
			GameController.Instance.ShowAds();
			GameController.Instance.GoLoginScreen(false, false);
	}

	private IEnumerator GoHome(){
			while (!bwLogoAnimated){
					yield return new WaitForSeconds(0.25f);
			}
			GameController.Instance.ShowAds();
			GameController.Instance.GoHomeScreen();
	}
}
