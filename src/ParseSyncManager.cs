/*
 * Defers writes of users, heroes and skills. A changed object waits in an in-memory cache keyed by
 * ObjectId, with a JSON copy stashed in CryptoPlayerPrefs under the same id, and a coroutine
 * started in Start saves the objects one at a time through ParseController.Save on a timer. When
 * server data loads, the UpdateXFromCachedIfAvailable methods compare it with the stash: they take
 * the stashed values and requeue the object if the stash looks newer, or delete the stash if not.
 * A successful save comes back through CheckRemoveSavedObject, which drops the object from the
 * cache, the in-flight list and the stash.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


using Parse;

public class ParseSyncManager : MonoBehaviour {
	/// <summary>
	/// Seconds between sync rounds, and the value the stored delay offset resets to.
	/// </summary>
	const float kSyncDelay = 300; // 5 minutes
	/// <summary>
	/// Time.time at which the loop next sends an object.
	/// </summary>
	float nextSyncTime;
	const float kOffsetSyncTime = 10;
	const float kDefaultSyncTick = 10;
	const float kDefaultSyncStaggerTime = 1;

	/// <summary>
	/// Pending objects by ObjectId; adding an object with an id already present replaces the
	/// earlier one.
	/// </summary>
	Dictionary<string, ParseObject> parseObjectSyncCache = new Dictionary<string, ParseObject>();
	/// <summary>
	/// Ids already handed to ParseController.Save and not yet confirmed, so the same object is not
	/// sent twice.
	/// </summary>
	List<string> syncingObjects = new List<string>();

	// Use this for initialization
	void Start () {
		// The first sync waits for the stored offset, which DecreaseSyncTimer shortens; it
		// defaults to kSyncDelay.
		nextSyncTime = Time.time + CryptoPlayerPrefs.GetFloat("SERVER_SYNC_DELAY_OFFSET", kSyncDelay);
		StartCoroutine( CheckParseObjectCacheForSync() );
	}

	/// <summary>
	/// Clears in-memory state only; stashed prefs remain.
	/// </summary>
	public void Reset(){
		parseObjectSyncCache.Clear ();
		syncingObjects.Clear ();
	}

	/// <summary>
	/// Stores p for the next sync. For the three supported types it also writes p's JSON under its
	/// ObjectId, so the change survives a restart; any other type is cached but not stashed.
	/// </summary>
	public void AddObjectToSaveCache(ParseObject p){

		//for now just overwrite old objects
		parseObjectSyncCache[p.ObjectId] = p;

		//this is not good cross platform code
		if(p.GetType() == typeof(ParseUserSkill)){
			ParseUserSkill saveSkill = (ParseUserSkill)p;
			Debug.Log ("stashing skill " + saveSkill.SkillName + " in crypto");
			CryptoPlayerPrefs.SetString( saveSkill.ObjectId, Serialization.UnitySerializer.JSONSerialize(saveSkill) );
		} 
		else if(p.GetType() == typeof(ParseUserHero)){
			ParseUserHero saveHero = (ParseUserHero)p;
			Debug.Log ("stashing hero " + saveHero.HeroName + " (" + saveHero.ObjectId + ") in crypto");
			CryptoPlayerPrefs.SetString( saveHero.ObjectId, Serialization.UnitySerializer.JSONSerialize(saveHero) );

			//the Pointer data is still carried through the JSONSerialize, just get rid of the Pointer classes themselves
			if(saveHero.UserSkill1 != null) saveHero.UserSkill1 = new ParseUserSkill(){ObjectId = saveHero.UserSkill1.ObjectId};
			if(saveHero.UserSkill2 != null) saveHero.UserSkill2 = new ParseUserSkill(){ObjectId = saveHero.UserSkill2.ObjectId};
			if(saveHero.UserSkill3 != null) saveHero.UserSkill3 = new ParseUserSkill(){ObjectId = saveHero.UserSkill3.ObjectId};
		} 
		else if(p.GetType() == typeof(ParseBarcodeWarsUser)){
			ParseBarcodeWarsUser saveUser = (ParseBarcodeWarsUser)p;
			string serializedUser = Serialization.UnitySerializer.JSONSerialize(saveUser);
			Debug.Log ("stashing user " + saveUser.Username + " in crypto");
			CryptoPlayerPrefs.SetString( saveUser.ObjectId, serializedUser );

			//the Pointer data is still carried through the JSONSerialize, just get rid of the Pointer classes themselves
			if(saveUser.CurrentUserHeroPointer != null) saveUser.CurrentUserHeroPointer = new ParseUserHero(){ObjectId = saveUser.CurrentUserHeroPointer.ObjectId};
		}
	}
	
	/// <summary>
	/// Once nextSyncTime passes, sends one pending object per step, preferring one that is not
	/// already in flight. With several pending, the next goes one second later. When the object
	/// just sent was the only one left, the next round is set kSyncDelay away and the stored offset
	/// is reset. Before the due time, it logs and checks again every kOffsetSyncTime seconds.
	/// </summary>
	IEnumerator CheckParseObjectCacheForSync(){
		while(true){
			if(Time.time >= nextSyncTime){
				if(parseObjectSyncCache.Count >= 1){
					// FirstOrDefault skips in-flight ids; the fallback to First lets SyncCached
					// log and skip when every object is in flight.
					SyncCached( parseObjectSyncCache.Values.FirstOrDefault(o => !syncingObjects.Contains(o.ObjectId)) ?? parseObjectSyncCache.Values.First() );
					if(parseObjectSyncCache.Count == 1) {
						Debug.Log ("syncing final object in cache");
						nextSyncTime = Time.time + kSyncDelay;
						CryptoPlayerPrefs.SetFloat("SERVER_SYNC_DELAY_OFFSET", kSyncDelay);
						yield return new WaitForSeconds(kOffsetSyncTime);
					} else {
						nextSyncTime = Time.time + kDefaultSyncStaggerTime;
						yield return new WaitForSeconds(kDefaultSyncStaggerTime);
					}
				} else {
					nextSyncTime = Time.time + kSyncDelay;
				}
			} else {
				Debug.Log ("object cache contains " + parseObjectSyncCache.Count + " items, syncing in " + (nextSyncTime - Time.time) + " seconds" );
				yield return new WaitForSeconds(kOffsetSyncTime);
			}
		}

	}

	/// <summary>
	/// Marks the id as in flight, then saves by exact type with one retry each. Only a failed user
	/// save may force a re-login.
	/// </summary>
	void SyncCached(ParseObject o){
		if(syncingObjects.Contains(o.ObjectId)) {
			Debug.Log ("already trying to sync " + o.ObjectId + " not syncing it again");
			return;
		}
		syncingObjects.Add(o.ObjectId);
		Debug.Log ("syncing cached object: " + o.ObjectId);
		if(o.GetType() == typeof(ParseUserSkill)){
			ParseUserSkill saveSkill = (ParseUserSkill)o;
			ParseController.Instance.Save(saveSkill, saveSkill.SkillName + " synced from cache", "failed to sync skill from cache", false, 1);
		} 
		else if(o.GetType() == typeof(ParseUserHero)){
			ParseUserHero saveHero = (ParseUserHero)o;
			ParseController.Instance.Save(saveHero, saveHero.HeroName + " synced from cache", "failed to sync hero from cache", false, 1);
		} 
		else if(o.GetType() == typeof(ParseBarcodeWarsUser)){
			ParseBarcodeWarsUser saveUser = (ParseBarcodeWarsUser)o;
			ParseController.Instance.Save(saveUser, saveUser.Username + " synced from cache", "failed to sync user from cache", true, 1);
		} else {
			Debug.LogError("SyncCached trying to handle unsupported type");
		}
	}

	/// <summary>
	/// The stash wins when it has more fights or when any stat or equipped-skill id differs. For
	/// example, stashed Fights 12 against remote 10 copies fights, wins, stats and skill slots onto
	/// hero and requeues it. Otherwise the stash is deleted as stale. A stash that fails to
	/// deserialize is logged and kept.
	/// </summary>
	public void UpdateHeroFromCachedIfAvailable(ParseUserHero hero){
		string heroCache = CryptoPlayerPrefs.GetString(hero.ObjectId, null);
		if(heroCache != null){
			try{
				ParseUserHero stashedHero = Serialization.UnitySerializer.JSONDeserialize<ParseUserHero>(heroCache);
				Debug.Log ("found stashed hero: " + stashedHero.HeroName);
				
				if(stashedHero.Fights > hero.Fights || stashedHero.STR != hero.STR || stashedHero.DEX != hero.DEX || stashedHero.VIT != hero.VIT
					|| stashedHero.INT != hero.INT || IdOf(stashedHero.UserSkill1) != IdOf(hero.UserSkill1) || IdOf(stashedHero.UserSkill2) != IdOf(hero.UserSkill2) || IdOf(stashedHero.UserSkill3) != IdOf(hero.UserSkill3)){
					Debug.Log ("found stashed hero, updating " + hero.ObjectId + " " + hero.HeroName);

					hero.Fights = stashedHero.Fights;
					hero.Wins = stashedHero.Wins;
					hero.STR = stashedHero.STR;
					hero.INT = stashedHero.INT;
					hero.VIT = stashedHero.VIT;
					hero.DEX = stashedHero.DEX;
					hero.UserSkill1 = stashedHero.UserSkill1;
					hero.UserSkill2 = stashedHero.UserSkill2;
					hero.UserSkill3 = stashedHero.UserSkill3;

					AddObjectToSaveCache(hero);

					DecreaseSyncTimer();
				} else {
					CryptoPlayerPrefs.DeleteKey(hero.ObjectId);
					Debug.Log ("remote hero no different from stashed, removing key");
				}
			} catch (System.Exception e){
				Debug.LogWarning("error deserializing hero: " + e.Message);
			}
		}
	}

	// A stashed skill is a new object, so skills are told apart by id.
	static string IdOf(ParseObject o){
		return o == null ? null : o.ObjectId;
	}

	public void UpdateSkillFromCachedIfAvailable(ParseUserSkill skill){
		string skillCache = CryptoPlayerPrefs.GetString(skill.ObjectId, null);
		if(skillCache != null){
			try{
				ParseUserSkill stashedSkill = Serialization.UnitySerializer.JSONDeserialize<ParseUserSkill>(skillCache);

				// Stashed level 3 with XP 40 against remote level 3 with XP 25 takes the stash;
				// stashed level 2 against remote level 3 deletes it.
				if(stashedSkill.Level > skill.Level || (stashedSkill.XP > skill.XP && stashedSkill.Level == skill.Level)){

					Debug.Log ("found stashed skill, updating " + stashedSkill.ObjectId + " " + stashedSkill.SkillName + " stashedlevel:" + stashedSkill.Level);

					skill.XP = stashedSkill.XP;
					skill.Level = stashedSkill.Level;
					
					AddObjectToSaveCache(skill);

					DecreaseSyncTimer();
				} else {
					CryptoPlayerPrefs.DeleteKey(skill.ObjectId);
				}
			} catch(System.Exception e){
				Debug.LogWarning("error deserializing skill: " + e.Message);
			}
		}
	}

	public void UpdateUserFromCachedIfAvailable(ParseBarcodeWarsUser user){
		string userCache = CryptoPlayerPrefs.GetString(user.ObjectId, null);
		if(userCache != null){
			try{
				ParseBarcodeWarsUser stashedUser = Serialization.UnitySerializer.JSONDeserialize<ParseBarcodeWarsUser>(userCache);
				Debug.Log ("found stashed user: " + stashedUser.Username);

				// The comparison is greater-or-equal, so a stash with the same session count as
				// the server still wins and all its progress fields are copied.
				if(stashedUser.Sessions >= user.Sessions){
					Debug.Log ("found stashed user with " + stashedUser.Sessions + " vs " + user.Sessions + " sessions, updating " + user.ObjectId + " " + user.Username);

					user.Sessions = stashedUser.Sessions;
					user.Fights = stashedUser.Fights;
					user.Wins = stashedUser.Wins;
					user.Gold = stashedUser.Gold;
					user.Gems = stashedUser.Gems;
					user.CurrentUserHeroPointer = stashedUser.CurrentUserHeroPointer;
					user.StatPointsEarned = stashedUser.StatPointsEarned;
					user.Level = stashedUser.Level;
					user.XP = stashedUser.XP;
					
					AddObjectToSaveCache(user);

					DecreaseSyncTimer();
				} else {
					CryptoPlayerPrefs.DeleteKey(user.ObjectId);
					Debug.Log ("remote user no different from stashed, removing key");
				}
			}catch(System.Exception e){
				Debug.LogWarning("error deserializing user: " + e.Message);
			}
		}
	}

	/// <summary>
	/// Each call shortens the stored first-sync delay by kOffsetSyncTime, so 300 becomes 290, then
	/// 280, and so on; a value already at or below zero goes back to 300. The value is read only in
	/// Start, and the loop resets it after the last cached object is sent.
	/// </summary>
	public void DecreaseSyncTimer(){
		float syncDelay = CryptoPlayerPrefs.GetFloat("SERVER_SYNC_DELAY_OFFSET", kSyncDelay);
		if(syncDelay <= 0){
			syncDelay = kSyncDelay;
		} else {
			syncDelay -= kOffsetSyncTime;
		}
		CryptoPlayerPrefs.SetFloat("SERVER_SYNC_DELAY_OFFSET", syncDelay);

		Debug.Log ("SYNC timer now: " + syncDelay);
	}

	/// <summary>
	/// Work is queued to the main thread because Save calls this from a task continuation. Matching
	/// is by ObjectId, since the saved object need not be the cached instance.
	/// </summary>
	public void CheckRemoveSavedObject(ParseObject obj){
		Loom.QueueOnMainThread(()=>{
			ParseObject savedObject = null;
			foreach(ParseObject o in parseObjectSyncCache.Values){
				if(o.ObjectId == obj.ObjectId){
					savedObject = o;
					CryptoPlayerPrefs.DeleteKey(obj.ObjectId);
				}
			}
			if(savedObject != null){
				syncingObjects.Remove(obj.ObjectId);
				parseObjectSyncCache.Remove(savedObject.ObjectId);
				Debug.Log ("saved object " + savedObject.ObjectId + " was in cache, removed from cache and crypto");
			}
		});
	}
}
