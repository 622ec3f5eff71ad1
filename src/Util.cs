using System.Collections;
using UnityEngine;

/// <summary>
/// Shared rules: the XP thresholds and fight rewards, the user prefs, the screen scale, barcode
/// checks and the level colours.
/// </summary>
public static class Util {

	/// <summary>
	/// The layout's reference screen width, which the scale multipliers compare against.
	/// </summary>
	private const float kReferenceScreenWidth = 640f;

	/// <summary>
	/// 10 at level 1; each next level adds the last threshold's 0.75 power, truncated, as the
	/// level-up loops in ParseUserSkill and ParseBarcodeWarsUser step it: 100 becomes 131.
	/// </summary>
	public static int GetXPRequiredToLevel(int level) {
		int xpRequired = Constants.BASE_XP_REQUIRED_TO_LEVEL;
		for (int l = 1; l < level; l++) {
			xpRequired += (int)Mathf.Pow(xpRequired, Constants.XP_LEVEL_MODIFIER);
		}
		return xpRequired;
	}

	/// <summary>
	/// The XP of all lower levels plus xp.
	/// </summary>
	public static int GetCumlativeXPBasedOnLevelAndXP(int level, int xp) {
		int total = xp;
		for (int l = 1; l < level; l++) {
			total += GetXPRequiredToLevel(l);
		}
		return total;
	}

	/// <summary>
	/// A win takes BASE_FIGHTS_NEEDED_TO_LEVEL fights at level 0, and each level adds
	/// XP_GRANTED_PER_LEVEL_PER_FIGHT_MULTIPLIER fights; at least 1 XP.
	/// </summary>
	public static int GetXPForFightWonAgainstLevel(int level) {
		float fightsNeeded = Constants.BASE_FIGHTS_NEEDED_TO_LEVEL + level * Constants.XP_GRANTED_PER_LEVEL_PER_FIGHT_MULTIPLIER;
		return Mathf.Max(1, (int)(GetXPRequiredToLevel(level) / fightsNeeded));
	}

	/// <summary>
	/// BASE_GOLD_AWARDED, raised by GOLD_AWARDED_PER_LEVEL_MULTIPLIER of it for each level.
	/// </summary>
	public static int GetGoldForFightWonAgainstLevel(int level) {
		return (int)(Constants.BASE_GOLD_AWARDED * (1 + level * Constants.GOLD_AWARDED_PER_LEVEL_MULTIPLIER));
	}

	public static int GetIntUserPref(string key) {
		return CryptoPlayerPrefs.GetInt(key, 0);
	}

	public static void SetIntUserPref(string key, int value) {
		CryptoPlayerPrefs.SetInt(key, value);
	}

	public static float GetScaleMultiplier() {
		return Screen.width / kReferenceScreenWidth;
	}

	public static Vector3 GetScreenSizeMultiplier(Vector3 originalScale) {
		return originalScale * GetScaleMultiplier();
	}

	/// <summary>
	/// The code when it is a GTIN-8, -12, -13 or -14 whose last digit is its check digit, else
	/// null. From the right, the digits before the check digit weigh 3, 1, 3, ...
	/// </summary>
	public static string IsValidGtin(string code) {
		if (code == null || (code.Length != 8 && code.Length != 12 && code.Length != 13 && code.Length != 14)) {
			return null;
		}
		int sum = 0;
		for (int i = 0; i < code.Length; i++) {
			if (code[i] < '0' || code[i] > '9') {
				return null;
			}
			if (i < code.Length - 1) {
				sum += (code[i] - '0') * ((code.Length - 1 - i) % 2 == 1 ? 3 : 1);
			}
		}
		return (10 - sum % 10) % 10 == code[code.Length - 1] - '0' ? code : null;
	}

	/// <summary>
	/// The level in an NGUI colour tag: red more than 2 levels above the user, green more than 2
	/// below, yellow between.
	/// </summary>
	public static string TrafficLightLevels(int monsterLevel, int userLevel) {
		string colour = monsterLevel - userLevel > 2 ? "FF0000" : userLevel - monsterLevel > 2 ? "00FF00" : "FFFF00";
		return "[" + colour + "]" + monsterLevel + "[-]";
	}

	public static IEnumerator DestroyDelayed(GameObject gameObject, float seconds) {
		yield return new WaitForSeconds(seconds);
		Object.Destroy(gameObject);
	}
}
