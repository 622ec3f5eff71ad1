/*
 * Skill definition stored in Parse's BaseSkill class, holding a name, asset, element, cost, power
 * level, integer damage multipliers, a tick count and frequency, and physical and healing flags.
 * Properties pass straight through to the Parse data. GetInfoDisplayString turns element, power
 * and multipliers into a coloured two-line summary.
 */
using Parse;
using UnityEngine;

[ParseClassName("BaseSkill")]
public class ParseBaseSkill : ParseObject
{
	//Properties
	[ParseFieldName("skillName")]
	public string SkillName {
		get { return GetProperty<string>("SkillName"); }
		set { SetProperty<string>(value, "SkillName"); }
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
	
	[ParseFieldName("powerLevel")]
	public int PowerLevel 
	{
		get { return GetProperty<int>("PowerLevel"); }
		set { SetProperty<int>(value, "PowerLevel"); }
	}
	
	[ParseFieldName("baseMultiplier")]
	public int BaseMultiplier 
	{
		get { return GetProperty<int>("BaseMultiplier"); }
		set { SetProperty<int>(value, "BaseMultiplier"); }
	}
	
	[ParseFieldName("perLevelMultiplier")]
	public int PerLevelMultiplier
	{
		get { return GetProperty<int>("PerLevelMultiplier"); }
		set { SetProperty<int>(value, "PerLevelMultiplier"); }
	}
	
	[ParseFieldName("ticks")]
	public int Ticks
	{
		get { return GetProperty<int>("Ticks"); }
		set { SetProperty<int>(value, "Ticks"); }
	}
	
	[ParseFieldName("frequency")]
	public float Frequency {
		get { return GetProperty<float>("Frequency"); }
		set { SetProperty<float>(value, "Frequency"); }
	}
	
	[ParseFieldName("physical")]
	public bool Physical {
		get { return GetProperty<bool>("Physical"); }
		set { SetProperty<bool>(value, "Physical"); }
	}
	
	[ParseFieldName("healing")]
	public bool Healing {
		get { return GetProperty<bool>("Healing"); }
		set { SetProperty<bool>(value, "Healing"); }
	}
	
	public string GetInfoDisplayString()
	{
		// Bracketed hex colour tags, closed by [-], colour each value. For example, Element Fire,
		// PowerLevel 2, BaseMultiplier 120 and PerLevelMultiplier 10 show CLASS:Fire POWER:2, then
		// BASE:120% +10% PER SKILL LEVEL.
		return "CLASS:[00FF00]"+Element+"[-] POWER:[00FF00]"+PowerLevel+"[-]\n"+
			 "DAMAGE MULTIPLIERS:\nBASE:[00FF00]"+BaseMultiplier+"%[-] +[00FF00]"+PerLevelMultiplier+"%[-] PER SKILL LEVEL";
	}
}
