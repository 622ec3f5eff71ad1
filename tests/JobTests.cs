/*
 * Plays the game through a scripted driver and checks each job end to end. Each test builds a
 * Play, sends it text commands such as "tap", "type", "slide", "wait", "key", "restart" and
 * "load", and then asserts on several things: the rendered screen text, the client state in
 * Play.User and Play.Parse, rows read back from the server with Play.Server, and keys in
 * CryptoPlayerPrefs. AtHeroes, AtScanner and InBattle chain the usual navigation, so a test starts
 * on the screen it checks. UserWithMissingHero seeds a login whose hero cannot be fetched. Ean8
 * supplies fresh valid barcodes.
 */
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

/// <summary>One short play of each job in the host, checked on what the game shows and stores.</summary>
public class JobTests
{
	/// <summary>A user "bob" whose current hero is not on the server, so fetching it fails.</summary>
	static void UserWithMissingHero()
	{
		// The hero pointer carries an ObjectId that was never saved, so fetching bob's current
		// hero fails. Job01, Job04 and Job24 use this to reach the login-error and logout path.
		new ParseBarcodeWarsUser { Username = "bob", Password = "pw", Level = 1, CurrentUserHeroPointer = new ParseUserHero { ObjectId = "gone" } }.SignUpAsync().Wait();
	}

	[Fact]
	public void Job01_LaunchWithSavedLoginShowsNewMessagesThenLogsInHome()
	{
		string web = Play.WebRoot(1, 1);
		Play p = new Play(web).WithHero();
		// Raises gameMessagesVersion from 1 to 2 in the served file, so the restarted game sees
		// newer messages and shows them before Home. The match needs that exact text with no
		// spaces; otherwise Replace changes nothing.
		System.IO.File.WriteAllText(System.IO.Path.Combine(web, "android_version.json"), System.IO.File.ReadAllText(System.IO.Path.Combine(web, "android_version.json")).Replace("\"gameMessagesVersion\":1", "\"gameMessagesVersion\":2"));
		p.Do("restart", "wait 5");
		Assert.Contains("TODAY: DOUBLE MONSTERS", p.Screen);
		p.Do("tap nextButton", "wait 3");
		Assert.StartsWith("== Home ==", p.Screen);
		Assert.Equal("Bravo", Play.Parse.currentUserHero.HeroName);

		// Second half: a saved login for bob, whose hero is missing, must end on the Login screen
		// after a restart instead of Home.
		UserWithMissingHero();
		CryptoPlayerPrefs.SetString("USER_PREF_USERNAME", "bob");
		CryptoPlayerPrefs.SetString("USER_PREF_PASSWORD", "pw");
		p.Do("restart", "wait 5");
		Assert.StartsWith("== Login ==", p.Screen);
	}

	[Fact]
	public void Job02_LoginFormChecksEachField()
	{
		// "type" with no text enters an empty value, which triggers the blank-username message.
		Play p = new Play().Do("wait 3", "type usernameInput");
		Assert.Contains("BAD USERNAME: USERNAME CANNOT BE BLANK", p.Screen);
		// Seventeen letters, one more than the maximum of 16 named in the message.
		p.Do("type usernameInput abcdefghijklmnopq");
		Assert.Contains("BAD USERNAME: USERNAME TOO LONG (MAX LENGTH IS 16)", p.Screen);
		p.Do("type passwordInput");
		Assert.Contains("BAD PASSWORD: PASSWORD CANNOT BE BLANK", p.Screen);
		Assert.Contains("button loginButton (disabled)", p.Screen);
		p.Do("type usernameInput alice", "type passwordInput secret1");
		// The trailing newline proves no " (disabled)" suffix follows the button name.
		Assert.Contains("button loginButton\n", p.Screen);
		p.Do("tap createNewButton", "type emailInput not-an-email");
		Assert.Contains("INVALID EMAIL", p.Screen);
	}

	[Fact]
	public void Job03_SignUpMakesTheUserAndOpensTheFirstHeroScreen()
	{
		Play p = new Play().SignUp();
		Assert.StartsWith("== InitialHeroSelect ==", p.Screen);
		ParseBarcodeWarsUser saved = Play.Server<ParseBarcodeWarsUser>("username", "alice");
		Assert.Equal(1, saved.Level);
		Assert.Equal(43, saved.StatPointsEarned);
		Assert.Equal(saved.ObjectId, Play.User.ObjectId);

		// A second sign-up with the taken name "alice" must be refused with the combined message.
		p.Do("load Login", "tap createNewButton", "type emailInput other@example.com", "type usernameInput alice", "type passwordInput pw", "tap createButton", "wait 1");
		Assert.Contains("USERNAME ALREADY IN USE OR INVALID EMAIL", p.Screen);
	}

	[Fact]
	public void Job04_LogInSavesTheLoginCountsTheSessionAndOpensHome()
	{
		// Logging out must drop the saved username, so the next launch cannot log in by itself.
		Play p = new Play().WithHero().Do("tap LogoutButtonPressed", "wait 1");
		Assert.False(CryptoPlayerPrefs.HasKey("USER_PREF_USERNAME"));
		p.Do("type usernameInput alice", "type passwordInput wrong", "tap loginButton", "wait 1");
		Assert.Contains("INVALID USERNAME OR PASSWORD", p.Screen);
		// Sessions is read from the server before the good login, so the +1 below counts only that
		// login.
		int sessions = Play.Server<ParseBarcodeWarsUser>("username", "alice").Sessions;
		p.Do("type usernameInput alice", "type passwordInput secret1", "tap loginButton", "wait 1");
		Assert.StartsWith("== Home ==", p.Screen);
		Assert.Equal("alice", CryptoPlayerPrefs.GetString("USER_PREF_USERNAME", null));
		Assert.Equal("secret1", CryptoPlayerPrefs.GetString("USER_PREF_PASSWORD", null));
		Assert.Equal(sessions + 1, Play.User.Sessions);
		Assert.Equal("Android", Play.User.Platform);

		UserWithMissingHero();
		// Bob's password is right but his hero fetch fails. The server's 404 text is shown, and
		// the game logs out back to Login.
		p.Do("tap LogoutButtonPressed", "wait 1", "type usernameInput bob", "type passwordInput pw", "tap loginButton", "wait 1");
		Assert.StartsWith("== Login ==", p.Screen);
		Assert.Contains("LOGIN ERROR\n  \n  404 Not Found: object not found\n  \n  LOGGING OUT.", p.Screen);
	}

	[Fact]
	public void Job05_PasswordResetForKnownAndUnknownEmail()
	{
		// The unknown address is tried first. The known address below is the one the test expects
		// SignUp to have given alice.
		Play p = new Play().SignUp().Do("load Login", "tap forgotPasswordButton", "type emailInput nobody@example.com", "tap resetButton", "wait 1");
		Assert.Contains("UNKNOWN EMAIL", p.Screen);
		p.Do("type emailInput alice@example.com", "tap resetButton", "wait 1");
		Assert.Contains("PASSWORD RESET REQUEST SUCCESSFUL", p.Screen);
		Assert.Contains("button loginButton", p.Screen);
		// After a successful request the reset form closes: the email input is gone and the login
		// button is back.
		Assert.DoesNotContain("input emailInput", p.Screen);
	}

	[Fact]
	public void Job06_FirstHeroIsChosenNamedAndSaved()
	{
		Play p = new Play().SignUp();
		Assert.Contains("I AM YOUR SENSEI", p.Screen);
		Assert.Contains("SELECT\n  KNIGHT", p.Screen);
		Assert.Contains("SELECT\n  MAGE", p.Screen);
		InitialHeroSelectController c = Play.Scene<InitialHeroSelectController>();
		Assert.NotEmpty(c.heroBVoxelator.EdgeMesh.GetComponent<MeshFilter>().mesh.vertices);
		// Cancel throws away the typed name. The second create tap therefore only shows the name
		// input again, and no hero is made, as the next two asserts check.
		p.Do("tap heroBSelect", "tap createButton", "type heroNameInput Merlin", "tap cancelButton", "tap heroBSelect", "tap createButton");
		Assert.Contains("input heroNameInput", p.Screen);
		Assert.DoesNotContain("IS YOUR FIRST HERO", p.Screen);
		p.Do("type heroNameInput Merlin", "tap createButton");
		Assert.Contains("[00CC00]Merlin[-] IS YOUR FIRST HERO", p.Screen);
		ParseUserHero hero = Play.Server<ParseUserHero>("heroName", "Merlin");
		// heroB is the mage, so the saved hero's asset is "mage".
		Assert.Equal("mage", hero.AssetName);
		// The user row on the server must now point at the new hero.
		Assert.Equal(hero.ObjectId, Play.Server<ParseBarcodeWarsUser>("username", "alice").CurrentUserHeroPointer.ObjectId);
		p.Do("tap nextButton", "tap nextButton", "wait 1");
		Assert.StartsWith("== Home ==", p.Screen);
		Assert.Contains("AH, SO, HERE WE ARE", p.Screen);
	}

	[Fact]
	public void Job07_HomeShowsTheHeroTickerHelpAndLogsOut()
	{
		Play p = new Play().WithHero();
		Assert.NotEmpty(Play.Scene<HomeController>().voxelator.EdgeMesh.GetComponent<MeshFilter>().mesh.vertices);
		// The ticker shows one message at a time. Thirty-three one-second waits are joined so that
		// both messages must appear somewhere in that span.
		string ticker = string.Concat(Enumerable.Range(0, 33).Select(i => p.Do("wait 1").Screen));
		Assert.Contains("YOU'VE LOGGED IN 1 TIMES", ticker);
		Assert.Contains("YOU'VE NOT FOUGHT ANY MONSTERS YET", ticker);
		// The quest button must leave the player on Home.
		p.Do("tap QuestButtonPressed");
		Assert.StartsWith("== Home ==", p.Screen);
		float dialogZ = GameController.Instance.gameDialogZOffset;
		p.Do("tap OpenHelp");
		Assert.Contains("SCAN BARCODES TO FIND MONSTERS", p.Screen);
		// Help is closed, plus one more close tap. The dialog depth offset must then be back at
		// its value from before help opened.
		p.Do("tap CloseButtonHit", "tap CloseButtonHit");
		Assert.Equal(dialogZ, GameController.Instance.gameDialogZOffset);
		// The escape key on Home asks to log out instead of leaving.
		p.Do("key escape");
		Assert.Contains("DO YOU WANT TO LOG OUT?", p.Screen);
		p.Do("tap OnYesPress", "wait 1");
		Assert.StartsWith("== Login ==", p.Screen);
		// Confirming the logout clears the saved password and the current user.
		Assert.False(CryptoPlayerPrefs.HasKey("USER_PREF_PASSWORD"));
		Assert.Null(Play.User);
	}

	[Fact]
	public void Job08_LeaderboardsNumberTheServersList()
	{
		Play p = new Play().WithHero().Do("tap OpenLeaderboards");
		// Each server entry is numbered in green from 1, in the server's order, with its level
		// after the name.
		Assert.Contains("HIGHEST LEVEL\n  \n  [00CC00]1.[-] DRAGONSLAYER - LEVEL 42\n  [00CC00]2.[-] CODEHUNTER - LEVEL 37\n  [00CC00]3.[-] SCANMASTER", p.Screen);
	}

	[Fact]
	public void Job09_VolumesAreKeptAcrossARestartAndRestoreQueriesTheStore()
	{
		Play p = new Play().WithHero().Do("tap OpenSettingsPanel", "wait 1", "slide musicSlider 0.2", "slide sfxSlider 0.7");
		// The restart proves the slider values were stored, not just held in memory.
		p.Do("restart", "wait 5", "tap OpenSettingsPanel", "wait 1");
		Assert.Contains("slider musicSlider: 0.2", p.Screen);
		Assert.Equal(0.7f, SoundController.Instance.SFXVolume);
		SettingsController settings = Play.Scene<SettingsController>();
		// The message goes straight to the handler instead of a tap. The restore button must be
		// enabled once the call returns.
		settings.gameObject.SendMessage("RestorePurchasesPressed");
		Assert.True(settings.restorePurchasesButton.isEnabled);
	}

	static Play AtHeroes(int gold)
	{
		Play p = new Play().WithHero();
		// Gold is set on the client user before the Heroes screen opens, so that screen and its
		// panels read this amount.
		Play.User.Gold = gold;
		return p.Do("tap HeroesButton", "wait 1");
	}

	[Fact]
	public void Job10_SelectingAHeroMakesItCurrentAndSavesItOnLeaving()
	{
		// Hires the rogue "Shade" for its 500 gold price (see Job14), then leaves and reopens
		// Heroes so the list is rebuilt.
		Play p = AtHeroes(600).Do("tap HireHeroButton", "wait 1", "tap 0001. rogue", "type HeroNameInput Shade", "tap CreateHeroButton", "wait 1",
			"tap HomeButton", "wait 1", "tap HeroesButton", "wait 1");
		// The newly hired hero is listed first and marked selected, with 3 unassigned points.
		Assert.Contains("item 0000. Shade (selected)\n  PTS:[00FF00]3", p.Screen);
		Assert.Contains("item 0001. Bravo\n", p.Screen);
		p.Do("tap 0001. Bravo");
		Assert.Equal("Bravo", Play.Parse.currentUserHero.HeroName);
		Assert.Contains("CLASS:[00FF00]FIGHTER[-] W/L", p.Screen);
		p.Do("tap HomeButton", "wait 1");
		// Leaving Heroes must save the selection: the server pointer matches, and a stash key
		// named by the user's ObjectId is written.
		Assert.Equal(Play.Parse.currentUserHero.ObjectId, Play.User.CurrentUserHeroPointer.ObjectId);
		Assert.True(CryptoPlayerPrefs.HasKey(Play.User.ObjectId));
	}

	[Fact]
	public void Job11_StatPointsStayWithinTheUnassignedPoints()
	{
		// A fresh hero has 3 points and strength 12. One point into strength leaves 2 and gives
		// 13.
		Play p = AtHeroes(0).Do("tap StatsButton", "wait 1", "tap AddStrengthPointButton");
		Assert.Contains("AVAILABLE POINTS:[00FF00]2", p.Screen);
		Assert.Contains("STRENGTH:[00FF00]13", p.Screen);
		Assert.Contains("PDMG:[00FF00]102", p.Screen);
		// Two vitality points use the last 2, so no point is left and adding strength is disabled.
		p.Do("tap AddVitalityPointButton", "tap AddVitalityPointButton");
		Assert.Contains("button AddStrengthPointButton (disabled)", p.Screen);
		// Taking one vitality point back frees a point and re-enables the add buttons.
		p.Do("tap RemoveVitalityPointButton");
		Assert.Contains("button AddStrengthPointButton\n", p.Screen);
		ParseUserHero hero = Play.Parse.currentUserHero;
		// Nothing is stashed while the panel is open; closing it writes the hero under its
		// ObjectId.
		Assert.False(CryptoPlayerPrefs.HasKey(hero.ObjectId));
		p.Do("tap statsPanelController/ClosePanel");
		// Vitality goes 10 + 2 − 1 = 11 in the stashed JSON, so the stash holds the hero as it was
		// on close.
		Assert.Equal(11, Serialization.UnitySerializer.JSONDeserialize<ParseUserHero>(CryptoPlayerPrefs.GetString(hero.ObjectId, null)).VIT);
	}

	[Fact]
	public void Job12_AnOwnedSkillGoesIntoTheChosenSlot()
	{
		Play p = AtHeroes(1000).Do("tap SkillsButton", "wait 1", "tap ShowBuySkillsPanel", "wait 1");
		// Buys each skill in turn with the 1000 gold, dismissing each purchase message with
		// nextButton.
		foreach (string skill in new[] { "slash", "fireball", "heal", "cleave" })
			p.Do("tap 0000. " + skill, "tap buySkillButton", "wait 1", "tap nextButton");
		p.Do("tap buySkillsPanelController/ClosePanel", "wait 1");
		// The first bought skill sits in slot 1; cleave is left over as an owned, unequipped item.
		Assert.Contains("button skill1Button\n  SLASH", p.Screen);
		Assert.Contains("item 0000. cleave", p.Screen);
		// Putting cleave into slot 1 swaps it with slash, which goes back to the list.
		p.Do("tap skill1Button", "tap 0000. cleave");
		Assert.Equal("CLEAVE", Play.Parse.currentUserHero.UserSkill1.SkillName);
		Assert.Contains("button skill1Button\n  CLEAVE", p.Screen);
		Assert.Contains("item 0000. slash", p.Screen);
		// Slot 3 held heal. Putting slash there returns heal to the list.
		p.Do("tap skill3Button", "tap 0000. slash");
		ParseUserSkill heal = Play.Parse.userSkills.Single(s => s.Healing);
		// Expected heal text: the hero's base magical effect times the skill multiplier, cut to an
		// int and then shortened by KiloFormat.
		string healing = "HEAL:[00FF00]+" + ((int)(Play.Parse.currentUserHero.BaseMagicalEffect() * heal.GetSkillMultiplier())).KiloFormat() + "[-]";
		Assert.Contains("item 0000. heal\n  " + healing, p.Screen);
		p.Do("tap 0000. heal");
		// Tapping the listed heal shows the same healing figure followed by its cooldown.
		Assert.Contains(healing + " COOLDOWN", p.Screen);
		p.Do("tap skillsPanelController/ClosePanel");
		Assert.True(CryptoPlayerPrefs.HasKey(Play.Parse.currentUserHero.ObjectId));
	}

	[Fact]
	public void Job13_TrainingASkillTakesGoldAndEquipsIt()
	{
		// With 0 gold the fireball purchase is refused.
		Play p = AtHeroes(0).Do("tap SkillsButton", "wait 1", "tap ShowBuySkillsPanel", "wait 1", "tap 0001. fireball", "tap buySkillButton");
		Assert.Contains("YOU DON'T HAVE ENOUGH GOLD FOR THIS SKILL", p.Screen);
		Play.User.Gold = 25;
		// With 25 gold, fireball costs 20 (25 − 20 = 5 left) and goes into empty slot 1.
		p.Do("tap 0000. slash", "tap 0001. fireball", "tap buySkillButton", "wait 1");
		Assert.Contains("[-] EQUIPPED [00CC00]FIREBALL[-] IN SKILL SLOT 1.", p.Screen);
		Assert.Equal(5, Play.User.Gold);
		Assert.Equal("FIREBALL", Play.Parse.currentUserHero.UserSkill1.SkillName);
		ParseUserSkill saved = Play.Server<ParseUserSkill>("skillName", "FIREBALL");
		// The bought skill must also be linked in the user's UserSkills relation on the server.
		Assert.Contains(Play.User.UserSkills.Query.FindAsync().Result, s => s.ObjectId == saved.ObjectId);
		// Splits the screen into list items and keeps each item's first line. No item may be named
		// fireball now that it is owned.
		Assert.DoesNotContain("fireball", p.Screen.Split("item ").Skip(1).Select(i => i.Split('\n')[0]));

		Play.User.Gold = 30;
		p.Do("tap 0001. heal");
		// Both clicks go in one main-thread call, so the tap on slash arrives before the heal
		// purchase finishes. Heal must still be the skill bought, in slot 2, for all 30 gold.
		Engine.OnMainThread(() => { foreach (string tapped in new[] { "buySkillButton", "0000. slash" }) p.Host.Find(tapped).GetComponentInChildren<UIButtonMessage>().gameObject.SendMessage("OnClick"); });
		p.Do("wait 1");
		Assert.Contains("[-] EQUIPPED [00CC00]HEAL[-] IN SKILL SLOT 2.", p.Screen);
		Assert.Equal("HEAL", Play.Parse.currentUserHero.UserSkill2.SkillName);
		Assert.Equal(0, Play.User.Gold);
	}

	[Fact]
	public void Job14_HiringAHeroNeedsItsGold()
	{
		Play p = AtHeroes(100).Do("tap HireHeroButton", "wait 1");
		// Knight, the asset of the existing hero Bravo (see Job24), is not offered for hire.
		Assert.DoesNotContain("knight", p.Screen);
		Assert.Contains("item 0001. rogue\n  [FFFF00]500G[-]", p.Screen);
		p.Do("tap 0001. rogue", "type HeroNameInput Shade", "tap CreateHeroButton");
		Assert.Contains("YOU DON'T HAVE ENOUGH GOLD FOR THIS HERO", p.Screen);
		Play.User.Gold = 600;
		p.Do("tap 0001. rogue", "type HeroNameInput Shade", "tap CreateHeroButton", "wait 1");
		Assert.Contains("[00CC00]Shade[-] IS NOW YOUR CURRENT HERO.", p.Screen);
		// 600 − 500 = 100 gold after hiring the rogue.
		Assert.Equal(100, Play.User.Gold);
		Assert.Equal("Shade", Play.Parse.currentUserHero.HeroName);
		Assert.Equal("rogue", Play.Server<ParseUserHero>("heroName", "Shade").AssetName);
	}

	/// <summary>A valid GTIN-8 made from n.</summary>
	static string Ean8(int n)
	{
		// Pads n to seven digits. An n above 9999999 gives a longer body, and the result is then
		// not eight digits.
		string body = n.ToString("D7");
		// GTIN weights run 3,1,3,1… from the first of the seven digits. For n = 1 the body is
		// "0000001": only the last digit counts, with weight 3, so the sum is 3.
		int sum = body.Select((c, i) => (c - '0') * (i % 2 == 0 ? 3 : 1)).Sum();
		// The check digit brings the sum up to a multiple of ten: (10 − 3) % 10 = 7 gives
		// "00000017". The outer % 10 turns a sum already at a multiple of ten into 0, not 10.
		return body + (10 - sum % 10) % 10;
	}

	static Play AtScanner()
	{
		// The two nextButton taps dismiss the scanner's introduction shown on first entry (see
		// Job15).
		return new Play().WithHero().Do("tap ScanButton", "wait 1", "tap nextButton", "tap nextButton");
	}

	[Fact]
	public void Job15_AScannedCodeRevealsItsMonsterOnceAndTwentyIsTheLimit()
	{
		Play p = new Play().WithHero().Do("tap ScanButton", "wait 1");
		Assert.Contains("THIS IS THE CODE SCANNER.", p.Screen);
		p.Do("tap nextButton", "tap nextButton", "tap ScanButton");
		Assert.Contains("button RescanButton\n", p.Screen);
		Assert.Contains("button ReManualButton\n", p.Screen);
		p.Scan("4006381333931");
		ParseBarcodeMonster monster = Play.Parse.currentMonster;
		Assert.Contains(monster.MonsterName + "\n  Level: [00FF00]1[-]", p.Screen);
		Assert.Contains("SCANS: [00FF00]1[-]", p.Screen);
		Assert.Contains("button BattleButton\n", p.Screen);
		Assert.NotEmpty(Play.Scene<ScannerController>().voxelator.EdgeMesh.GetComponent<MeshFilter>().mesh.vertices);
		Assert.Contains(Play.User.FoundBarcodeMonsters.Query.FindAsync().Result, m => m.ObjectId == monster.ObjectId);
		p.Scan("4006381333931");
		// Scanning the same code again adds no entry. The 2 are this monster plus old-sensei
		// (listed in Job17), while the server's Scans counter rises to 2.
		Assert.Equal(2, Play.Parse.foundBarcodeMonsters.Count);
		Assert.Equal(2, Play.Server<ParseBarcodeMonster>("barcode", "4006381333931").Scans);
		// Eighteen new valid codes make 19 found monsters on the server. With old-sensei that is
		// 20 in the client list, where the limit message appears.
		for (int i = 1; i < 19; i++) p.Scan(Ean8(i));
		Assert.Contains("YOU'VE REACHED THE MAXIMUM NUMBER OF MONSTERS", p.Screen);
		Assert.DoesNotContain("button RescanButton", p.Screen);
		p.Do("tap nextButton", "tap nextButton", "tap MonstersButton", "wait 1", "tap ScanButton", "wait 1");
		// The manual button line is removed first, so the check holds whether or not it is listed
		// between the scan button and its label.
		Assert.Contains("button ScanButton (disabled)\n  SCANNER", p.Screen.Replace("button ManualButton (disabled)\n", string.Empty));
		Assert.Contains("YOU'VE REACHED THE MAXIMUM", p.Screen);
		// The old-sensei is not in the server relation (see Job17), so the server holds 19.
		Assert.Equal(19, Play.User.FoundBarcodeMonsters.Query.FindAsync().Result.Count());
	}

	[Fact]
	public void Job16_ManualCodesMustBeValidGtins()
	{
		Play p = AtScanner().Do("tap ManualButton", "tap CancelManualEntryButton");
		Assert.True(Play.Scene<ScannerController>().ScanButton.enabled);
		// Same digits as the valid code scanned in Job15 except the check digit, so the code must
		// be rejected.
		p.Do("tap ManualButton", "type ManualBarcodeInput 4006381333932");
		Assert.Contains("THIS DOESN'T APPEAR TO BE A VALID BARCODE", p.Screen);
		// A valid GTIN-8: 9·3+6+3·3+8+5·3+0+7·3 = 86, so the check digit is 4.
		p.Do("type ManualBarcodeInput 96385074", "wait 1");
		Assert.Equal("96385074", Play.Parse.currentMonster.Barcode);
		Assert.Contains(Play.Parse.currentMonster.MonsterName, p.Screen);
		Assert.Contains("button BattleButton\n", p.Screen);

		p.Do("restart", "load Scanner");
		// Loading the scanner directly after a restart keeps manual entry disabled at first; it
		// must be enabled within 2 seconds.
		Assert.Contains("button ManualButton (disabled)", p.Screen);
		p.Do("wait 2");
		Assert.Contains("button ManualButton\n", p.Screen);
	}

	[Fact]
	public void Job17_MonstersAreSortedAndForgottenButNeverTheSensei()
	{
		Play p = AtScanner().Scan("96385074").Scan("4006381333931");
		string strong = Play.Parse.currentMonster.ObjectId;
		// Grants the second-scanned monster 80 XP and a win through the cloud function, lifting it
		// to level 5 for the sort check.
		ParseCloud.CallFunctionAsync<ParseObject>("grantMonsterXP", new System.Collections.Generic.Dictionary<string, object> { { "monsterID", strong }, { "xpGrant", 80 }, { "monsterWon", 1 } }).Wait();
		p.Do("restart", "wait 5", "tap MonstersButton", "wait 1");
		int strongAt = p.Screen.IndexOf("LVL:[FF0000]5[-]"), weakAt = p.Screen.IndexOf("LVL:[FFFF00]1[-]"), senseiAt = p.Screen.IndexOf("item 00002. old-sensei");
		// The list is sorted by level with the higher first, and old-sensei comes after both
		// scanned monsters.
		Assert.True(0 < strongAt && strongAt < weakAt && weakAt < senseiAt);
		// Forgetting old-sensei is refused with its own line, and no confirmation is asked.
		p.Do("tap 00002. old-sensei", "tap forgetMonsterButton");
		Assert.Contains("Train with me if you must", p.Screen);
		Assert.DoesNotContain("ARE YOU SURE", p.Screen);
		// After the sort, the first found monster is the level-5 one, which the asserts below
		// expect to be gone.
		p.Do("tap 00000. " + Play.Parse.foundBarcodeMonsters[0].AssetName, "tap forgetMonsterButton");
		Assert.Contains("ARE YOU SURE YOU WANT TO FORGET", p.Screen);
		p.Do("tap OnYesPress");
		Assert.DoesNotContain(Play.Parse.foundBarcodeMonsters, m => m.ObjectId == strong);
		// The forget reaches the server only after leaving the screen; one scanned monster then
		// stays in the relation.
		p.Do("tap HomeButton", "wait 1");
		Assert.DoesNotContain(Play.User.FoundBarcodeMonsters.Query.FindAsync().Result, m => m.ObjectId == strong);
		Assert.Single(Play.User.FoundBarcodeMonsters.Query.FindAsync().Result);
	}

	static Play InBattle()
	{
		return AtScanner().Scan("96385074").Do("tap BattleButton");
	}

	[Fact]
	public void Job18_ABattleCountsDownAndEndsWhenOneSideDies()
	{
		Play p = InBattle();
		Assert.Contains("GET", p.Screen);
		// The countdown goes GET, then READY within 0.65 s, then the attack button after another
		// 1.5 s.
		p.Do("wait 0.65");
		Assert.Contains("READY", p.Screen);
		p.Do("wait 1.5");
		Assert.Contains("button TriggerAttack\n  ATTACK!", p.Screen);
		Assert.Contains("button TriggerSpecialSkill1 (disabled)", p.Screen);
		BattleController battle = Play.Scene<BattleController>();
		int heroHP = battle.player.CurrentHP;
		// The monster attacks on its own: within 3 s both the hero's HP and its HP bar must drop.
		p.Do("wait 3");
		Assert.True(battle.player.CurrentHP < heroHP);
		Assert.True(battle.player.FighterHPBar.CurrentValue < heroHP);
		bool hitShown = false;
		// At most 60 half-second rounds, about 30 s, tapping attack whenever it is enabled. The
		// loop stops as soon as the battle screen is left.
		for (int i = 0; i < 60 && p.Screen.StartsWith("== Battle =="); i++)
		{
			if (p.Screen.Contains("button TriggerAttack\n")) p.Do("tap TriggerAttack");
			HitLabelController hit = Play.Scene<HitLabelController>();
			// A hit counts as shown only if its label text is a whole line of the screen.
			hitShown |= hit != null && p.Screen.Contains("  " + hit.label.text + "\n");
			p.Do("wait 0.5");
		}
		Assert.True(hitShown);
		Assert.StartsWith("== BattleOver ==", p.Screen);
	}

	[Fact]
	public void Job18_AHealAlwaysLandsUnderItsName()
	{
		// Heal costs all 30 gold (see Job13) and becomes the hero's only skill. The battle is
		// entered from the Monsters screen, then the skill is triggered.
		Play p = AtHeroes(30).Do("tap SkillsButton", "wait 1", "tap ShowBuySkillsPanel", "wait 1", "tap 0002. heal", "tap buySkillButton", "wait 1", "tap nextButton",
			"tap MonstersButton", "wait 1", "tap nextButton", "tap nextButton", "tap battleButton", "wait 3", "tap TriggerSpecialSkill1");
		Assert.Contains("  " + Play.Scene<BattleController>().player.SpecialSkill1.Healing + "\n  HEAL\n", p.Screen);
	}

	[Fact]
	public void Job19_AWonBattleGrantsGoldAndXPAndTheServerGrowsTheMonster()
	{
		Play p = InBattle().Do("wait 3");
		// XP and gold are set to 9 so the level-up and gold totals below can be worked out
		// exactly.
		Play.User.XP = 9;
		Play.User.Gold = 9;
		// Killing the monster directly makes the next frames end the battle as a win.
		Play.Scene<BattleController>().monster.CurrentHP = 0;
		p.Do("wait 4");
		Assert.StartsWith("== BattleOver ==", p.Screen);
		Assert.Contains("YOU WON!", p.Screen);
		int xp = Util.GetXPForFightWonAgainstLevel(1), gold = (int)(Util.GetGoldForFightWonAgainstLevel(1) * 1.0f);
		Assert.Equal(9 + gold, Play.User.Gold);
		Assert.Equal(2, Play.User.Level);
		// Level 2 takes 10 XP, which is spent: XP ends at 9 + xp − 10.
		Assert.Equal(9 + xp - 10, Play.User.XP);
		// 43 points from sign-up (see Job03) plus the 3 from reaching level 2 make 46.
		Assert.Equal(46, Play.User.StatPointsEarned);
		Assert.Equal(1, Play.User.Wins);
		Assert.Equal(1, Play.Parse.currentUserHero.Fights);
		Assert.Contains("AHA! YOU NOW HAVE ENOUGH GOLD TO BUY A SKILL", p.Screen);
		// The server records the fight on the monster itself.
		Assert.Equal(1, Play.Server<ParseBarcodeMonster>("barcode", "96385074").Fights);
		Assert.Contains("button RematchButton\n", p.Screen);
		p.Do("wait 1.5");
		// The gold line appears only after the result screen has run 1.5 s.
		Assert.Contains("GOLD:[FFFF00]" + gold, p.Screen);
		p.Do("tap nextButton", "wait 8");
		Assert.Contains("CONGRATULATIONS! YOU'RE NOW LEVEL [00CC00]2[-]. AND HAVE [00CC00]3[-] NEW STAT POINTS", p.Screen);
		p.Do("tap RematchButton", "wait 1");
		Assert.StartsWith("== Battle ==", p.Screen);
	}

	[Fact]
	public void Job20_TheStoreListsProductsAndAnswersUnpaid()
	{
		Play p = new Play().WithHero().Do("tap ShopButton", "wait 1");
		Assert.Contains("item 01. remove ads purchase\n  [FFFF00]$0.99", p.Screen);
		Assert.Contains("item 05. pile of gold\n  [FFFF00]$9.99", p.Screen);
		p.Do("tap 02. purse of gold");
		Assert.Contains("GOLD PURSE", p.Screen);
		// The purse purchase is not paid, so gold stays 0 and no success line appears.
		p.Do("tap buyButton", "wait 1");
		Assert.Equal(0, Play.User.Gold);
		Assert.DoesNotContain("Excellent!", p.Screen);
		// Marks "remove_ads" as bought before. Buying it again must only report that and apply the
		// removal.
		Prime31.IAP.OwnedBeforeForTest("remove_ads");
		p.Do("tap 01. remove ads purchase", "tap buyButton", "wait 1");
		Assert.Contains("YOU'VE ALREADY PAID TO REMOVE ADS", p.Screen);
		Assert.True(GameController.Instance.AdsRemoved());
		Assert.Equal(0, AdMobAndroid.getAdViewHeight());
		Assert.DoesNotContain("remove ads purchase", p.Screen);
	}

	[Fact]
	public void Job21_TheBannerShowsUnlessAdsAreRemoved()
	{
		Play p = new Play().Do("wait 3");
		// The banner already shows on the login screen, before any user exists.
		Assert.True(AdMobAndroid.getAdViewHeight() > 0);
		p.WithHero().Do("tap ToggleAds");
		Assert.Equal(0, AdMobAndroid.getAdViewHeight());
		// The ads choice survives a restart.
		p.Do("restart", "wait 5");
		Assert.Equal(0, AdMobAndroid.getAdViewHeight());
		p.Do("tap ToggleAds");
		Assert.True(AdMobAndroid.getAdViewHeight() > 0);
	}

	[Fact]
	public void Job22_ChangesAreStashedThenSavedAndAStashNewerThanTheServerWins()
	{
		Play p = AtHeroes(0);
		// Queues an object whose ObjectId was never saved on the server. The hero saves below must
		// still go through with it in the cache.
		Play.Parse.syncManager.AddObjectToSaveCache(new ParseUserSkill { ObjectId = "gone", SkillName = "GONE" });
		p.Do("tap StatsButton", "wait 1", "tap AddStrengthPointButton", "tap statsPanelController/ClosePanel");
		string hero = Play.Parse.currentUserHero.ObjectId;
		Assert.True(CryptoPlayerPrefs.HasKey(hero));
		// The change is only stashed locally at first; the server keeps strength 12 until a sync.
		Assert.Equal(12, Play.Server<ParseUserHero>("objectId", hero).STR);
		// After 300 s of game time a sync has saved 13 to the server and removed the stash.
		p.Do("wait 300");
		Assert.Equal(13, Play.Server<ParseUserHero>("objectId", hero).STR);
		Assert.False(CryptoPlayerPrefs.HasKey(hero));
		p.Do("tap StatsButton", "wait 1", "tap AddStrengthPointButton", "tap statsPanelController/ClosePanel", "restart", "wait 5");
		// The stashed 14 is newer than the server's 13, so the restarted client keeps it, and the
		// next sync writes it.
		Assert.Equal(14, Play.Parse.currentUserHero.STR);
		Assert.Equal(13, Play.Server<ParseUserHero>("objectId", hero).STR);
		p.Do("wait 300");
		Assert.Equal(14, Play.Server<ParseUserHero>("objectId", hero).STR);
	}

	[Fact]
	public void Job23_TheTestScreenAnimatesAGrantAcrossLevels()
	{
		Play p = new Play().Do("load Test", "wait 2");
		Assert.Contains("LEVEL 11", p.Screen);
		p.Do("wait 6");
		ProgressBar bar = Play.Scene<TestSceneController>().progressBar;
		// Substring(6) skips "LEVEL ". The animated grant must carry the bar past level 12.
		Assert.True(int.Parse(bar.BarLabel.text.Substring(6)) > 12);
		// At each level the bar's total is that level's XP requirement.
		Assert.Equal(Util.GetXPRequiredToLevel(int.Parse(bar.BarLabel.text.Substring(6))), bar.TotalValue);
	}

	[Fact]
	public void Job24_AScreenOpenedDirectlyLogsInWithTheSavedLogin()
	{
		// Loading Home directly after a restart must log in with the saved login and load the
		// current hero.
		Play p = new Play().WithHero().Do("restart", "load Home", "wait 2");
		Assert.StartsWith("== Home ==", p.Screen);
		Assert.Equal("alice", Play.User.Username);
		Assert.Equal("Bravo", Play.Parse.currentUserHero.HeroName);
		// The voxel image follows Bravo's asset, "knight".
		Assert.Equal("knight", Play.Scene<HomeController>().voxelator.SourceImage.name);

		p.Do("load BattleOver", "wait 2");
		// BattleOver opened directly still offers a rematch.
		Assert.Contains("button RematchButton\n", p.Screen);

		UserWithMissingHero();
		CryptoPlayerPrefs.SetString("USER_PREF_USERNAME", "bob");
		CryptoPlayerPrefs.SetString("USER_PREF_PASSWORD", "pw");
		p.Do("restart", "load Home", "wait 2");
		// A saved login whose hero is missing makes the directly loaded screen log out.
		Assert.Contains("LOGGING OUT.", p.Screen);
	}
}
