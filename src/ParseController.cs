/*
 * Holds the signed-in player's Parse data as one persistent singleton, and wraps saves and cloud
 * calls with retries and error routing. Parse tasks finish off the main thread, so every result
 * that touches this state or calls game code is queued through Loom.QueueOnMainThread. Each Load
 * coroutine starts a query only when its list is null, fills the list on the main thread and sets
 * a matching loaded flag. It then polls that flag every frame before invoking its callback.
 * Successful saves are reported to ParseSyncManager so it can drop its deferred copy, and
 * CleanReset returns everything to the unloaded state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Parse;

public class ParseController : MonoBehaviour {

	/// <summary>
	/// Backing field for Instance; OnApplicationQuit clears it.
	/// </summary>
	static ParseController instance;

	public ParseBarcodeWarsUser currentUser;

	public ParseUserHero currentUserHero;

	public ParseBarcodeMonster currentMonster;

	public List<ParseBaseHero> baseHeroes;

	public List<ParseBaseSkill> baseSkills;

	public List<ParseUserHero> userHeroes;

	public List<ParseBarcodeMonster> foundBarcodeMonsters;

	public List<ParseUserSkill> userSkills;

	/// <summary>
	/// Entries from userSkills that match the current hero's three skill slots, filled by
	/// SetEquippedHeroSkills; a slot stays null when it is empty or its skill is not in userSkills.
	/// </summary>
	public ParseUserSkill heroEquippedSkill1;
	public ParseUserSkill heroEquippedSkill2;
	public ParseUserSkill heroEquippedSkill3;

	/// <summary>
	/// Built once by UpdateSenseiMonster and appended to foundBarcodeMonsters on load.
	/// </summary>
	public ParseBarcodeMonster senseiMonster;

	public bool BlockGameFlag;

	/// <summary>
	/// Each flag is set when its Load coroutine's list is ready, and the coroutine polls it, so it
	/// must stay false until the list is filled.
	/// </summary>
	public bool userSkillsLoaded = false;
	public bool baseSkillsLoaded = false;
	
	public bool userHeroesLoaded = false;
	public bool baseHeroesLoaded = false;

	public bool foundBarcodeMonstersLoaded = false;

	public ParseSyncManager syncManager;

	/// <summary>
	/// Reuses a controller already in the scene, or else builds a "_ParseController" object
	/// carrying the Parse setup components and the sync manager; either way the object survives
	/// scene loads.
	/// </summary>
	public static ParseController Instance{
		get{
			if(instance == null) {
				instance = (ParseController)FindObjectOfType(typeof(ParseController));

				if(instance == null)
				{
					Debug.Log("no existing ParseController found - creating one");

					// Loom is initialized before anything can queue main-thread work through it.
					Loom.Initialize();


					instance = new GameObject("_ParseController").AddComponent<ParseController>();
					
					ParseInitializeBehaviour componenet = instance.gameObject.AddComponent<ParseInitializeBehaviour>();
					componenet.applicationID = "YOUR_PARSE_APPLICATION_ID";
					componenet.dotnetKey = "YOUR_PARSE_DOTNET_KEY";
					instance.gameObject.AddComponent<ExtraParseInitialization>();
					// Only a controller created here gets syncManager assigned in code; one found
					// in the scene keeps whatever its inspector field holds.
					instance.syncManager = instance.gameObject.AddComponent<ParseSyncManager>();
					DontDestroyOnLoad(instance);
				} else {
					Debug.Log("found existing parse controller");
					DontDestroyOnLoad(instance);
				}
			}

			return instance;
		}
	}

	/// <summary>
	/// Clears all loaded data and flags so the next Load calls query again, and empties the sync
	/// manager's pending cache. Stashed copies in CryptoPlayerPrefs are left alone, since Reset
	/// clears only the in-memory dictionary and list.
	/// </summary>
	public void CleanReset(){
		currentUser = null;
		currentUserHero = null;
		currentMonster = null;
		baseHeroes = null;
		baseSkills = null;
		userHeroes = null;
		foundBarcodeMonsters = null;
		userSkills = null;

		heroEquippedSkill1 = heroEquippedSkill2 = heroEquippedSkill3 = null;

		senseiMonster = null;

		BlockGameFlag = false;

		userSkillsLoaded = false;
		baseSkillsLoaded = false;
		userHeroesLoaded = false;
		baseHeroesLoaded = false;
		foundBarcodeMonstersLoaded = false;

		syncManager.Reset ();
	}

	public void InitParse() {
		ParseClient.Initialize("YOUR_PARSE_APPLICATION_ID", "YOUR_PARSE_DOTNET_KEY");
	}
	
	/// <summary>
	/// Clearing the static reference keeps Instance from handing out this destroyed object.
	/// </summary>
	public void OnApplicationQuit(){
		Debug.Log("removing Parse Controller");
		instance = null;
		Destroy(gameObject);
	}

	/// <summary>
	/// One retry; if that also fails, the user is sent back to login.
	/// </summary>
	public void Save(ParseObject obj){
		Save(obj, null, null, true, 1);
	}

	/// <summary>
	/// Runs SaveAsync and, on failure, calls itself again with retryAttempts one lower, so the
	/// default of 1 means two attempts in all. Once the retries are spent, the error is handled on
	/// the main thread: kickUserOut decides between forcing a fresh login and only showing a
	/// message.
	/// </summary>
	public void Save(ParseObject obj, string successLog, string failMessage, bool kickUserOut, int retryAttempts = 1) {
		obj.SaveAsync().ContinueWith(t => {
			if (t.IsFaulted) {
				

				if(retryAttempts > 0){
					retryAttempts--;
					ParseException parseE = (ParseException)t.Exception.InnerExceptions[0];
					Debug.Log("attempt to sync object failed, with message:" + parseE.Message + ". Retrying, (" + retryAttempts + ") attempts left");

					Save(obj, successLog, failMessage, kickUserOut, retryAttempts);
				} else {

					Loom.QueueOnMainThread(()=>{
						// A missing failMessage falls back to a generic label.
						if(failMessage == null) failMessage = "SYNC ERROR";
						if(kickUserOut) GameController.ForceLoginFromTaskError(t, failMessage);
						else GameController.ShowErrorFromParseTask(t, failMessage + ":\n\n");
					});
				}

			} else {
				if(successLog != null){
					Debug.Log(successLog);
				}
				// Every successful save is reported to the sync manager, which acts only when an
				// object with the same ObjectId is waiting in its cache.
				syncManager.CheckRemoveSavedObject(obj);
			}
		});
	}

	/// <summary>
	/// Uses the same retry scheme as Save. After the last failure, failureCallback receives the
	/// Parse error message if one is given; without it, the user is forced back to login. A null
	/// successCallback simply drops the result.
	/// </summary>
	public void CallCloudFunction(string functionName, Dictionary<string, object> paramDict, System.Action<ParseObject> successCallback, System.Action<string> failureCallback = null, int retryAttempts = 1){
		ParseCloud.CallFunctionAsync<ParseObject>(functionName, paramDict).ContinueWith(t => {
			if (t.IsFaulted) {
				if(retryAttempts > 0){
					retryAttempts--;
					ParseException parseE = (ParseException)t.Exception.InnerExceptions[0];
					Debug.Log("attempt to call cloud func failed, with message:" + parseE.Message + ". Retrying, (" + retryAttempts + ") attempts left");
					
					CallCloudFunction(functionName, paramDict, successCallback, failureCallback, retryAttempts);
				} else if(failureCallback != null){
					ParseException parseE = (ParseException)t.Exception.InnerExceptions[0];
					Loom.QueueOnMainThread(()=>failureCallback(parseE.Message));
				} else {
					Loom.QueueOnMainThread(()=>GameController.ForceLoginFromTaskError(t, "Cloud Function Call Failed"));
				}

			} else {
				if(successCallback != null){
					Loom.QueueOnMainThread(()=>{
						successCallback(t.Result);
					});
				}
			}
		});
	}

	/// <summary>
	/// Logs in with the saved login, as SplashController.AllowLogin does, and fetches the current
	/// hero before running the callback: the path a screen opened directly takes. currentUser is set
	/// only once the hero is fetched, as ScannerController waits on currentUser alone.
	/// </summary>
	public IEnumerator BackdoorLogin(System.Action callback = null) {

		yield return new WaitForSeconds(1);
		// done is set only inside main-thread callbacks and polled by the loop below, so callback
		// runs on a later frame once the user and hero are in place.
		bool done = false;
		ParseUser.LogInAsync(CryptoPlayerPrefs.GetString("USER_PREF_USERNAME", null), CryptoPlayerPrefs.GetString("USER_PREF_PASSWORD", null)).ContinueWith(t => {
			if (t.IsFaulted) {
				GameController.ForceLoginFromTaskError(t, "LOGIN ERROR");
				return;
			}
			Loom.QueueOnMainThread(()=>{
				ParseBarcodeWarsUser user = (ParseBarcodeWarsUser)t.Result;
				// Newer stashed user values are applied before the hero pointer is read, so a
				// locally stashed hero choice takes effect.
				syncManager.UpdateUserFromCachedIfAvailable(user);
				ParseUserHero hero = user.CurrentUserHeroPointer;
				// A user without a hero is ready at once.
				if (hero == null) {
					currentUser = user;
					done = true;
					return;
				}
				hero.FetchAsync().ContinueWith(heroTask => Loom.QueueOnMainThread(()=>{
					if (heroTask.IsFaulted) {
						GameController.ForceLoginFromTaskError(heroTask, "LOGIN ERROR");
						return;
					}
					syncManager.UpdateHeroFromCachedIfAvailable(hero);
					currentUserHero = hero;
					currentUser = user;
					done = true;
				}));
			});
		});
		while (!done) {
			yield return null;
		}
		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// Points the user at the new hero and queues the user for the deferred sync instead of saving
	/// now. AddObjectToSaveCache then swaps the user's CurrentUserHeroPointer for an id-only
	/// ParseUserHero, so afterwards only currentUserHero holds the full hero object.
	/// </summary>
	public void UpdateCurrentUserHero(ParseUserHero hero){
		Debug.Log ("updated current hero");
		currentUserHero = hero;
		currentUser.CurrentUserHeroPointer = hero;

		syncManager.AddObjectToSaveCache (currentUser);
	}

	public IEnumerator LoadUserHeroes(System.Action callback){

		// Queries UserHero rows whose userId is currentUser, so currentUser must be set first.
		// Each result gets any newer stashed values before it goes into the list.
		if(userHeroes == null){
			ParseQuery<ParseUserHero> heroQuery = new ParseQuery<ParseUserHero>("UserHero")
				.WhereEqualTo("userId", currentUser);
			
			heroQuery.FindAsync().ContinueWith(t => {
				if (t.IsFaulted) {
					GameController.ShowErrorFromParseTask (t, "FETCH USER HEROES ERROR:");
				} else {
					Debug.Log("got user heroes");
					IEnumerable<ParseUserHero> results = t.Result;
					Loom.QueueOnMainThread(()=>{
						// Checked again on the main thread; if the list already exists, results
						// are appended to it.
						if(userHeroes == null){
							userHeroes = new List<ParseUserHero>();
						}
						
						foreach (ParseUserHero res in results) {
							syncManager.UpdateHeroFromCachedIfAvailable(res);
							userHeroes.Add(res);
						}
						userHeroesLoaded = true;
					});
				}
			});
		} else {
			userHeroesLoaded = true;
		}

		while(!userHeroesLoaded){
			yield return null;
		}

		if(callback != null){
			callback();
		}
	}

	public IEnumerator LoadBaseHeroes(System.Action callback){

		if(baseHeroes == null){
			ParseQuery<ParseBaseHero> heroQuery = new ParseQuery<ParseBaseHero>("BaseHero");
			heroQuery.FindAsync().ContinueWith(t => {
				if (t.IsFaulted) {
					GameController.ShowErrorFromParseTask (t, "FETCH BASE HEROES ERROR:");
				} else {
					Debug.Log("got base heroes");
					IEnumerable<ParseBaseHero> results = t.Result;
					Loom.QueueOnMainThread(()=>{
						if(baseHeroes == null){
							baseHeroes = new List<ParseBaseHero>();
						}

						foreach (ParseBaseHero res in results) {
							baseHeroes.Add(res);
						}

						// Sorted by ascending gold cost, so the cheapest hero comes first.
						baseHeroes.Sort( (h1,h2)=>h1.GoldCost.CompareTo(h2.GoldCost) );

						baseHeroesLoaded = true;
					});
				}
			});	
		} else {
			baseHeroesLoaded = true;
		}

		while(!baseHeroesLoaded){
			yield return null;
		}

		if(callback != null){
			callback();
		}
	}

	public IEnumerator LoadBaseSkills(System.Action callback = null){
		
		if(baseSkills == null){
			ParseQuery<ParseBaseSkill> skillQuery = new ParseQuery<ParseBaseSkill>("BaseSkill");
			skillQuery.FindAsync().ContinueWith(t => {
				if (t.IsFaulted) {
					GameController.ShowErrorFromParseTask (t, "FETCH BASE SKILLS ERROR:");
				} else {
					Debug.Log("got base skills");
					IEnumerable<ParseBaseSkill> results = t.Result;
					Loom.QueueOnMainThread(()=>{
						if(baseSkills == null){
							baseSkills = new List<ParseBaseSkill>();
						}
						
						foreach (ParseBaseSkill res in results) {
							baseSkills.Add(res);
						}

						// Also sorted by ascending gold cost.
						baseSkills.Sort( (s1,s2)=>s1.GoldCost.CompareTo(s2.GoldCost) );

						baseSkillsLoaded = true;
					});
				}
			});	
		} else {
			baseSkillsLoaded = true;
		}

		while(!baseSkillsLoaded){
			yield return null;
		}

		if(callback != null){
			callback();
		}
	}

	/// <summary>
	/// The hero's skill references may be id-only objects, so they are matched by ObjectId against
	/// userSkills. Both userSkills and currentUserHero must already be loaded.
	/// </summary>
	public void SetEquippedHeroSkills(){
		heroEquippedSkill1 = null;
		heroEquippedSkill2 = null;
		heroEquippedSkill3 = null;

		foreach(ParseUserSkill curSkill in Instance.userSkills){
			if(currentUserHero.UserSkill1 != null && curSkill.ObjectId == currentUserHero.UserSkill1.ObjectId){
				heroEquippedSkill1 = curSkill;
			}
			if(currentUserHero.UserSkill2 != null && curSkill.ObjectId == currentUserHero.UserSkill2.ObjectId){
				heroEquippedSkill2 = curSkill;
			}
			if(currentUserHero.UserSkill3 != null && curSkill.ObjectId == currentUserHero.UserSkill3.ObjectId){
				heroEquippedSkill3 = curSkill;
			}
		}
	}

	public IEnumerator LoadUserSkills(System.Action callback = null){

		if(userSkills == null){
			// Skills come through the user's "userSkills" relation rather than through a query on
			// an owner field.
			ParseRelation<ParseUserSkill> relation = currentUser.GetRelation<ParseUserSkill>("userSkills");
			
			relation.Query.FindAsync().ContinueWith(t => {
				if (t.IsFaulted) {
					GameController.ShowErrorFromParseTask (t, "FETCH USER SKILLS ERROR:");
				} else {
					Debug.Log("got user skills");
					IEnumerable<ParseUserSkill> results = t.Result;
					Loom.QueueOnMainThread(()=>{
						if(userSkills == null){
							userSkills = new List<ParseUserSkill>();
						}
						
						foreach (ParseUserSkill res in results) {
							syncManager.UpdateSkillFromCachedIfAvailable(res);
							userSkills.Add(res);
						}

						// Sorted by ascending PowerLevel.
						userSkills.Sort( (s1,s2)=>s1.PowerLevel.CompareTo(s2.PowerLevel) );

						userSkillsLoaded = true;
					});
				}
			});
		} else {
			userSkillsLoaded = true;
		}

		while(!userSkillsLoaded){
			yield return null;
		}

		if(callback != null){
			callback();
		}
	}

	public IEnumerator LoadFoundBarcodeMonsters(System.Action callback = null){

		if(foundBarcodeMonsters == null){
			ParseRelation<ParseBarcodeMonster> relation = currentUser.GetRelation<ParseBarcodeMonster>("foundBarcodeMonsters");
			
			relation.Query.FindAsync().ContinueWith(t => {
				if (t.IsFaulted) {
					GameController.ShowErrorFromParseTask (t, "FETCH FOUND CODES ERROR:");
				} else {
					Debug.Log("got found monsters");
					IEnumerable<ParseBarcodeMonster> results = t.Result;
					Loom.QueueOnMainThread(()=>{
						if(foundBarcodeMonsters == null){
							foundBarcodeMonsters = new List<ParseBarcodeMonster>();
						}

						if(results.Count() == 0){
						} else {
							foreach (ParseBarcodeMonster res in results) {
								foundBarcodeMonsters.Add(res);
							}
						}

						// The sensei is refreshed from the current user and hero and appended
						// after the server results, so the list holds one more entry than the
						// relation returned.
						UpdateSenseiMonster();
						foundBarcodeMonsters.Add(senseiMonster);

						foundBarcodeMonstersLoaded = true;
					});
				}
			});
		} else {
			foundBarcodeMonstersLoaded = true;
		}

		while(!foundBarcodeMonstersLoaded){
			yield return null;
		}

		if(callback != null){
			callback();
		}
	}

	/// <summary>
	/// Builds the sensei once with a fixed name, asset, element and power level. Each call then
	/// copies the user's level and the current hero's INT, DEX, VIT and STR into it, so it tracks
	/// the player's hero. Both currentUser and currentUserHero must be set.
	/// </summary>
	public void UpdateSenseiMonster(){
		ParseBarcodeWarsUser curUser = Instance.currentUser;
		ParseUserHero curUserHero = currentUserHero;
		
		if(senseiMonster == null)senseiMonster = new ParseBarcodeMonster {
			MonsterName = "Sensei",
			AssetName = "old-sensei",
			Element = "FIGHTER",
			Flying = false,
			PowerLevel = 99
		};
		
		senseiMonster.Level = curUser.Level;
		senseiMonster.INT = curUserHero.INT;
		senseiMonster.DEX = curUserHero.DEX;
		senseiMonster.VIT = curUserHero.VIT;
		senseiMonster.STR = curUserHero.STR;
	}
};
