/*
 * Hero template stored in Parse's BaseHero class, holding a story, name, asset, element, gold
 * cost, the four base stats and fractional bonuses. Each property reads and writes the Parse data
 * directly on every access, with no ObscuredInt fields and no -1 marker.
 */
using Parse;

[ParseClassName("BaseHero")]
public class ParseBaseHero : ParseObject
{			
	//Properties
	[ParseFieldName("story")]
	public string Story {
		// The string argument is the C# property name, which the SDK maps to the lower-case key in
		// ParseFieldName.
		get { return GetProperty<string>("Story"); }
		set { SetProperty<string>(value, "Story"); }
	}
	
	[ParseFieldName("heroName")]
	public string HeroName {
		get { return GetProperty<string>("HeroName"); }
		set { SetProperty<string>(value, "HeroName"); }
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
	
	[ParseFieldName("goldCost")]
	public int GoldCost {
		get { return GetProperty<int>("GoldCost"); }
		set { SetProperty<int>(value, "GoldCost"); }
	}
	
	[ParseFieldName("STR")]
	public int STR {
		get { return GetProperty<int>("STR"); }
		set { SetProperty<int>(value, "STR"); }
	}
	
	[ParseFieldName("DEX")]
	public int DEX {
		get { return GetProperty<int>("DEX"); }
		set { SetProperty<int>(value, "DEX"); }
	}
	
	[ParseFieldName("INT")]
	public int INT {
		get { return GetProperty<int>("INT"); }
		set { SetProperty<int>(value, "INT"); }
	}
	
	[ParseFieldName("VIT")]
	public int VIT {
		get { return GetProperty<int>("VIT"); }
		set { SetProperty<int>(value, "VIT"); }
	}
	
	[ParseFieldName("bonusXP")]
	public float BonusXP {
		get { return GetProperty<float>("BonusXP"); }
		set { SetProperty<float>(value, "BonusXP"); }
	}
	
	[ParseFieldName("bonusGold")]
	public float BonusGold {
		get { return GetProperty<float>("BonusGold"); }
		set { SetProperty<float>(value, "BonusGold"); }
	}
	
	[ParseFieldName("bonusPhysicalDamage")]
	public float BonusPhysicalDamage {
		get { return GetProperty<float>("BonusPhysicalDamage"); }
		set { SetProperty<float>(value, "BonusPhysicalDamage"); }
	}

	[ParseFieldName("bonusMagicalDamage")]
	public float BonusMagicalDamage {
		get { return GetProperty<float>("BonusMagicalDamage"); }
		set { SetProperty<float>(value, "BonusMagicalDamage"); }
	}
}
