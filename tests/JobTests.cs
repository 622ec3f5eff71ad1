using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

/// <summary>One short play of each job in the host, checked on what the game shows and stores.</summary>
public class JobTests
{
	[Fact]
	public void Job01_LaunchWithSavedLoginShowsNewMessagesThenLogsInHome()
	{
		string web = Play.WebRoot(1, 1);
		Play p = new Play(web).WithHero();
		System.IO.File.WriteAllText(System.IO.Path.Combine(web, "android_version.json"), System.IO.File.ReadAllText(System.IO.Path.Combine(web, "android_version.json")).Replace("\"gameMessagesVersion\":1", "\"gameMessagesVersion\":2"));
		p.Do("restart", "wait 5");
		Assert.Contains("TODAY: DOUBLE MONSTERS", p.Screen);
		p.Do("tap nextButton", "wait 3");
		Assert.StartsWith("== Home ==", p.Screen);
		Assert.Equal("Bravo", Play.Parse.currentUserHero.HeroName);
	}

	[Fact]
	public void Job02_LoginFormChecksEachField()
	{
		Play p = new Play().Do("wait 3", "type usernameInput");
		Assert.Contains("BAD USERNAME: USERNAME CANNOT BE BLANK", p.Screen);
		p.Do("type usernameInput abcdefghijklmnopq");
		Assert.Contains("BAD USERNAME: USERNAME TOO LONG (MAX LENGTH IS 16)", p.Screen);
		p.Do("type passwordInput");
		Assert.Contains("BAD PASSWORD: PASSWORD CANNOT BE BLANK", p.Screen);
		Assert.Contains("button loginButton (disabled)", p.Screen);
		p.Do("type usernameInput alice", "type passwordInput secret1");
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

		p.Do("load Login", "tap createNewButton", "type emailInput other@example.com", "type usernameInput alice", "type passwordInput pw", "tap createButton", "wait 1");
		Assert.Contains("USERNAME ALREADY IN USE OR INVALID EMAIL", p.Screen);
	}

	[Fact]
	public void Job04_LogInSavesTheLoginCountsTheSessionAndOpensHome()
	{
		Play p = new Play().WithHero().Do("tap LogoutButtonPressed", "wait 1");
		Assert.False(CryptoPlayerPrefs.HasKey("USER_PREF_USERNAME"));
		p.Do("type usernameInput alice", "type passwordInput wrong", "tap loginButton", "wait 1");
		Assert.Contains("INVALID USERNAME OR PASSWORD", p.Screen);
		int sessions = Play.Server<ParseBarcodeWarsUser>("username", "alice").Sessions;
		p.Do("type usernameInput alice", "type passwordInput secret1", "tap loginButton", "wait 1");
		Assert.StartsWith("== Home ==", p.Screen);
		Assert.Equal("alice", CryptoPlayerPrefs.GetString("USER_PREF_USERNAME", null));
		Assert.Equal("secret1", CryptoPlayerPrefs.GetString("USER_PREF_PASSWORD", null));
		Assert.Equal(sessions + 1, Play.User.Sessions);
		Assert.Equal("Android", Play.User.Platform);
	}

	[Fact]
	public void Job05_PasswordResetForKnownAndUnknownEmail()
	{
		Play p = new Play().SignUp().Do("load Login", "tap forgotPasswordButton", "type emailInput nobody@example.com", "tap resetButton", "wait 1");
		Assert.Contains("UNKNOWN EMAIL", p.Screen);
		p.Do("type emailInput alice@example.com", "tap resetButton", "wait 1");
		Assert.Contains("PASSWORD RESET REQUEST SUCCESSFUL", p.Screen);
		Assert.Contains("button loginButton", p.Screen);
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
		p.Do("tap heroBSelect", "type heroNameInput Merlin", "tap createButton");
		Assert.Contains("[00CC00]Merlin[-] IS YOUR FIRST HERO", p.Screen);
		ParseUserHero hero = Play.Server<ParseUserHero>("heroName", "Merlin");
		Assert.Equal("mage", hero.AssetName);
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
		string ticker = string.Concat(Enumerable.Range(0, 11).Select(i => p.Do("wait 3").Screen));
		Assert.Contains("YOU'VE LOGGED IN 1 TIMES", ticker);
		Assert.Contains("YOU'VE NOT FOUGHT ANY MONSTERS YET", ticker);
		p.Do("tap OpenHelp");
		Assert.Contains("SCAN BARCODES TO FIND MONSTERS", p.Screen);
		p.Do("key escape");
		Assert.Contains("DO YOU WANT TO LOG OUT?", p.Screen);
		p.Do("tap OnYesPress", "wait 1");
		Assert.StartsWith("== Login ==", p.Screen);
		Assert.False(CryptoPlayerPrefs.HasKey("USER_PREF_PASSWORD"));
		Assert.Null(Play.User);
	}

	[Fact]
	public void Job08_LeaderboardsNumberTheServersList()
	{
		Play p = new Play().WithHero().Do("tap OpenLeaderboards");
		Assert.Contains("HIGHEST LEVEL\n  \n  [00CC00]1.[-] DRAGONSLAYER - LEVEL 42\n  [00CC00]2.[-] CODEHUNTER - LEVEL 37\n  [00CC00]3.[-] SCANMASTER", p.Screen);
	}

	[Fact]
	public void Job09_VolumesAreKeptAcrossARestartAndRestoreQueriesTheStore()
	{
		Play p = new Play().WithHero().Do("tap OpenSettingsPanel", "wait 1", "slide musicSlider 0.2", "slide sfxSlider 0.7");
		p.Do("restart", "wait 5", "tap OpenSettingsPanel", "wait 1");
		Assert.Contains("slider musicSlider: 0.2", p.Screen);
		Assert.Equal(0.7f, SoundController.Instance.SFXVolume);
		SettingsController settings = Play.Scene<SettingsController>();
		settings.gameObject.SendMessage("RestorePurchasesPressed");
		Assert.True(settings.restorePurchasesButton.isEnabled);
	}
}
