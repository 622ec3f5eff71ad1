/*
 * Pins the numeric rules of the game with fixed inputs and expected outputs: number formatting, XP
 * curves, rewards, barcode checks, combat formulas, progress bar clamping, the voxel mesh, and
 * which copy of a stashed save wins. The tests that need the engine build a Play first, which sets
 * up the host and seeds the random generator. Later tests play scripted command sequences through
 * the host and check the resulting screen text and live objects.
 */
using System.Linq;
using System.Reflection;
using Parse;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths the jobs rest on.</summary>
public class RuleTests
{
	[Fact]
	public void KiloAndCommaFormatAtTheirBoundaries()
	{
		// Values below 10,000 keep full comma digits. Larger values show three significant
		// figures, so 99999 rounds up to "100K" and 123999 becomes "123K". A negative float such
		// as -5.7 is cut toward zero to "-5".
		Assert.Equal("9,999", 9999.KiloFormat());
		Assert.Equal("10K", 10000.KiloFormat());
		Assert.Equal("12.3K", 12345.KiloFormat());
		Assert.Equal("100K", 99999.KiloFormat());
		Assert.Equal("123K", 123999.KiloFormat());
		Assert.Equal("1M", 1000000.KiloFormat());
		Assert.Equal("1.5M", 1500000.KiloFormat());
		Assert.Equal("250M", 250000000.KiloFormat());
		Assert.Equal("-5", (-5.7f).KiloFormat());
		Assert.Equal("1,234,567", 1234567.CommaFormat());
	}

	[Fact]
	public void XPThresholdsAgreeWithTheLevelUpLoops()
	{
		new Play();
		ParseBarcodeWarsUser user = new ParseBarcodeWarsUser { ObjectId = "user", Level = 1, XP = 0, StatPointsEarned = 43 };
		Play.Parse.currentUser = user;
		// Levels 1 to 5 need 10, 15, 22, 32 and 45 XP, so level 3 with 4 XP is 10 + 15 + 4 = 29
		// cumulative.
		Assert.Equal(new[] { 10, 15, 22, 32, 45 }, Enumerable.Range(1, 5).Select(Util.GetXPRequiredToLevel));
		Assert.Equal(10 + 15 + 4, Util.GetCumlativeXPBasedOnLevelAndXP(3, 4));
		user.XP = Util.GetCumlativeXPBasedOnLevelAndXP(25, 7);
		// Starting at level 1, the cumulative total is spent level by level down to 25 with 7
		// left. That is 24 level-ups, and at 3 stat points each they add 72 to the 43 already
		// earned.
		user.UpdateXPAndLevel();
		Assert.Equal(25, user.Level);
		Assert.Equal(7, user.XP);
		Assert.Equal(43 + 3 * 24, user.StatPointsEarned);
		ParseUserSkill skill = new ParseUserSkill { ObjectId = "skill", Level = 1, XP = Util.GetCumlativeXPBasedOnLevelAndXP(25, 7) };
		skill.UpdateXPAndLevel(40);
		Assert.Equal(25, skill.Level);
		Assert.Equal(7, skill.XP);
	}

	[Fact]
	public void ASkillStopsOneXPShortAtTheMaxLevel()
	{
		new Play();
		ParseUserSkill skill = new ParseUserSkill { ObjectId = "skill", Level = 1, XP = 1000 };
		// With a max level of 2, the 1000 XP lifts the skill to level 2 only. The rest is capped
		// at one below level 2's requirement, which is 14.
		skill.UpdateXPAndLevel(2);
		Assert.Equal(2, skill.Level);
		Assert.Equal(Util.GetXPRequiredToLevel(2) - 1, skill.XP);
	}

	[Fact]
	public void FightRewardsGrowWithTheMonstersLevel()
	{
		Assert.Equal(3, Util.GetXPForFightWonAgainstLevel(1));
		// The level 10 reward is two fifteenths of that level's XP requirement, using integer
		// division.
		Assert.Equal(Util.GetXPRequiredToLevel(10) * 2 / 15, Util.GetXPForFightWonAgainstLevel(10));
		Assert.Equal(5, Util.GetGoldForFightWonAgainstLevel(1));
		Assert.Equal(14, Util.GetGoldForFightWonAgainstLevel(10));
	}

	[Fact]
	public void GtinsNeedTheirLengthDigitsAndCheckDigit()
	{
		// Valid codes of 8, 12, 13 and 14 digits come back unchanged. A wrong check digit, a
		// letter, a length of 10 or 15, or null gives null.
		foreach (string valid in new[] { "96385074", "036000291452", "4006381333931", "00012345600012" }) Assert.Equal(valid, Util.IsValidGtin(valid));
		foreach (string invalid in new[] { "96385075", "4006381333932", "40063813339A1", "4006381333", "123456789012345", null }) Assert.Null(Util.IsValidGtin(invalid));
	}

	[Fact]
	public void TrafficLightsColourTheLevelByTheGap()
	{
		// A gap of three or more levels is coloured red when the first level is higher and green
		// when it is lower. Smaller gaps are yellow.
		Assert.Equal("[FF0000]4[-]", Util.TrafficLightLevels(4, 1));
		Assert.Equal("[FFFF00]3[-]", Util.TrafficLightLevels(3, 1));
		Assert.Equal("[FFFF00]1[-]", Util.TrafficLightLevels(1, 3));
		Assert.Equal("[00FF00]1[-]", Util.TrafficLightLevels(1, 4));
	}

	[Fact]
	public void CombatFormulasHoldTheHitChanceBetweenItsCaps()
	{
		ParseMob mob = new ParseMob { STR = 25, DEX = 40, INT = 100, VIT = 10, BonusPhysicalDamage = 0.2f, BonusMagicalDamage = 0 };
		// The hit chance is clamped between 0.05 and 0.95. At equal 50/50 stats and levels it is
		// 3/3.5. A ten-level gap, 11 against 1, takes off 0.05.
		Assert.Equal(0.05f, mob.HitChance(0, 50, 1, 1));
		Assert.Equal(0.95f, mob.HitChance(500, 1, 1, 1));
		Assert.Equal(3f / 3.5f, mob.HitChance(50, 50, 1, 1), 4);
		Assert.Equal(3f / 3.5f - 0.05f, mob.HitChance(50, 50, 1, 11), 4);
		Assert.Equal(0.3f, mob.CritChance(), 4);
		Assert.Equal(0.25f, mob.ResistChance(), 4);
		Assert.Equal(600, mob.HitPoints(5));
		// The factor 1.2 is 1 plus the mob's BonusPhysicalDamage of 0.2.
		float physical = (85 + Mathf.Pow(85, 1.05f)) * 1.2f;
		Assert.Equal(physical, mob.BasePhysicalEffect(), 2);
		Assert.Equal(physical * mob.HitChance(50, 50, 1, 1), mob.PhysicalDamage(50, 50, 1, 1), 2);
	}

	[Fact]
	public void ProgressBarClampsItsValues()
	{
		new Play();
		ProgressBar bar = Build.Add<ProgressBar>(new GameObject("ui"), "bar");
		// Before TotalValue is set, 150 is kept unclamped. Once the total is 100, the same value
		// is cut to 100, a drop below zero stops at 0, and two gains of 70 stop at 100.
		bar.StartingValue = 150;
		Assert.Equal(150, bar.CurrentValue);
		bar.TotalValue = 100;
		bar.StartingValue = 150;
		Assert.Equal(100, bar.CurrentValue);
		bar.CurrentValue -= 130;
		Assert.Equal(0, bar.CurrentValue);
		bar.CurrentValue += 70;
		bar.CurrentValue += 70;
		Assert.Equal(100, bar.CurrentValue);
	}

	[Fact]
	public void VoxelatorBuildsItsCountedVerticesAgainAfterCleanReset()
	{
		new Play();
		GameObject go = new GameObject("view");
		Voxelator v = Build.Add<Voxelator>(go, "voxelator");
		Texture2D image = (Texture2D)Resources.Load("Images/monsters/bat");
		v.SourceImage = image;
		v.Voxelate();
		// The count comes from a non-public method, read by reflection. The built edge mesh must
		// match it exactly for the bat image.
		int counted = (int)typeof(Voxelator).GetMethod("GetVertCountForImage", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
		Assert.Equal(4 * 8 * 6 + 28 * 12, counted);
		Assert.Equal(counted, v.EdgeMesh.GetComponent<MeshFilter>().mesh.vertices.Length);
		Assert.Equal(-v.FrontFace.GetComponent<MeshFilter>().mesh.vertices[0].z, v.BackFace.GetComponent<MeshFilter>().mesh.vertices[0].z);
		// CleanReset drops the image and empties the mesh. Voxelating again must rebuild the same
		// count, not add to leftover vertices.
		v.CleanReset();
		Assert.Null(v.SourceImage);
		Assert.Empty(v.EdgeMesh.GetComponent<MeshFilter>().mesh.vertices);
		v.SourceImage = image;
		v.Voxelate();
		Assert.Equal(counted, v.EdgeMesh.GetComponent<MeshFilter>().mesh.vertices.Length);
	}

	[Fact]
	public void ANewerStashWinsAndIsQueuedAnOlderOneIsDropped()
	{
		new Play();
		ParseSyncManager sync = Play.Parse.syncManager;
		ParseUserSkill skill = new ParseUserSkill { ObjectId = "skill", Level = 3, XP = 5, SkillName = "SLASH" };
		// The stash is stored under the object's ObjectId.
		sync.AddObjectToSaveCache(skill);
		ParseUserSkill older = new ParseUserSkill { ObjectId = "skill", Level = 2, XP = 50 };
		// The stashed level 3 beats the remote level 2 even though the remote has more XP, so it
		// is copied in and stays queued.
		sync.UpdateSkillFromCachedIfAvailable(older);
		Assert.Equal(3, older.Level);
		Assert.True(CryptoPlayerPrefs.HasKey("skill"));
		ParseUserSkill newer = new ParseUserSkill { ObjectId = "skill", Level = 4, XP = 0 };
		// A remote with a higher level keeps its own values, and the stash is deleted.
		sync.UpdateSkillFromCachedIfAvailable(newer);
		Assert.Equal(4, newer.Level);
		Assert.False(CryptoPlayerPrefs.HasKey("skill"));

		sync.AddObjectToSaveCache(new ParseUserHero { ObjectId = "hero", Fights = 1, UserSkill1 = new ParseUserSkill { ObjectId = "skill" } });
		ParseUserHero newerHero = new ParseUserHero { ObjectId = "hero", Fights = 2, UserSkill1 = new ParseUserSkill { ObjectId = "skill" } };
		// For heroes, the copy with more Fights wins.
		sync.UpdateHeroFromCachedIfAvailable(newerHero);
		Assert.Equal(2, newerHero.Fights);
		Assert.False(CryptoPlayerPrefs.HasKey("hero"));

		ParseBarcodeWarsUser user = new ParseBarcodeWarsUser { ObjectId = "user", Sessions = 5, Gold = 70 };
		sync.AddObjectToSaveCache(user);
		ParseBarcodeWarsUser remote = new ParseBarcodeWarsUser { ObjectId = "user", Sessions = 6, Gold = 10 };
		// For users, the copy with more Sessions wins, so the remote Gold of 10 survives over the
		// stashed 70.
		sync.UpdateUserFromCachedIfAvailable(remote);
		Assert.Equal(10, remote.Gold);
		Assert.False(CryptoPlayerPrefs.HasKey("user"));
	}

	[Fact]
	public void SkillsCoolDownAndTheGlobalCooldownOnlyLengthensShorterTimers()
	{
		// Taps past the intro pages into the first battle and waits for it to start.
		Play p = new Play().WithHero().Do("tap MonstersButton", "wait 1", "tap nextButton", "tap nextButton", "tap battleButton", "wait 3");
		Fighter hero = Play.Scene<BattleController>().player;
		Skill attack = hero.AttackSkill;
		hero.SpecialSkill1.TimeUntilOffCooldown = 0.4f;
		hero.SpecialSkill2.TimeUntilOffCooldown = 3.2f;
		p.Do("tap TriggerAttack");
		Assert.Equal(2, attack.CoolDown);
		// Triggering the attack starts its 2-second cooldown. SpecialSkill1's 0.4 is raised to 1,
		// while SpecialSkill2's 3.2 is left alone, less the time the host let pass after the tap.
		Assert.Equal(2 - GameHost.SettleTime, attack.TimeUntilOffCooldown, 2);
		Assert.Equal(1 - GameHost.SettleTime, hero.SpecialSkill1.TimeUntilOffCooldown, 2);
		Assert.Equal(3.2f - GameHost.SettleTime, hero.SpecialSkill2.TimeUntilOffCooldown, 2);
		Assert.Contains("button TriggerAttack (disabled)", p.Screen);
		p.Do("tap TriggerAttack");
		// Tapping while disabled does not restart the timer, which just keeps counting down.
		Assert.Equal(2 - 2 * GameHost.SettleTime, attack.TimeUntilOffCooldown, 2);
		p.Do("wait 1.1");
		// The trailing newline requires the button line without the "(disabled)" suffix.
		Assert.Contains("button TriggerAttack\n", p.Screen);
		Assert.False(hero.skillTriggered);
	}

	[Fact]
	public void LaunchOffersTheUpdateOrARetryWhenItCannotGoOn()
	{
		// A version file of 2 makes the client show the update message. Confirming opens the store
		// page and quits.
		Play p = new Play(Play.WebRoot(2, 1)).Do("wait 3");
		Assert.Contains("PLEASE UPDATE", p.Screen);
		p.Do("tap nextButton");
		Assert.Contains("opened URL: https://play.google.com/store/apps/details?id=", p.Screen);
		Assert.True(p.Host.Quit);

		p = new Play(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "no-such-server")).Do("wait 3");
		Assert.Contains("COULDN'T CONNECT TO GAME SERVER, RETRY?", p.Screen);
		// WWW_ROOT is pointed back at data/ before tapping yes, so the retry can reach the server
		// and go on to Login.
		System.Environment.SetEnvironmentVariable("WWW_ROOT", Engine.FindFolder("data"));
		p.Do("tap OnYesPress", "wait 2");
		Assert.StartsWith("== Login ==", p.Screen);
	}

	[Fact]
	public void ASenseiWinPaysEightyPercentXPAndHalfTheGold()
	{
		Play p = new Play().WithHero().Do("tap MonstersButton", "wait 1", "tap nextButton", "tap nextButton", "tap battleButton", "wait 3");
		// Setting the monster's HP to 0 ends the fight on the next frames.
		Play.Scene<BattleController>().monster.CurrentHP = 0;
		p.Do("wait 4");
		Assert.Contains("YOU WON!", p.Screen);
		// The level 1 rewards are 5 gold and 3 XP. Half of 5 is cut to 2, and 80% of 3 is cut to
		// 2. The floor of 1 would only matter for smaller rewards.
		Assert.Equal(System.Math.Max(1, (int)(Util.GetGoldForFightWonAgainstLevel(1) * 0.5f)), Play.User.Gold);
		Assert.Equal(System.Math.Max(1, (int)(Util.GetXPForFightWonAgainstLevel(1) * 0.8f)), Play.User.XP);
		Assert.False(Play.Scene<BattleOverController>().MonsterXPBar.gameObject.activeSelf);
		Assert.Contains("button RematchButton\n", p.Screen);
	}

	[Fact]
	public void TheServerPassingABarcodeToAStrongerMonsterIsAnnounced()
	{
		Play p = new Play().WithHero().Do("tap ScanButton", "wait 1", "tap nextButton", "tap nextButton").Scan("96385074");
		ParseBarcodeMonster monster = Play.Parse.currentMonster;
		string before = monster.MonsterName;
		// The update runs on the main thread, and the wait lets the screen catch up.
		Engine.OnMainThread(() => monster.UpdateXPAndLevel(15, 0));
		p.Do("wait 1");
		// 15 XP lifts the monster's level but not its PowerLevel, so nothing is announced.
		Assert.Equal(2, monster.Level);
		Assert.Equal(1, monster.PowerLevel);
		Assert.DoesNotContain("MONSTER POWER LEVEL UP!", p.Screen);
		Engine.OnMainThread(() => monster.UpdateXPAndLevel(200, 1));
		p.Do("wait 1");
		Assert.Equal(2, monster.PowerLevel);
		// The announcement names the old monster, then the new name the monster carries after the
		// power level rises.
		Assert.Contains("MONSTER POWER LEVEL UP!\n  \n  [00CC00]" + before + "[-] HAS RUN AWAY AND [00CC00]" + monster.MonsterName, p.Screen);
		Assert.Equal(2, monster.Fights);
		Assert.Equal(1, monster.Wins);
	}
}
