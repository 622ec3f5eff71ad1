/*
 * Holds game-wide tuning numbers, enums for stats and combat actions, preference key names, in-app
 * purchase product IDs and resource paths as const fields and nested enums, read through the type
 * name. Because these are const, their values are copied into the code that uses them at compile
 * time, so changing one needs that code rebuilt.
 */
using UnityEngine;

public class Constants : MonoBehaviour {

	#region STATS
	

	//Monster
	public const float MONSTER_REACTION_SPEED_SLOWED_AMOUNT = 0.1f;
	
	//Gold
	public const float LOWER_GOLD_MULTIPLIER_FOR_FIGHT = 0.74f;
	
	public const float GOLD_AWARDED_PER_LEVEL_MULTIPLIER = 0.25f;
	
	public const float BASE_GOLD_AWARDED = 4.0f;
	
	//Leveling
	public const int BASE_XP_REQUIRED_TO_LEVEL = 10;
	public const float XP_LEVEL_MODIFIER = 0.75f;
	public const float LOWER_XP_MULTIPLIER_FOR_FIGHT = 0.75f;
	public const int BASE_FIGHTS_NEEDED_TO_LEVEL = 2;
	public const float XP_GRANTED_PER_LEVEL_PER_FIGHT_MULTIPLIER = 0.55f;
	public const float XP_MULTIPLIER_FOR_SKILL_LEVELLING = 3f;


	//Stat Points
	public const int BASE_STAT_POINTS = 40; //how many stat points you get at first
	public const int STAT_POINTS_EARNED_PER_LEVEL = 3;
	public const float STAT_POINTS_FROM_ITEMS_MULTIPLIER = 1f;
	
	//Monster Leveling Advantae
	public const float MONSTER_LEVELLING_ADVANTAGE_MULTIPLIER = 1.5f; //This multiplier is used to combat the fact that monsters get stronger based on the number of fights the user had to find them
	
	//VITALITY
	public const int BASE_HP = 200;
	
	//STRENGTH
	public const float BASE_DAMAGE = 10f;
	public const float LEVEL_DAMAGE_MODIFIER = 1.05f;
	
	//DEXTERITY
	public const float BASE_DODGE_CHANCE = 0.1f;
	public const float BASE_CRIT_CHANCE = 0.2f;
	public const float BASE_RESIST_CHANCE = 0.1f;
	public const float BASE_CRITICAL_STRIKE_MULTIPLIER = 2.0f;

	/// <summary>
	/// These two caps are fractions between 0 and 1, written the same way as the BASE_*_CHANCE
	/// values above.
	/// </summary>
	public const float LOWER_HIT_CAP = 0.05f;
	public const float UPPER_HIT_CAP = 0.95f;

	/// <summary>
	/// This is an int while the other stat multipliers here are floats, so arithmetic with it stays
	/// integer unless a float is mixed in.
	/// </summary>
	public const int VITALITY_HP_MULTIPLIER = 8;
	public const float DEXTERITY_CRIT_MULTIPLIER = 0.0025f;
	public const float DEXTERITY_ATTACK_RATING_EFFECT = 0.06f;
	public const float DEXTERITY_DEFENCE_RATING_EFFECT = 0.01f;
	public const float DEXTERITY_HIT_LEVEL_BENEFIT = 0.005f;
	
	
	public const float INTELLIGENCE_DAMAGE_MULTIPLIER = 3f;
	public const float INTELLIGENCE_RESIST_MULTIPLIER = 0.0015f;
	
	public const float STRENGTH_DAMAGE_MULTIPLIER = 3f;
	
	#endregion STATS
	
	/// <summary>
	/// Members take the values 0 to 3 in the order written, so reordering or inserting a member
	/// changes the integer behind every later one.
	/// </summary>
	public enum STAT {
		STRENGTH,
		WISDOM,
		DEXTERITY,
		VITALITY
	}
	
	/// <summary>
	/// ATTACK is 0 through ITEM at 3, by declaration order.
	/// </summary>
	public enum ACTIONS {
		ATTACK,
		DEFEND,
		SPECIAL_SKILL,
		ITEM
	}
	
	public const float SCREEN_FADE_IN_TIME = 0.15f;
	public const float SCREEN_FADE_OUT_TIME = 0.15f;
	
	public const float DIALOG_SEPARATION = 200f;
	
	public const int MAX_NUMBER_OF_FOUND_MONSTERS_ALLOWED = 20;
	
	/// <summary>
	/// Each key string matches its constant's name, except SERVER_SYNC_DELAY, whose value ends in
	/// _OFFSET; renaming a constant leaves its key text unchanged.
	/// </summary>
	public const string USER_PREF_USERNAME = "USER_PREF_USERNAME";
	public const string USER_PREF_PASSWORD = "USER_PREF_PASSWORD";
	public const string USER_PREF_ADS_REMOVED = "USER_PREF_ADS_REMOVED";
	public const string USER_PREF_SCANNER_TUTORIAL_SEEN = "USER_PREF_SCANNER_TUTORIAL_SEEN";
	public const string USER_PREF_SKILL_CAN_BE_BOUGHT_NOTIFICATION_DISPLAYED = "USER_PREF_SKILL_CAN_BE_BOUGHT_NOTIFICATION_DISPLAYED";
	public const string USER_PREF_MUSIC_VOLUME = "USER_PREF_MUSIC_VOLUME";
	public const string USER_PREF_SFX_VOLUME = "USER_PREF_SFX_VOLUME";
	public const string USER_PREF_GAME_MESSAGES_VERSION = "USER_PREF_GAME_MESSAGES_VERSION";
	public const string SERVER_SYNC_DELAY = "SERVER_SYNC_DELAY_OFFSET";
	
	
	//IAP
	public const string GOOGLE_IAP_KEY = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
	/// <summary>
	/// The five Android IDs and the five iOS IDs pair up item by item: remove-ads plus four gold
	/// packs, in the same order on both platforms.
	/// </summary>
	public const string androidRemoveAdsProductID = "remove_ads";
	public const string androidPurseOfGoldID = "purse_of_gold";
	public const string androidSackOfGoldID = "sack_of_gold";
	public const string androidChestOfGoldID = "chest_of_gold";
	public const string androidPileOfGoldID = "pile_of_gold";
	
	public const string iOSRemoveAdsProductID = "com.norlafen.barcodewars.removeads";
	public const string iOSPurseOfGoldID = "com.norlafen.barcodewars.purseofgold";
	public const string iOSSackOfGoldID = "com.norlafen.barcodewars.sackofgold";
	public const string iOSChestOfGoldID = "com.norlafen.barcodewars.chestofgold";
	public const string iOSPileOfGoldID = "com.norlafen.barcodewars.pileofgold";
	
	/// <summary>
	/// The save path points into Assets/Resources, and the read path names the same file relative
	/// to Resources without the .txt extension, the form Unity's Resources.Load expects.
	/// </summary>
	public const string VERSION_FILE_SAVE_PATH = "Assets/Resources/Misc/bundleVersionNumber.txt";
	public const string VERSION_FILE_READ_PATH = "Misc/bundleVersionNumber";
	


}
