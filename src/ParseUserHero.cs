/*
 * Models a user's hero as a Parse object of class "UserHero" and builds the colour-tagged stat
 * text shown for it. Each property reads and writes the object's fields through GetProperty and
 * SetProperty. Fights and wins are also cached in obscured integers. The combat figures pair the
 * hero's stats with the current user's level and with ParseController's current monster. When no
 * monster is selected, the opponent's DEX and level are estimated from the user's level, and the
 * hit and dodge strings are marked with "~".
 */
using Parse;

[ParseClassName("UserHero")]
public class ParseUserHero : ParseMob
{
    [ParseFieldName("userId")]
    public ParseBarcodeWarsUser UserId
    {
        get
        {
            return GetProperty<ParseBarcodeWarsUser>("UserId");
        }
        set
        {
            SetProperty<ParseBarcodeWarsUser>(value, "UserId");
        }
    }

    [ParseFieldName("userSkill1")]
    public ParseUserSkill UserSkill1
    {
        get
        {
            return GetProperty<ParseUserSkill>("UserSkill1");
        }
        set
        {
            SetProperty<ParseUserSkill>(value, "UserSkill1");
        }
    }

    [ParseFieldName("userSkill2")]
    public ParseUserSkill UserSkill2
    {
        get
        {
            return GetProperty<ParseUserSkill>("UserSkill2");
        }
        set
        {
            SetProperty<ParseUserSkill>(value, "UserSkill2");
        }
    }

    [ParseFieldName("userSkill3")]
    public ParseUserSkill UserSkill3
    {
        get
        {
            return GetProperty<ParseUserSkill>("UserSkill3");
        }
        set
        {
            SetProperty<ParseUserSkill>(value, "UserSkill3");
        }
    }

    [ParseFieldName("heroName")]
    public string HeroName
    {
        get
        {
            return GetProperty<string>("HeroName");
        }
        set
        {
            SetProperty<string>(value, "HeroName");
        }
    }

    /// <summary>
    /// -1 means "not loaded yet": the first read of Fights copies the stored value in, and later
    /// reads skip GetProperty.
    /// </summary>
    CodeStage.AntiCheat.ObscuredTypes.ObscuredInt fights = -1;
    [ParseFieldName("fights")]
    public int Fights
    {
        get
        {
            // For example, if the stored value is 12, the first read sets fights to 12 and returns
            // it, and later reads return the cache. If the stored value is itself -1, it is
            // fetched again on every read.
            fights = fights == -1 ? GetProperty<int>("Fights") : (int) fights;
            return fights;
        }
        set
        {
            // Both the cache and the Parse field are written, so a later read does not load the
            // field again.
            fights = value;
            SetProperty<int>(value, "Fights");
        }
    }

    /// <summary>
    /// Same lazy-cache scheme as fights, with -1 as the unloaded marker.
    /// </summary>
    CodeStage.AntiCheat.ObscuredTypes.ObscuredInt wins = -1;
    [ParseFieldName("wins")]
    public int Wins
    {
        get
        {
            wins = wins == -1 ? GetProperty<int>("Wins") : (int) wins;
            return wins;
        }
        set
        {
            wins = value;
            SetProperty<int>(value, "Wins");
        }
    }

    /// <summary>
    /// Points earned by the user, less those spent on the four stats. For example, 40 earned with
    /// STR 10, DEX 10, INT 8 and VIT 7 leaves 5.
    /// </summary>
    public int UnassignedStatPoints()
    {
        return ParseController.Instance.currentUser.StatPointsEarned - STR - DEX - INT - VIT;
    }

    /// <summary>
    /// Returns the chance that the hero is missed, with the hero as defender: one minus HitChance
    /// when the monster or the estimate attacks.
    /// </summary>
    float CalcDisplayDodgeChance(ParseBarcodeMonster monster)
    {
        int attackerDex;
        int attackerLevel;
        if (monster != null)
        {
            attackerDex = monster.DEX;
            attackerLevel = monster.Level;
        }
        else
        {
            // With no monster, the attacker's DEX is the user's total stat points split evenly
            // over four stats, using integer division. With a base of 20 and 5 points per level,
            // level 4 gives (20+20)/4 = 10.
            attackerDex = (Constants.BASE_STAT_POINTS + (Constants.STAT_POINTS_EARNED_PER_LEVEL * ParseController.Instance.currentUser.Level))/4;
            attackerLevel = ParseController.Instance.currentUser.Level;
        }
        float hitChance = HitChance(attackerDex, DEX, attackerLevel, ParseController.Instance.currentUser.Level);
        float dodgeChance =  1 - hitChance;
        return dodgeChance;
    }

    /// <summary>
    /// Mirror of the dodge calculation with the hero attacking, so the hero's DEX and the user's
    /// level come first in the HitChance call.
    /// </summary>
    float CalcDisplayHitChance(ParseBarcodeMonster monster)
    {        
        int defenderDex;
        int defenderLevel;
        if(monster != null)
        {
            defenderDex = monster.DEX;
            defenderLevel = monster.Level;
        } else {
            defenderDex = (Constants.BASE_STAT_POINTS + (Constants.STAT_POINTS_EARNED_PER_LEVEL * ParseController.Instance.currentUser.Level))/4;
            defenderLevel = ParseController.Instance.currentUser.Level;
        }
        float hitChance = HitChance(DEX, defenderDex, ParseController.Instance.currentUser.Level, defenderLevel);
        return hitChance;
    }

    string HitChanceDisplayString(ParseBarcodeMonster monster)
    {
        float hitChance = CalcDisplayHitChance(monster);
        // A selected monster gives an exact figure against it by name. With no monster, the text
        // starts with "~" because it is an estimate at the user's level. "[-]" closes the colour
        // tag opened by the caller's text.
        if(monster != null)
        {
            return (100*hitChance).ToString("F2") + "%[-] vs. " + monster.MonsterName;
        } else {
            return "~" + (100*hitChance).ToString("F2") + "%[-] @ LVL " + ParseController.Instance.currentUser.Level;
        }
    }

    string DodgeChanceDisplayString(ParseBarcodeMonster monster)
    {
        float dodgeChance = CalcDisplayDodgeChance(monster);
        if(monster != null)
        {
            return (100*dodgeChance).ToString("F2") + "%[-] vs. " + monster.MonsterName;
        } else {
            return "~" + (100*dodgeChance).ToString("F2") + "%[-] @ LVL " + ParseController.Instance.currentUser.Level;
        }
    }

    /// <summary>
    /// Losses are shown as Fights minus Wins. Both properties go through their cached getters.
    /// </summary>
    public string UserHeroStatsString()
    {
        return "CLASS:[00FF00]" + Element + "[-] W/L [00FF00]"
            + (Wins).KiloFormat() + "/" + (Fights - Wins).KiloFormat()
            + "[-]\nHP:[00FF00]" + (HitPoints(ParseController.Instance.currentUser.Level)).KiloFormat()
            + "[-] PDMG:[00FF00]" + (HeroPhysicalDamage()).KiloFormat()
            + "[-] MDMG:[00FF00]" + (HeroMagicalDamage()).KiloFormat() + "[-]\n"
            + BonusStatsString();
    }

    public string BaseHeroStatsString()
    {
        return "CLASS:[00FF00]" + Element
            + "[-]\nSTR:[00FF00]" + STR
            + "[-] DEX:[00FF00]" + DEX
            + "[-] INT:[00FF00]" + INT
            + "[-] VIT:[00FF00]" + VIT + "[-]\n"
            + BonusStatsString();
    }

    public string UserHeroDerivedStatsString()
    {
        ParseBarcodeMonster monster = ParseController.Instance.currentMonster;
        return "HP:[00FF00]" + (HitPoints(ParseController.Instance.currentUser.Level)).KiloFormat()
            + "[-] PDMG:[00FF00]" + (HeroPhysicalDamage()).KiloFormat()
            + "[-] MDMG:[00FF00]" + (HeroMagicalDamage()).KiloFormat()
            + "[-]\nCRIT:[00FF00]" + (100*CritChance()).ToString("F2") + "%[-] HIT:[00FF00]" + HitChanceDisplayString(monster)
            + "\nDODGE:[00FF00]" + DodgeChanceDisplayString(monster)
            + " RESIST:[00FF00]" + (100*ResistChance()).ToString("F2") + "%[-]";
    }

    public string HomeScreenStats()
    {
        return "[00FF00]" + Element + "[-] DMG(PHYS/MAG):[00FF00]" + (HeroPhysicalDamage()).KiloFormat() + "/" + (HeroMagicalDamage()).KiloFormat() + "[-]";
    }

    /// <summary>
    /// Damage for the display, against the current monster or, if there is none, against an
    /// opponent of the user's own level.
    /// </summary>
    public int HeroPhysicalDamage()
    {
        ParseBarcodeWarsUser attacker = ParseController.Instance.currentUser;
        ParseBarcodeMonster defender = ParseController.Instance.currentMonster;
        int attackerDex = DEX;
        // This fallback differs from the hit and dodge estimate. It also multiplies by
        // STAT_POINTS_FROM_ITEMS_MULTIPLIER and divides as a float before truncating, so the same
        // level can give a different estimated DEX.
        int defenderDex = defender == null ? (int) ((Constants.BASE_STAT_POINTS + (attacker.Level * Constants.STAT_POINTS_EARNED_PER_LEVEL * Constants.STAT_POINTS_FROM_ITEMS_MULTIPLIER)) / 4f) : defender.DEX;
        int attackerLevel = attacker.Level;
        int defenderLevel = defender == null ? attacker.Level : defender.Level;
        return (int) PhysicalDamage(attackerDex, defenderDex, attackerLevel, defenderLevel);
    }
    
    /// <summary>
    /// Builds its arguments exactly as HeroPhysicalDamage does and passes them to MagicalDamage.
    /// </summary>
    public int HeroMagicalDamage()
    {
        ParseBarcodeWarsUser attacker = ParseController.Instance.currentUser;
        ParseBarcodeMonster defender = ParseController.Instance.currentMonster;
        int attackerDex = DEX;
        int defenderDex = defender == null ? (int) ((Constants.BASE_STAT_POINTS + (attacker.Level * Constants.STAT_POINTS_EARNED_PER_LEVEL * Constants.STAT_POINTS_FROM_ITEMS_MULTIPLIER)) / 4f) : defender.DEX;
        int attackerLevel = attacker.Level;
        int defenderLevel = defender == null ? attacker.Level : defender.Level;
        return (int) MagicalDamage(attackerDex, defenderDex, attackerLevel, defenderLevel);
    }

    /// <summary>
    /// Each positive bonus fraction is shown as a percentage, so 0.15 becomes "+15%". Zero or
    /// negative bonuses are left out.
    /// </summary>
    private string BonusStatsString()
    {
        string bonusStr = string.Empty;
        if(BonusXP > 0f)
            bonusStr += "XP:[00FF00]+" + (BonusXP*100) + "%[-] ";
        if(BonusGold > 0f)
            bonusStr += "GOLD:[00FF00]+" + (BonusGold*100) + "%[-] ";
        if(BonusMagicalDamage > 0f)
            bonusStr += "MDMG:[00FF00]+" + (BonusMagicalDamage*100) + "%[-] ";
        if(BonusPhysicalDamage > 0f)
            bonusStr += "PDMG:[00FF00]+" + (BonusPhysicalDamage*100) + "%[-]";
        // If no bonus is positive, the string is still empty, and a fixed label replaces it so the
        // line is not blank.
        if(bonusStr == string.Empty)
            return "NO BONUS";
        else
            return bonusStr;
    }
}
