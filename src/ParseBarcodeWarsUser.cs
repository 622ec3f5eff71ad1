/*
 * Player account stored in Parse's _User class, holding currency, progress counters, a pointer to
 * the current hero, relations to found monsters and owned skills, and the platform. Integer values
 * use the same -1 lazy-load pattern as ParseMob, with setters writing both the obscured field and
 * the Parse data. UpdateXPAndLevel turns surplus XP into levels and stat points, then queues the
 * current user for saving.
 */
using Parse;

[ParseClassName("_User")]
public class ParseBarcodeWarsUser : ParseUser
{ 
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt gold = -1;
	[ParseFieldName("gold")]
	public int Gold {
		get {
			gold = (gold==-1) ? GetProperty<int>("Gold") : gold;
			return gold;
		}
		set { 
			gold = value;
			SetProperty<int>(value, "Gold"); 
		}
	}
	
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt gems = -1;
	[ParseFieldName("gems")]
	public int Gems {
		get {
			gems = (gems==-1) ? GetProperty<int>("Gems") : gems;
			return gems;
		}
		set { 
			gems = value;
			SetProperty<int>(value, "Gems"); 
		}
	}
	
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt xp = -1;
	[ParseFieldName("XP")]
	public int XP {
		get {
			xp = (xp==-1) ? GetProperty<int>("XP") : xp;
			return xp;
		}
		set { 
			xp = value;
			SetProperty<int>(value, "XP"); 
		}
	}
	
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt level = -1;
	[ParseFieldName("level")]
	public int Level {
		get { 
			level = (level==-1) ? GetProperty<int>("Level") : level;
			return level;
		}
		set { 
			level = value;
			SetProperty<int>(value, "Level"); 
		}
	}
	
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt fights = -1;
	[ParseFieldName("fights")]
	public int Fights {
		get { 
			fights = (fights==-1) ? GetProperty<int>("Fights") : fights;
			return fights;
		}
		set { 
			fights = value;
			SetProperty<int>(value, "Fights"); 
		}
	}
	
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt wins = -1;
	[ParseFieldName("wins")]
	public int Wins {
		get { 
			wins = (wins==-1) ? GetProperty<int>("Wins") : wins;
			return wins;
		}
		set { 
			wins = value;
			SetProperty<int>(value, "Wins"); 
		}
	}
	
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt statPointsEarned = -1;
	[ParseFieldName("statPointsEarned")]
	public int StatPointsEarned {
		get {
			statPointsEarned = (statPointsEarned==-1) ? GetProperty<int>("StatPointsEarned") : statPointsEarned;
			return statPointsEarned;
		}
		set { 
			statPointsEarned = value;
			SetProperty<int>(value, "StatPointsEarned"); 
		}
	}
	
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt sessions = -1;
	[ParseFieldName("sessions")]
	public int Sessions {
		get {
			sessions = (sessions==-1) ? GetProperty<int>("Sessions") : sessions;
			return sessions;
		}
		set { 
			sessions = value;
			SetProperty<int>(value, "Sessions"); 
		}
	}
	
	[ParseFieldName("currentUserHeroPointer")]
	public ParseUserHero CurrentUserHeroPointer {
		get { return GetProperty<ParseUserHero>("CurrentUserHeroPointer"); }
		set { SetProperty<ParseUserHero>(value, "CurrentUserHeroPointer"); }
	}
	
	[ParseFieldName("foundBarcodeMonsters")]
	public ParseRelation<ParseBarcodeMonster> FoundBarcodeMonsters {
		get { return GetRelationProperty<ParseBarcodeMonster>("FoundBarcodeMonsters"); }
	}

	[ParseFieldName("userSkills")]
	public ParseRelation<ParseUserSkill> UserSkills {
		get { return GetRelationProperty<ParseUserSkill>("UserSkills"); }
	}
	
	[ParseFieldName("platform")]
	public string Platform {
		get { return GetProperty<string>("Platform"); }
		set { SetProperty<string>(value, "Platform"); }
	}
	
	public void UpdateXPAndLevel() {		
		//Level up
		for(int xpRequired = Util.GetXPRequiredToLevel(Level); XP >= xpRequired; xpRequired += (int)UnityEngine.Mathf.Pow(xpRequired, Constants.XP_LEVEL_MODIFIER)) {
			XP -= xpRequired;
			Level = Level + 1;	
			StatPointsEarned += Constants.STAT_POINTS_EARNED_PER_LEVEL;
		}
        // Queues ParseController's currentUser, not necessarily this object, even when no level
        // was gained.
        ParseController.Instance.syncManager.AddObjectToSaveCache(ParseController.Instance.currentUser);
	}
}
