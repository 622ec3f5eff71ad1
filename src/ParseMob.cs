/*
 * Fighter stats stored in Parse's Mob class, which is the base of ParseBarcodeMonster, plus the
 * formulas that turn them into combat numbers. STR, DEX, VIT, INT and the four bonus floats sit in
 * obscured fields that start at -1, load from the Parse data on first read and are written through
 * on set. HitPoints, CritChance, HitChance and ResistChance combine these stats with Constants.
 * PhysicalDamage and MagicalDamage multiply a base effect by crit and hit chances.
 */
using Parse;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[ParseClassName("Mob")]
public class ParseMob : ParseObject
{
	private ObscuredInt str = -1;
	[ParseFieldName("STR")]
	public int STR {
		get {
			str = str==-1 ? GetProperty<int>("STR") : str;
			return str;
		}
		set {
			str = value;
			SetProperty<int>(value, "STR"); 
		}
	}
	
	private ObscuredInt dex = -1;
	[ParseFieldName("DEX")]
	public int DEX {
		get {
			dex = dex==-1 ? GetProperty<int>("DEX") : dex;
			return dex;
		}
		set {
			dex = value;
			SetProperty<int>(value, "DEX"); 
		}
	}
	
	private ObscuredInt vit = -1;
	[ParseFieldName("VIT")]
	public int VIT {
		get {
			vit = vit==-1 ? GetProperty<int>("VIT") : vit;
			return vit;
		}
		set {
			vit = value;
			SetProperty<int>(value, "VIT"); 
		}
	}
	
	/// <summary>
	/// The backing field is named intelligence, but the SDK string stays INT, matching the property
	/// name.
	/// </summary>
	private ObscuredInt intelligence = -1;
	[ParseFieldName("INT")]
	public int INT {
		get {
			intelligence = intelligence==-1 ? GetProperty<int>("INT") : intelligence;
			return intelligence;
		}
		set {
			intelligence = value;
			SetProperty<int>(value, "INT"); 
		}
	}
		
	[ParseFieldName("assetName")]
	public string AssetName {
		get { return GetProperty<string>("AssetName"); }
		set { SetProperty<string>(value, "AssetName"); }
	}
	
	[ParseFieldName("element")]
	public string Element {
		get { return GetProperty<string>("Element"); }
		set { SetProperty<string>(value, "Element"); }
	}
	
	/// <summary>
	/// Uses the same -1 marker as the ints, compared as a float.
	/// </summary>
	private ObscuredFloat bonusXP = -1;
	[ParseFieldName("bonusXP")]
	public float BonusXP {
		get {
			bonusXP = bonusXP==-1 ? GetProperty<float>("BonusXP") : bonusXP;
			return bonusXP;
		}
		set {
			bonusXP = value;
			SetProperty<float>(value, "BonusXP"); 
		}
	}
	
	private ObscuredFloat bonusGold = -1;
	[ParseFieldName("bonusGold")]
	public float BonusGold {
		get {
			bonusGold = bonusGold==-1 ? GetProperty<float>("BonusGold") : bonusGold;
			return bonusGold;
		}
		set {
			bonusGold = value;
			SetProperty<float>(value, "BonusGold"); 
		}
	}
	
	private ObscuredFloat bonusMagicalDamage = -1;
	[ParseFieldName("bonusMagicalDamage")]
	public float BonusMagicalDamage {
		get {
			bonusMagicalDamage = bonusMagicalDamage==-1 ? GetProperty<float>("BonusMagicalDamage") : bonusMagicalDamage;
			return bonusMagicalDamage;
		}
		set {
			bonusMagicalDamage = value;
			SetProperty<float>(value, "BonusMagicalDamage"); 
		}
	}
	
	private ObscuredFloat bonusPhysicalDamage = -1;
	[ParseFieldName("bonusPhysicalDamage")]
	public float BonusPhysicalDamage {
		get {
			bonusPhysicalDamage = bonusPhysicalDamage==-1 ? GetProperty<float>("BonusPhysicalDamage") : bonusPhysicalDamage;
			return bonusPhysicalDamage;
		}
		set {
			bonusPhysicalDamage = value;
			SetProperty<float>(value, "BonusPhysicalDamage"); 
		}
	}
	
	[ParseFieldName("flying")]
	public bool Flying {
		get { return GetProperty<bool>("Flying"); }
		set { SetProperty<bool>(value, "Flying"); }
	}
	
	public int HitPoints(int level) {
		// HP is linear in both VIT and level, then truncated toward zero by the cast. At level 0
		// the result is BASE_HP alone.
		float hp = Constants.BASE_HP + VIT*Constants.VITALITY_HP_MULTIPLIER*level;
		return (int)hp;
	}
	
	public float CritChance() {
		float chance = Constants.BASE_CRIT_CHANCE + DEX*Constants.DEXTERITY_CRIT_MULTIPLIER;
		return chance;
	}
	
	public float HitChance(int attackerDEX, int defenderDEX, int attackerLevel, int defenderLevel) {
		float attackerTerm = attackerDEX*Constants.DEXTERITY_ATTACK_RATING_EFFECT;
		float defenderTerm = defenderDEX*Constants.DEXTERITY_DEFENCE_RATING_EFFECT;
		// This is the attacker's share of both ratings, so terms of 30 and 10 give 0.75. When both
		// terms are 0 the division gives NaN.
		float dexTerm = (attackerTerm/(attackerTerm+defenderTerm));
		// Each level the defender is above the attacker subtracts DEXTERITY_HIT_LEVEL_BENEFIT, and
		// each level below adds it. The result is then clamped between LOWER_HIT_CAP and
		// UPPER_HIT_CAP.
		float finalTerm = dexTerm - (defenderLevel-attackerLevel)*Constants.DEXTERITY_HIT_LEVEL_BENEFIT;
		
		float hitChance = Mathf.Min(Constants.UPPER_HIT_CAP, Mathf.Max(Constants.LOWER_HIT_CAP, finalTerm));
		return hitChance;
	}
	
	public float ResistChance() {
		float chance = Constants.BASE_RESIST_CHANCE + INT*Constants.INTELLIGENCE_RESIST_MULTIPLIER; //25% resist chance white out a INT=100 
		return chance;
	}
	
	public float BasePhysicalEffect() {
		float baseDamage = Constants.BASE_DAMAGE + Constants.STRENGTH_DAMAGE_MULTIPLIER*STR; //Normalized around STR=25
		// Adds the base raised to LEVEL_DAMAGE_MODIFIER, then scales by 1+BonusPhysicalDamage.
		// With a base of 10, a modifier of 0.5 and a bonus of 0.2, 10 plus 3.16 gives 13.16, and
		// times 1.2 gives about 15.8.
		baseDamage += Mathf.Pow(baseDamage, Constants.LEVEL_DAMAGE_MODIFIER);
		baseDamage *= (1+BonusPhysicalDamage);		
		return baseDamage;
	}
	
	public float BaseMagicalEffect() {
		float baseDamage = Constants.BASE_DAMAGE + Constants.INTELLIGENCE_DAMAGE_MULTIPLIER*INT; //Normalized around INT=25
		// Same shape as BasePhysicalEffect, driven by INT and BonusMagicalDamage.
		baseDamage += Mathf.Pow(baseDamage, Constants.LEVEL_DAMAGE_MODIFIER);
		baseDamage *= (1+BonusMagicalDamage);		
		return baseDamage;
	}
	
	public float PhysicalDamage(int attackerDEX, int defenderDEX, int attackerLevel, int defenderLevel) {
		float PhysicalDamage = BasePhysicalEffect();		
		// The base effect is split into a crit-weighted share and a non-crit share, each scaled by
		// HitChance. CritChance and HitChance are each evaluated twice with the same inputs.
		float calculateDamage = (PhysicalDamage*CritChance()*HitChance(attackerDEX, defenderDEX, attackerLevel, defenderLevel))
		+(PhysicalDamage*(1-CritChance())*HitChance(attackerDEX, defenderDEX, attackerLevel, defenderLevel));
		return calculateDamage;
	}
	
	public float MagicalDamage(int attackerDEX, int defenderDEX, int attackerLevel, int defenderLevel) {
		float spellDamage = BaseMagicalEffect();
		float calculateDamage = (spellDamage*CritChance()*HitChance(attackerDEX, defenderDEX, attackerLevel, defenderLevel))
		+(spellDamage*(1-CritChance())*HitChance(attackerDEX, defenderDEX, attackerLevel, defenderLevel));
		return calculateDamage;
	}

}
