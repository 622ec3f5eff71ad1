/*
 * Barcode-linked monster stored as a Parse object, adding a barcode, a name, counters, three skill
 * pointers and an owner to the stats in ParseMob. Integer counters live in ObscuredInt fields that
 * start at -1 and load from the Parse data on first read, and setters write both the field and the
 * Parse data. UpdateXPAndLevel sends an XP grant to the grantMonsterXP cloud function, and
 * UpdateBarcodeCallback copies the returned monster onto this one. DisplayText formats the stats
 * for the UI.
 */
using Parse;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

[ParseClassName("BarcodeMonster")]
public class ParseBarcodeMonster : ParseMob
{
	//Properties
	[ParseFieldName("barcode")]
	public string Barcode {
		// The string is the C# property name, which the Parse SDK maps to the ParseFieldName key,
		// so renaming the property means changing both strings.
		get { return GetProperty<string>("Barcode"); }
		set { SetProperty<string>(value, "Barcode"); }
	}
	
	[ParseFieldName("monsterName")]
	public string MonsterName {
		get { return GetProperty<string>("MonsterName"); }
		set { SetProperty<string>(value, "MonsterName"); }
	}
	
	/// <summary>
	/// -1 means the value has not been loaded, so the getter reads the Parse value and keeps it. A
	/// stored -1 is read again from the Parse data on every access.
	/// </summary>
	private ObscuredInt scans = -1;
	[ParseFieldName("scans")]
	public int Scans {
		get {
			scans = scans==-1 ? GetProperty<int>("Scans") : scans;
			return scans;
		}
		set {	
			scans = value;
			SetProperty<int>(value, "Scans"); 
		}
	}
	
	private ObscuredInt powerLevel = -1;
	[ParseFieldName("powerLevel")]
	public int PowerLevel {
		get {
			powerLevel = powerLevel==-1 ? GetProperty<int>("PowerLevel") : powerLevel;
			return powerLevel;
		}
		set {
			powerLevel = value;
			SetProperty<int>(value, "PowerLevel"); 
		}
	}
	
	private ObscuredInt level = -1;
	[ParseFieldName("level")]
	public int Level {
		get {
			level = level==-1 ? GetProperty<int>("Level") : level;
			return level;
		}
		set {
			level = value;
			SetProperty<int>(value, "Level"); 
		}
	}	
	
	private ObscuredInt xp = -1;
	[ParseFieldName("XP")]
	public int XP {
		get {				
			xp = xp==-1 ? GetProperty<int>("XP") : xp;
			return xp;
		}
		set {
			xp = value;
			SetProperty<int>(value, "XP"); 
		}
	}
	
	private ObscuredInt fights = -1;
	[ParseFieldName("fights")]
	public int Fights {
		get {
			fights = fights==-1 ? GetProperty<int>("Fights") : fights;
			return fights;
		}
		set { 
			fights = value;
			SetProperty<int>(value, "Fights"); 
		}
	}
	
	private ObscuredInt wins = -1;
	[ParseFieldName("wins")]
	public int Wins {
		get {
			wins = wins==-1 ? GetProperty<int>("Wins") : wins;
			return wins;
		}
		set {
			wins = value;
			SetProperty<int>(value, "Wins"); 
		}
	}
	
	[ParseFieldName("skill1")]
	public ParseBaseSkill Skill1 {
		get { return GetProperty<ParseBaseSkill>("Skill1"); }
		set { SetProperty<ParseBaseSkill>(value, "Skill1"); }
	}
	
	[ParseFieldName("skill2")]
	public ParseBaseSkill Skill2 {
		get { return GetProperty<ParseBaseSkill>("Skill2"); }
		set { SetProperty<ParseBaseSkill>(value, "Skill2"); }
	}

	[ParseFieldName("skill3")]
	public ParseBaseSkill Skill3 {
		get { return GetProperty<ParseBaseSkill>("Skill3"); }
		set { SetProperty<ParseBaseSkill>(value, "Skill3"); }
	}
	
	[ParseFieldName("owningUser")]
	public ParseBarcodeWarsUser OwningUser {
		get { return GetProperty<ParseBarcodeWarsUser>("OwningUser"); }
		set { SetProperty<ParseBarcodeWarsUser>(value, "OwningUser"); }
	}
	
	public void UpdateXPAndLevel(int xpGrant, int monsterWon) 
	{	
		// Sends ObjectId, the grant and the win flag unchanged. The server's reply arrives later
		// in UpdateBarcodeCallback.
		ParseController.Instance.CallCloudFunction(
			"grantMonsterXP",
			new Dictionary<string, object>{
				{"monsterID", ObjectId},
				{"xpGrant", xpGrant},
				{"monsterWon", monsterWon}
			},
			UpdateBarcodeCallback);
	}
	
	public void UpdateBarcodeCallback(ParseObject po)
	{
		ParseBarcodeMonster parseBarcodeMonster = (ParseBarcodeMonster)po;
		
		// This comparison runs before the copies below because PowerLevel is overwritten there.
		// The dialog pairs the old MonsterName with the returned one.
		if(parseBarcodeMonster.PowerLevel != PowerLevel) {
			GameController.Instance.AddGameDialog("MONSTER POWER LEVEL UP!\n\n[00CC00]"+MonsterName+"[-] HAS RUN AWAY AND [00CC00]"+parseBarcodeMonster.MonsterName+"[-] HAS COME TO FIGHT FOR THIS BARCODE!","Images/monsters/"+parseBarcodeMonster.AssetName);
		}
		else if(parseBarcodeMonster.Level != Level) {
		}
		
		// Each value goes through its setter, so both the obscured field and the Parse data
		// change. Barcode, Scans, OwningUser and the bonus values are left as they were.
		AssetName = parseBarcodeMonster.AssetName;
		XP = parseBarcodeMonster.XP;
		Flying = parseBarcodeMonster.Flying;
		PowerLevel = parseBarcodeMonster.PowerLevel;
		Level = parseBarcodeMonster.Level;
		MonsterName = parseBarcodeMonster.MonsterName;
		Element = parseBarcodeMonster.Element;
		Skill1 = parseBarcodeMonster.Skill1;
		Skill2 = parseBarcodeMonster.Skill2;
		Skill3 = parseBarcodeMonster.Skill3;
		STR = parseBarcodeMonster.STR;
		DEX = parseBarcodeMonster.DEX;
		INT = parseBarcodeMonster.INT;
		VIT = parseBarcodeMonster.VIT;

		UnityEngine.Debug.Log("fights:" + parseBarcodeMonster.Fights + " wins:" + parseBarcodeMonster.Wins);

		Fights = parseBarcodeMonster.Fights;
		Wins = parseBarcodeMonster.Wins;
		
		// Cleared last, after every copied field is in place.
		ParseController.Instance.BlockGameFlag = false;
	}
	
	public string DisplayText()
	{
		// The sensei monster gets a fixed line instead of stats.
		if(this == ParseController.Instance.senseiMonster)
			return "Train with me if you must, barcode monsters are more rewarding though!";
		
		// Losses are Fights minus Wins, so Level 3, Fights 10 and Wins 7 show W/L 7/3. The XP part
		// shows current XP over Util.GetXPRequiredToLevel(Level).
		return "Level: [00FF00]"+Level+"[-]"+
			" POWER: [00FF00]"+PowerLevel+"[-]"+
			" CLASS: [00FF00]"+Element+"[-]\n"+
			"SCANS: [00FF00]"+Scans.KiloFormat()+"[-]"+
			" XP: [00FF00]"+XP.KiloFormat()+"/"+Util.GetXPRequiredToLevel(Level).KiloFormat()+"[-]"+
			" W/L [00FF00]"+Wins.KiloFormat()+"/"+(Fights-Wins).KiloFormat()+"[-]";
	}
}
