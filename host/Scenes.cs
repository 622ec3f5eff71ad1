/*
 * Builds each named scene under an inactive root: a camera, the scene's controller with fields
 * filled by Build.Fill, then the buttons, inputs, sliders and slide panels wired to the handler
 * names the controllers define. The root is activated only after all of this is set. All maps
 * scene names to builders, and Engine uses it both to check that a scene exists and to build it.
 * Many builders then adjust what Fill made, moving parts under other parts, hiding or disabling
 * controls that start off, or replacing generated children.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using static Build;

/// <summary>
/// The engine's part that scene files play in Unity: each scene the code loads, built with its
/// controller, an object for each field it uses, and its buttons wired to the code's handlers.
/// </summary>
static class Scenes
{
	public static readonly Dictionary<string, Action<GameObject>> All = new Dictionary<string, Action<GameObject>>
	{
		{ "Splash", Splash }, { "Login", Login }, { "InitialHeroSelect", InitialHeroSelect }, { "Home", Home },
		{ "HeroSelect", HeroSelect }, { "Scanner", Scanner }, { "Monsters", Monsters }, { "Battle", Battle },
		{ "BattleOver", BattleOver }, { "Shop", Shop }, { "Test", Test }
	};

	public static void Load(string name)
	{
		GameObject root = Root(name);
		// Every scene gets a Main Camera placed 100 units back, added before the scene's builder
		// runs.
		Child(root, "Main Camera").AddComponent<Camera>().transform.localPosition = new Vector3(0, 0, -100);
		All[name](root);
		root.SetActive(true);
	}

	static T Controller<T>(GameObject root) where T : Component
	{
		T c = Child(root, typeof(T).Name).AddComponent<T>();
		// Splash, Login, InitialHeroSelect, Battle and Test get no top or bottom bars. Every other
		// SceneController gets them before Fill runs, so Fill finds TopUI and BottomMenuUI already
		// set and skips them.
		if (c is SceneController scene && !(c is SplashController || c is LoginController || c is InitialHeroSelectController || c is BattleController || c is TestSceneController))
			Bars(scene);
		Fill(c);
		return c;
	}

	static void Splash(GameObject root)
	{
		SplashController c = Controller<SplashController>(root);
		// Fill gave each tween field its own child object. Replacing them with tweens on the logos
		// themselves makes the tweens move the logos.
		c.SBLogoTweenPosition = c.SBLogo.AddComponent<TweenPosition>();
		c.BWLogoTweenPosition = c.BWLogo.AddComponent<TweenPosition>();
		c.SBLogo.transform.localPosition = new Vector3(0, 200, 0);
		c.BWLogo.transform.localPosition = new Vector3(0, 100, 0);
		c.SBLogoTweenPosition.to = new Vector3(0, 300, 0);
		c.SBLogoTweenPosition.enabled = false;
		c.BWLogoTweenPosition.from = new Vector3(0, -600, 0);
		c.BWLogoTweenPosition.to = new Vector3(0, 100, 0);
		c.BWLogo.SetActive(false);
	}

	static void Login(GameObject root)
	{
		LoginController c = Controller<LoginController>(root);
		c.infoText.text = "ENTER YOUR USERNAME AND PASSWORD, OR CREATE A NEW ACCOUNT.";
		Buttons(c, "loginButton", "LoginButtonPressed", "createButton", "CreateButtonPressed", "resetButton", "ResetButtonPressed",
			"cancelButton", "CancelButtonPressed", "createNewButton", "CreateNewButtonPressed", "forgotPasswordButton", "ForgotPasswordButtonPressed");
		Handlers(c, "OpenInfo");
		// Usernames and hero names are limited to 16 characters. Passwords and email keep the
		// default of 0.
		Submit(c.usernameInput, c, "OnUsernameSubmit", 16);
		Submit(c.passwordInput, c, "OnPasswordSubmit");
		Submit(c.emailInput, c, "OnEmailSubmit");
		// Hide accepts any Component, so cancelButton can be passed as its transform. The create,
		// reset, cancel and email controls start hidden.
		Hide(c.createButton, c.resetButton, c.cancelButton.transform, c.emailInput);
	}

	static void InitialHeroSelect(GameObject root)
	{
		InitialHeroSelectController c = Controller<InitialHeroSelectController>(root);
		c.titleText.text = "CHOOSE YOUR FIRST HERO";
		c.infoText.text = "EACH HERO HAS ITS OWN BONUSES.";
		c.heroAVoxelator.transform.parent = c.heroA.transform;
		// With each voxelator under its hero, hiding or moving a hero carries its model along.
		c.heroBVoxelator.transform.parent = c.heroB.transform;
		Buttons(c, "heroASelect", "SelectHeroA", "heroBSelect", "SelectHeroB", "cancelButton", "CancelPressed", "createButton", "CreateHeroButtonPressed");
		Submit(c.heroNameInput, c, "OnUserHeroNamed", 16);
		Hide(c.heroASelect, c.heroBSelect, c.cancelButton, c.createButton, c.heroNameInput);
		// Besides being hidden, the create button starts disabled, so a tap on it is ignored until
		// the controller enables it.
		c.createButton.isEnabled = false;
	}

	static void Home(GameObject root)
	{
		HomeController c = Controller<HomeController>(root);
		Handlers(c, "OpenHelp", "LogoutButtonPressed", "ToggleAds");
		// Only the home panel starts onscreen, so Find and Screen reach the settings controls only
		// after that panel slides in.
		HomePanelController home = Panel<HomePanelController>(c, "homePanelController", true);
		Handlers(home, "OpenSettingsPanel", "OpenLeaderboards");
		SettingsController settings = Panel<SettingsController>(c, "settingsPanelController", false);
		Buttons(settings, "restorePurchasesButton", "RestorePurchasesPressed");
		Slider(settings.musicSlider, settings, "MusicSliderValueChanged");
		Slider(settings.sfxSlider, settings, "SFXSliderValueChanged");
		// Fill skips fields of slide panel types, so the controller's panel references are
		// assigned here.
		c.homePanelController = home;
		c.settingsPanelController = settings;
	}

	static void HeroSelect(GameObject root)
	{
		HeroSelectController c = Controller<HeroSelectController>(root);
		Handlers(c, "OpenHelp");
		UserHeroesPanelController heroes = Panel<UserHeroesPanelController>(c, "userHeroesPanelController", true);
		Buttons(heroes, "StatsButton", "ShowStatsPanel", "SkillsButton", "ShowSkillsPanel", "battleButton", "GoBattleButtonPressed", "HireHeroButton", "ShowHireHeroPanel");
		StatsPanelController stats = Panel<StatsPanelController>(c, "statsPanelController", false);
		foreach (string stat in new[] { "Strength", "Dexterity", "Intelligence", "Vitality" })
			Buttons(stats, "Add" + stat + "PointButton", "Add" + stat + "Point", "Remove" + stat + "PointButton", "Remove" + stat + "Point");
		UserHeroSkillsPanelController skills = Panel<UserHeroSkillsPanelController>(c, "skillsPanelController", false);
		for (int i = 1; i <= 3; i++)
		{
			// Fill gave the panel its own skill button and label children beside each slot's. This
			// loop merges them so that each slot object is the only button for that skill.
			SkillButtonController slot = (SkillButtonController)typeof(UserHeroSkillsPanelController).GetField("skill" + i + "ButtonController").GetValue(skills);
			FieldInfo held = typeof(UserHeroSkillsPanelController).GetField("skill" + i + "Button");
			// DestroyImmediate removes the old objects at once, so no duplicate skillNButton is
			// left for Find. One UIButton on the slot is then held by both fields, so enabling it
			// through either field affects the same button.
			UnityEngine.Object.DestroyImmediate(((UIButton)held.GetValue(skills)).gameObject);
			UnityEngine.Object.DestroyImmediate(slot.SkillButton.gameObject);
			slot.SkillButton = slot.gameObject.AddComponent<UIButton>();
			held.SetValue(skills, slot.SkillButton);
			FieldInfo label = typeof(UserHeroSkillsPanelController).GetField("skill" + i + "Label");
			UnityEngine.Object.DestroyImmediate(((UILabel)label.GetValue(skills)).gameObject);
			label.SetValue(skills, slot.SkillNameLabel);
			// After the rename, "tap skill1Button" reaches the slot, and its click calls
			// SkillSlotSelected on the panel.
			slot.gameObject.name = "skill" + i + "Button";
			Message(slot.gameObject, skills.gameObject, "SkillSlotSelected");
			slot.SelectedBackground.gameObject.SetActive(false);
		}
		Handlers(skills, "ShowBuySkillsPanel");
		HireHeroPanelController hire = Panel<HireHeroPanelController>(c, "hireHeroPanelController", false);
		Buttons(hire, "CreateHeroButton", "CreateHeroButtonPressed");
		Submit(hire.HeroNameInput, hire, "OnUserHeroNamed", 16);
		BuySkillsPanelController buy = Panel<BuySkillsPanelController>(c, "buySkillsPanelController", false);
		Buttons(buy, "buySkillButton", "BuySkillPressed");
		c.userHeroesPanelController = heroes;
		c.statsPanelController = stats;
		c.skillsPanelController = skills;
		c.hireHeroPanelController = hire;
		c.buySkillsPanelController = buy;
	}

	static void Scanner(GameObject root)
	{
		ScannerController c = Controller<ScannerController>(root);
		// Scan and rescan share a handler, and so do the two manual-entry buttons.
		Buttons(c, "ScanButton", "ButtonLaunchScanner", "RescanButton", "ButtonLaunchScanner", "ManualButton", "StartManualEntry",
			"ReManualButton", "StartManualEntry", "CancelManualEntryButton", "CancelManualEntry");
		// The battle button sends its message to the bottom bar object, whose BottomUIController
		// handles BattleButtonPressed.
		Message(c.BattleButton.gameObject, c.BottomMenuUI, "BattleButtonPressed");
		Handlers(c, "OpenHelp");
		// 14 characters is the longest GTIN length that Util.IsValidGtin accepts.
		Submit(c.ManualBarcodeInput, c, "ManualCodeEntrySubmit", 14);
		Hide(c.ManualBarcodeInput, c.CancelManualEntryButton);
	}

	static void Monsters(GameObject root)
	{
		MonstersController c = Controller<MonstersController>(root);
		Handlers(c, "OpenHelp");
		MonstersPanelController panel = Panel<MonstersPanelController>(c, "monstersPanelController", true);
		Buttons(panel, "battleButton", "GoBattleButtonPressed", "forgetMonsterButton", "ForgetMonster");
		c.monstersPanelController = panel;
	}

	static void Battle(GameObject root)
	{
		BattleController c = Controller<BattleController>(root);
		Handlers(c, "ButtonGoBackPressed");
		c.FightIntroLabel.transform.parent = c.FightIntroPanel.transform;
		c.player = Fighter(c, "player", true);
		c.monster = Fighter(c, "monster", false);
		// Fill skips Fighter fields, so the two fighters are linked to each other here.
		c.player.EnemyFighter = c.monster;
		c.monster.EnemyFighter = c.player;
		// Each fighter's HP bar and name label, made by Fill under the fighter, move under that
		// side's UI object.
		c.player.FighterHPBar.transform.parent = c.playerUI.transform;
		c.monster.FighterHPBar.transform.parent = c.monsterUI.transform;
		c.player.fighterNameLabel.transform.parent = c.playerUI.transform;
		c.monster.fighterNameLabel.transform.parent = c.monsterUI.transform;
	}

	static Fighter Fighter(BattleController battle, string name, bool isPlayer)
	{
		Fighter f = Child(battle.gameObject, name).AddComponent<Fighter>();
		f.battleController = battle;
		f.IsPlayer = isPlayer;
		// Fill then makes the four skills with their buttons. battleController is a scene type
		// that Fill never fills, so it is set first.
		Fill(f);
		string[] triggers = { "TriggerAttack", "TriggerSpecialSkill1", "TriggerSpecialSkill2", "TriggerSpecialSkill3" };
		Skill[] skills = { f.AttackSkill, f.SpecialSkill1, f.SpecialSkill2, f.SpecialSkill3 };
		for (int i = 0; i < 4; i++)
		{
			skills[i].SkillOwner = f;
			skills[i].IsPlayerSkill = isPlayer;
			SkillButtonController button = skills[i].ButtonController;
			// Player buttons are named after their trigger, such as TriggerAttack. The monster's
			// get a prefix, such as monsterTriggerAttack, so the names stay unique. Only the
			// player's buttons move under playerButtonsUI and call the fighter's trigger handlers.
			button.SkillButton.gameObject.name = isPlayer ? triggers[i] : name + triggers[i];
			if (isPlayer)
			{
				button.transform.parent = battle.playerButtonsUI.transform;
				Message(button.SkillButton.gameObject, f.gameObject, triggers[i]);
			}
		}
		return f;
	}

	static void BattleOver(GameObject root)
	{
		BattleOverController c = Controller<BattleOverController>(root);
		// Fill skips BottomUIController fields, so GameButtonsController is pointed at the bar
		// that Bars added.
		c.GameButtonsController = c.BottomMenuUI.GetComponent<BottomUIController>();
		Buttons(c, "RematchButton", "BattleButtonPressed");
		Handlers(c, "OpenHelp", "DismissOverlay");
	}

	static void Shop(GameObject root)
	{
		ShopController c = Controller<ShopController>(root);
		Handlers(c, "OpenHelp");
		ShopPanelSelectController select = Panel<ShopPanelSelectController>(c, "shopPanelSelectController", false);
		Buttons(select, "BuyIAPButton", "ShowBuyIAPPanel");
		// The shop opens on the IAP panel, and the select panel starts offscreen.
		IAPPanelController iap = Panel<IAPPanelController>(c, "iapPanelController", true);
		Buttons(iap, "buyButton", "BuyButtonPressed");
		c.shopPanelSelectController = select;
		c.iapPanelController = iap;
	}

	static void Test(GameObject root)
	{
		// Test gets only its controller, with no bars and nothing wired.
		Controller<TestSceneController>(root);
	}
}
