/*
 * Shows the base heroes the player has not hired yet and lets them hire one for gold under a
 * chosen name. LoadContents starts whichever hero loads are not done, then a layout coroutine that
 * waits for both. BaseHeroSelected turns the clicked entry into an unsaved user hero and reveals
 * the name input. OnUserHeroNamed reveals the create button once a name is typed, and
 * CreateHeroButtonPressed charges gold, saves the hero, makes it the current hero and rebuilds the
 * grid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using Prime31;

public class HireHeroPanelController : SlidePanelController {
	
	public UIGrid baseHeroGrid;
	public UIDraggablePanel baseHeroPanel;
	public UIInput HeroNameInput;
	public UIButton CreateHeroButton;
	
	/// <summary>
	/// Kept in the same order as the buttons in baseHeroGrid, because BaseHeroSelected indexes it
	/// by child position.
	/// </summary>
	private List<ParseBaseHero> availableBaseHeroes = new List<ParseBaseHero>();
	private HeroSelectController parentController;
	
	/// <summary>
	/// Cost of the last selected base hero, and zero until a selection is made.
	/// </summary>
	private int newHeroGoldCost;
	
	public ParseUserHero newlyCreatedUserHero;
	
	
	/// <summary>
	/// Clears the name input, the preview and the selection highlight, so the next open starts with
	/// no hero selected.
	/// </summary>
	public override void ClosePanel() {
		HeroNameInput.text = string.Empty;
		parentController.voxelator.CleanReset();
		
		if( cacheSelectedButton != null ) {
			cacheSelectedButton.GetComponent<PixelImageButton>().SetSelected(false);
			cacheSelectedButton = null;
		}
		
		SwitchPanel( this, parentController.userHeroesPanelController);
	}
	
	public override void LoadContents() {
		parentController = (HeroSelectController)parentSceneController;
		parentController.titleLabel.text = "NEW HERO";
		parentController.infoLabel.text = "Loading heroes ...";
		
		// The name input and the create button stay hidden until a hero is selected and named.
		HeroNameInput.gameObject.SetActive(false);
		CreateHeroButton.gameObject.SetActive(false);
		
		if( !ParseController.Instance.baseHeroesLoaded )
			StartCoroutine( ParseController.Instance.LoadBaseHeroes(null) );
			
		if( !ParseController.Instance.userHeroesLoaded )
			StartCoroutine( ParseController.Instance.LoadUserHeroes(null) );
					
		StartCoroutine( LayoutBaseHeroesGrid() );
		
	}
	
	private IEnumerator LayoutBaseHeroesGrid() {
		// Polls every frame until both loaded flags are set.
		while(!ParseController.Instance.userHeroesLoaded || !ParseController.Instance.baseHeroesLoaded)
			yield return null;
		
		parentController.infoLabel.text = "Select a hero to hire.\nMore expensive heroes have more powerful bonuses!";
		
		Radical.DestroyChildren( baseHeroGrid.transform );
		availableBaseHeroes = new List<ParseBaseHero>();
		
		int i=0;
		foreach(ParseBaseHero baseHero in ParseController.Instance.baseHeroes) {
			bool foundMatch = false;
			foreach(ParseUserHero userHero in ParseController.Instance.userHeroes) {
				// Ownership is matched on AssetName, so each base hero can be hired at most once.
				if(userHero.AssetName == baseHero.AssetName) {
					foundMatch = true;
				}
			}
			
			// add available hero
			if(!foundMatch) {
				GameObject baseHeroButton = AddItemToGrid( baseHero.AssetName , 
				                                  baseHeroGrid , 
				                                  "BaseHeroSelected", 
				                                  "[FFFF00]" + Extensions.KiloFormat(baseHero.GoldCost) + "G[-]" , 
				                                  false, 
				                                  "heroes" );
				baseHeroButton.name = i.ToString("D4")  + ". " + baseHeroButton.name;
				availableBaseHeroes.Add(baseHero);
				i++;
			}
			
		}
		
		yield return null;
		baseHeroGrid.Reposition();
		baseHeroPanel.ResetPosition();
		
		// i counts the buttons added, so zero means every base hero is already hired.
		if(i==0)
			GameController.Instance.AddErrorDialog("CURRENTLY NO OTHER HEROES TO HIRE, LOOK OUT FOR NEW HEROES IN UPCOMING GAME UPDATES!");
		
	}
	
	private void BaseHeroSelected( GameObject selected ) {
		if( selected.transform.parent.gameObject != null && selected.transform.parent.gameObject != cacheSelectedButton ) {

			if( cacheSelectedButton != null ) {
				cacheSelectedButton.GetComponent<PixelImageButton>().SetSelected(false);
			}
			cacheSelectedButton = selected.transform.parent.gameObject;
			cacheSelectedButton.GetComponent<PixelImageButton>().SetSelected(true);
			
			int i = 0;
			// The loop has no break and runs over all children, with the counter mapping child
			// position to availableBaseHeroes, e.g. the first child uses index 0.
			foreach(Transform child in baseHeroGrid.transform) {
				if( child.gameObject == selected.transform.parent.gameObject ) {
					ParseBaseHero baseHero = availableBaseHeroes[i];
					newHeroGoldCost = baseHero.GoldCost;
					newlyCreatedUserHero = new ParseUserHero() {
						AssetName = baseHero.AssetName,
						STR = baseHero.STR,
						DEX = baseHero.DEX,
						INT = baseHero.INT,
						VIT = baseHero.VIT,
						BonusXP = baseHero.BonusXP,
						BonusGold = baseHero.BonusGold,
						BonusMagicalDamage = baseHero.BonusMagicalDamage,
						BonusPhysicalDamage = baseHero.BonusPhysicalDamage,
						UserId = ParseController.Instance.currentUser,
						HeroName = string.Empty,
						Element = baseHero.Element,
						Fights = 0,
						Wins = 0
					};
				}
				i++;
			}
			
			HeroNameInput.gameObject.SetActive( true );
			// The create button is hidden again on each new selection, so a name has to be entered
			// through OnUserHeroNamed every time.
			CreateHeroButton.gameObject.SetActive( false );
			
			parentController.DisplayItem("heroes", newlyCreatedUserHero.AssetName, newlyCreatedUserHero.HeroName, newlyCreatedUserHero.BaseHeroStatsString() );
			parentController.titleLabel.text = string.Empty;
			
			
		}
	}

	private void OnUserHeroNamed() {
		// An empty name leaves the create button hidden.
		if( HeroNameInput.text != string.Empty ) {
			CreateHeroButton.gameObject.SetActive(true);
			parentController.titleLabel.text = HeroNameInput.text;
		}
	}
	
	private void CreateHeroButtonPressed() {
		ParseBarcodeWarsUser user = ParseController.Instance.currentUser;
		if( user.Gold < newHeroGoldCost ) {
			GameController.Instance.AddErrorDialog("OOPS!\nYOU DON'T HAVE ENOUGH GOLD FOR THIS HERO.\nGOLD IS WON FROM FIGHTING MONSTERS AND COMPLETING QUESTS, OR YOU CAN BUY GOLD IN THE SHOP.");
		} else {
			
			Debug.Log("creating hero!");
			
			newlyCreatedUserHero.HeroName = HeroNameInput.text;
			CreateHeroButton.gameObject.SetActive(false);
			HeroNameInput.text = string.Empty;
			HeroNameInput.gameObject.SetActive(false);
			
			// Gold is subtracted locally before the save starts, and the failure branch only
			// forces a login.
			user.Gold -= newHeroGoldCost;

			newlyCreatedUserHero.SaveAsync().ContinueWith(heroT => {
				if( heroT.IsFaulted) {
					Loom.QueueOnMainThread( () => {
						GameController.ForceLoginFromTaskError(heroT, "SYNC FAILED:\n\n" );
					});
				} else {
					Loom.QueueOnMainThread( () => {
						Debug.Log("added hero and set it to be users current hero");
						ParseController.Instance.UpdateCurrentUserHero(newlyCreatedUserHero);
						// Creates the cached hero list if it is still null, so the new hero can be
						// added to it.
						if(ParseController.Instance.userHeroes == null) ParseController.Instance.userHeroes = new List<ParseUserHero>();
						ParseController.Instance.userHeroes.Add(newlyCreatedUserHero);

						GameController.Instance.AddGameDialog(new string[] {
							"WOOHOO!\n[00CC00]" + 
							newlyCreatedUserHero.HeroName + 
							"[-] IS NOW YOUR CURRENT HERO."
						});

						// The new layout drops the hired hero from the grid because it is now in
						// userHeroes.
						StartCoroutine( LayoutBaseHeroesGrid() );
						parentController.SetupTopUI();
					});
				}
			});
			
		}
		
	}
	
}
