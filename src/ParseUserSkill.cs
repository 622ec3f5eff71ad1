/*
 * Stores a hero skill as a Parse object of class "UserSkill", with its level and XP progression
 * and its display text. CommonInit gives a new skill its defaults. UpdateXPAndLevel turns banked
 * XP into levels and queues the skill with the sync manager for saving. The effect figures are not
 * stored: they are computed from the hero held as current in ParseController, scaled by the
 * skill's level-based multiplier.
 */
using Parse;
using UnityEngine;

[ParseClassName("UserSkill")]
public class ParseUserSkill : ParseObject
{
    [ParseFieldName("skillName")]
    public string SkillName
    {
        get
        {
            return GetProperty<string>("SkillName");
        }
        set
        {
            SetProperty<string>(value, "SkillName");
        }
    }

    [ParseFieldName("assetName")]
    public string AssetName
    {
        get
        {
            return GetProperty<string>("AssetName");
        }
        set
        {
            SetProperty<string>(value, "AssetName");
        }
    }

    [ParseFieldName("element")]
    public string Element 
    {
        get
        {
            return GetProperty<string>("Element");
        }
        set
        {
            SetProperty<string>(value, "Element");
        }
    }

    [ParseFieldName("powerLevel")]
    public int PowerLevel 
    {
        get
        {
            return GetProperty<int>("PowerLevel");
        }
        set
        {
            SetProperty<int>(value, "PowerLevel");
        }
    }

    [ParseFieldName("baseMultiplier")]
    public int BaseMultiplier 
    {
        get
        {
            return GetProperty<int>("BaseMultiplier");
        }
        set
        {
            SetProperty<int>(value, "BaseMultiplier");
        }
    }

    [ParseFieldName("perLevelMultiplier")]
    public int PerLevelMultiplier 
    {
        get
        {
            return GetProperty<int>("PerLevelMultiplier");
        }
        set
        {
            SetProperty<int>(value, "PerLevelMultiplier");
        }
    }

    [ParseFieldName("ticks")]
    public int Ticks 
    {
        get
        {
            return GetProperty<int>("Ticks");
        }
        set
        {
            SetProperty<int>(value, "Ticks");
        }
    }

    [ParseFieldName("level")]
    public int Level 
    {
        get
        {
            return GetProperty<int>("Level");
        }
        set
        {
            SetProperty<int>(value, "Level");
        }
    }

    [ParseFieldName("XP")]
    public int XP 
    {
        get
        {
            return GetProperty<int>("XP");
        }
        set
        {
            SetProperty<int>(value, "XP");
        }
    }

    [ParseFieldName("frequency")]
    public float Frequency 
    {
        get
        {
            return GetProperty<float>("Frequency");
        }
        set
        {
            SetProperty<float>(value, "Frequency");
        }
    }

    [ParseFieldName("physical")]
    public bool Physical 
    {
        get
        {
            return GetProperty<bool>("Physical");
        }
        set
        {
            SetProperty<bool>(value, "Physical");
        }
    }

    [ParseFieldName("healing")]
     public bool Healing 
    {
        get
        {
            return GetProperty<bool>("Healing");
        }
        set
        {
            SetProperty<bool>(value, "Healing");
        }
    }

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

    /// <summary>
    /// Sets defaults: level 1, a physical FIGHTER skill with one tick and a multiplier of exactly
    /// 1.0 (100 base, 0 per level). XP is not set here.
    /// </summary>
    public void CommonInit()
    {
        Level = 1;
        PowerLevel = 1;
        Physical = true;
        Ticks = 1;
        Frequency = 0f;
        Element = "FIGHTER";
        PerLevelMultiplier = 0;
        BaseMultiplier = 100;
    }
     
    /// <summary>
    /// Converts surplus XP into levels until XP is below the next threshold. At maxLevel, XP is
    /// clamped to one below the threshold, which also ends the loop.
    /// </summary>
    public void UpdateXPAndLevel(int maxLevel)
    {
        int xpRequired = Util.GetXPRequiredToLevel(Level);
        while(XP >= xpRequired)
        {
            if(Level == maxLevel)
                XP = xpRequired - 1;
            else
            {
                XP -= xpRequired;
                Level++;
                // The next threshold grows from the previous one instead of calling Util again.
                // With 100 required, 250 XP and a modifier of 0.5: XP becomes 150 at level 2 with
                // 110 required, then 40 at level 3, where the loop stops.
                xpRequired += (int) (Mathf.Pow(xpRequired,Constants.XP_LEVEL_MODIFIER));
            }
        }
        // Queued even when no level was gained, so any XP added by the caller is saved too.
        ParseController.Instance.syncManager.AddObjectToSaveCache(this);
    }

    public string GetInfoDisplayString()
    {
        return "POWER:[00FF00]" + PowerLevel +"[-] CLASS:[00FF00]"+ Element + (Physical? " PHYSICAL[-]\n" : " MAGIC[-]\n")
            + "LEVEL:[00FF00]" + Level + "[-] XP:[00FF00]" + XP.KiloFormat() + "/" + Util.GetXPRequiredToLevel(Level).KiloFormat() 
            + "[-]\n" + GetEffectInfoString() + " COOLDOWN:[00FF00]" + GetCooldown() + "s[-]";
    }

    /// <summary>
    /// Cooldown in seconds is one plus the power level, so power 3 gives 4s.
    /// </summary>
    public float GetCooldown()
    {
        return 1 + (1 * PowerLevel);
    }

    /// <summary>
    /// The multipliers are stored as whole percentages and summed before dividing by 100. Base 100,
    /// per-level 10 and level 3 give 130/100 = 1.3.
    /// </summary>
    public float GetSkillMultiplier()
    {
        return ((BaseMultiplier + (PerLevelMultiplier * Level))/100f);
    }

    /// <summary>
    /// Scales the current hero's physical or magical damage by this skill's multiplier, depending
    /// on the Physical flag.
    /// </summary>
    float GetAverageSkillDamage()
    {
        float average;
        ParseUserHero hero = ParseController.Instance.currentUserHero;
        if(Physical)
        {
            average = (hero.HeroPhysicalDamage() * GetSkillMultiplier());
        } else {
            average = (hero.HeroMagicalDamage() * GetSkillMultiplier());
        }
        return average;
    }
    /// <summary>
    /// Same as the damage version but based on BasePhysicalEffect or BaseMagicalEffect.
    /// </summary>
    float GetAverageSkillHealing()
    {
        float average;
        ParseUserHero hero = ParseController.Instance.currentUserHero;
        if(Physical)
        {
            average = (hero.BasePhysicalEffect() * GetSkillMultiplier());
        } else {
            average = (hero.BaseMagicalEffect() * GetSkillMultiplier());
        }
        return average;
    }

    public string GetShortEffectInfoString()
    {
        string effectString = string.Empty;
        if(Healing)
            effectString += "HEAL:[00FF00]+";
        else
            effectString += "DMG:[00FF00]";
        // The float average is truncated to an int before KiloFormat, so fractions are dropped.
        effectString += ((int) (Healing ? GetAverageSkillHealing() : GetAverageSkillDamage())).KiloFormat() + "[-]";
        return effectString;
    }

    /// <summary>
    /// Identical to GetShortEffectInfoString except for the longer "DAMAGE" label.
    /// </summary>
    public string GetEffectInfoString()
    {
        string effectString = string.Empty;
        if(Healing)
            effectString += "HEAL:[00FF00]+";
        else
            effectString += "DAMAGE:[00FF00]";
        effectString += ((int) (Healing ? GetAverageSkillHealing() : GetAverageSkillDamage())).KiloFormat() + "[-]";
        return effectString;
    }
}
