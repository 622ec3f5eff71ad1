/*
 * Drives the hero screen, which shows the current hero as a rotatable voxel model beside title and
 * info labels and hosts the slide panels for heroes, stats, skills, hiring and skill buying. Awake
 * locks panel buttons, makes sure a Parse user exists, through a coroutine login if needed, then
 * LoadHeroes either shows the current hero or runs the tutorial and loads the hero list panel.
 * DisplayItem is the shared way panels put an image and text on screen, and it rebuilds the voxel
 * model only when the asset changes.
 */
using UnityEngine;
using System.Collections;
using Parse;
using System.Collections.Generic;

public class HeroSelectController : SceneController {

    public Voxelator voxelator;
    public UILabel titleLabel;
    public UILabel infoLabel;
	
	public SlidePanelController userHeroesPanelController;
	public SlidePanelController statsPanelController;
	public SlidePanelController skillsPanelController;
	public SlidePanelController hireHeroPanelController;
	public SlidePanelController buySkillsPanelController;
    public TweenPosition itemTweenPositionIn;
	
	private void Awake() {
		
		// The heroes panel is reached through its concrete type, so the serialized panel must
		// really be a UserHeroesPanelController or the cast throws; its texture, battle button,
		// stats and skills buttons stay locked until heroes load.
		UserHeroesPanelController userHeroesPanel = (UserHeroesPanelController)userHeroesPanelController;
		userHeroesPanel.monsterTexture.gameObject.SetActive(false);
		userHeroesPanel.battleButton.gameObject.SetActive(false);
		userHeroesPanel.StatsButton.isEnabled = false;
		userHeroesPanel.SkillsButton.isEnabled = false;
		
		
		SetupTopUI();
		
		// The bottom menu's Heroes button is disabled while this screen is open.
		BottomMenuUI.GetComponent<BottomUIController>().HeroesButton.isEnabled = false;
		
		voxelator.CleanReset();
		titleLabel.text			= "HEROES";
        infoLabel.text			= "Loading heroes ...";
		
		// Without a logged-in user, LoadHeroes is passed as the callback of the backdoor-login
		// coroutine; otherwise it runs straight away.
		if (ParseController.Instance.currentUser == null) {
			StartCoroutine( ParseController.Instance.BackdoorLogin(LoadHeroes) );
		} else {
			LoadHeroes();	
		}
		
	}
	
	private void OpenHelp()
	{
		
		GameController.Instance.AddGameDialog(new string[]{ "ON THIS SCREEN YOU CAN SELECT A HERO TO FIGHT WITH. DIFFERENT HEROES HAVE DIFFERENT BONUSES.", "WHEN YOUR ACCOUNT LEVELS UP YOU GAIN STAT POINTS THAT YOU AN GIVE TO ALL YOUR HEROES.", "BUY MORE POWERFUL SKILLS TO DO MORE DAMAGE IN BATTLE. SKILLS LEVEL UP JUST LIKE YOUR ACCOUNT SO THEY BECOME MORE POWERFUL THE MORE YOU USE THEM." } );
	}
	
	
	private void LoadHeroes()
	{
		SetupTopUI();
		
		// A missing hero or one without an asset name goes to the tutorial; the hero list panel
		// still loads afterwards in both cases.
		if (ParseController.Instance.currentUserHero == null ||
			ParseController.Instance.currentUserHero.AssetName == null)
		{
			StartCoroutine(  ShowTutorial() );
		} else {
			DisplayItem("heroes", ParseController.Instance.currentUserHero.AssetName, 
							ParseController.Instance.currentUserHero.HeroName, 
							ParseController.Instance.currentUserHero.UserHeroStatsString() );
		}
		
		userHeroesPanelController.LoadContents();
	}
	
	
	
	
	/// <summary>
	/// Waits half a second before changing the info text and opening the two-page tutorial dialog.
	/// </summary>
	private IEnumerator ShowTutorial()
	{
		
		yield return new WaitForSeconds(0.5f);
		infoLabel.text			= "Heroes can be hired in the SHOP.";
		
		GameController.Instance.AddGameDialog( new string[]{ "THIS IS THE [00CC00]HEROES[-] SCREEN. WHEN YOU'VE HIRED A HERO IN THE [00CC00]SHOP[-] THEY'LL APPEAR HERE.", "AS YOU GET MORE POWERFUL AND LEVEL-UP SO WILL YOUR HEROES. WITH GOLD YOU CAN BUY MORE POWERFUL SKILLS AND AS YOU LEVEL UP YOU CAN APPLY STAT POINTS TO YOUR HIRED HEROES." } );
	
	}
	
	
	
	// Use this for initialization
	void Start ()
	{
		
		Flurry.LogEvent("Screen - Hero Select");
		FadeIn();
	}
	
	
	public void DisplayItem(string directory, string assetName, string title, string infoText)
    {
		// Labels are always updated, but the model is rebuilt only when the texture name differs
		// from assetName; for example, DisplayItem("heroes", name, …) loads "Images/heroes/" +
		// name, and a second call with the same name keeps the current model and rotation.
		titleLabel.text				= title;
        infoLabel.text				= infoText;
		
		if (voxelator.SourceImage == null || voxelator.SourceImage.name != assetName)
		{
			voxelator.CleanReset();
			voxelator.SourceImage 		= (Texture2D)Resources.Load("Images/" + directory + "/" + assetName);
			voxelator.Voxelate();
			// A new model starts unrotated and without leftover spin, and the entry tween plays
			// from its start.
			voxelator.transform.localRotation = Quaternion.identity;
			
			voxelator.gameObject.GetComponent<RotateOnDrag>().CurrentSpinSpeed = Vector3.zero;
			
			itemTweenPositionIn.Reset();
        	itemTweenPositionIn.Play(true);
		}        
    }
	
	
	
	public void ShowGameUI()
	{
		// Runs only while TopUI is inactive, so repeated calls do not restart the fades; both top
		// and bottom panels fade from alpha 0 to 1 over half a second.
		if (TopUI.activeInHierarchy == false)
		{
			SetupTopUI();
			
			TopUI.SetActive(true);
			TopUI.GetComponent<UIPanel>().alpha = 0f;
			TweenAlpha.Begin(TopUI, 0.5f, 1);
			
			BottomMenuUI.SetActive(true);
			BottomMenuUI.GetComponent<UIPanel>().alpha = 0f;
			TweenAlpha.Begin(BottomMenuUI, 0.5f, 1);
			
		}	
		
	}
		
}
