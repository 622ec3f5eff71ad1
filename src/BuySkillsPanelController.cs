/*
 * Lists the base skills the player does not own yet, lets them pick one and buys it for gold.
 * LoadContents starts the user-skill and base-skill loads and a layout coroutine that waits for
 * both loaded flags before it fills the grid. SelectSkill builds an unsaved level-1 user skill
 * from the clicked entry. BuySkillPressed saves that skill, charges gold, equips it in the first
 * empty hero slot and lays out the grid again. Filling a slot sets syncHero, which SyncSkills
 * turns into one queued hero save when the panel closes or is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using Prime31;

public class BuySkillsPanelController : SlidePanelController {

	public UIGrid skillsGrid;
	public UIDraggablePanel skillsPanel;
	public UIButton buySkillButton;
	
	private List<UIButton> SkillButtons;
	
	/// <summary>
	/// Holds the unowned base skills in the same order their buttons were added to skillsGrid,
	/// because SelectSkill indexes it by a button's child position and the two must stay in step.
	/// </summary>
	private List<ParseBaseSkill> availableBaseSkills;
	private HeroSelectController parentController;
	
	/// <summary>
	/// Built by SelectSkill and read by BuySkillPressed, and null until a skill has been selected.
	/// </summary>
	private ParseUserSkill newlyCreatedUserSkill;
	private ParseBaseSkill newSkillBaseSkill;

	/// <summary>
	/// Set when a bought skill is placed in one of the hero's three slots, meaning the hero still
	/// needs saving.
	/// </summary>
	private bool syncHero = false;


	/// <summary>
	/// Both load coroutines start on every open, and the buy button stays disabled until
	/// SelectSkill enables it.
	/// </summary>
	public override void LoadContents() {
		syncHero = false;
		buySkillButton.isEnabled = false;
		parentController = (HeroSelectController)parentSceneController;
		parentController.titleLabel.text = "SKILLS";
		parentController.infoLabel.text = "Loading skills ...";
		StartCoroutine( ParseController.Instance.LoadUserSkills( null ) );
		StartCoroutine( ParseController.Instance.LoadBaseSkills( null ) );
		StartCoroutine( LayoutSkillsGrid() );
	}
	
	public override void ClosePanel() {
		buySkillButton.isEnabled = false;
		SyncSkills();
		SwitchPanel( this, parentController.skillsPanelController);
	}
	
	private void OnDestroy() {
		SyncSkills();
	}
	
	/// <summary>
	/// Clearing the flag before queuing means that a close followed by OnDestroy queues the hero
	/// only once.
	/// </summary>
	private void SyncSkills() {
		if( syncHero == true ) {
			syncHero = false;
			Debug.Log("hero skill slot filled, syncing hero");
			ParseController.Instance.syncManager.AddObjectToSaveCache( ParseController.Instance.currentUserHero );
		}
	}



//  PRIVATE METHODS


	private IEnumerator LayoutSkillsGrid() {
	
		// Old buttons are cleared before the wait, so the grid stays empty while the loads run.
		Radical.DestroyChildren(skillsGrid.transform);
	
		// Polls once per frame until both collections report loaded, with no timeout.
		while(!ParseController.Instance.baseSkillsLoaded || !ParseController.Instance.userSkillsLoaded)
			yield return null;
		
		parentController.infoLabel.text = "More expensive skills level up to be more powerful!";
		availableBaseSkills = new List<ParseBaseSkill>();
		int i = 0;
		foreach(ParseBaseSkill baseSkill in ParseController.Instance.baseSkills) {
			bool foundMatch = false;
			// A base skill counts as owned when any user skill has the same SkillName, so a bought
			// skill drops out of the list on the next layout.
			foreach( ParseUserSkill userSkill in ParseController.Instance.userSkills) {
				if(userSkill.SkillName == baseSkill.SkillName) {
					foundMatch = true;
				}
			}

			if(!foundMatch) {
				availableBaseSkills.Add(baseSkill);
				GameObject newBaseSkillButton = AddItemToGrid(baseSkill.AssetName, 
				                                              skillsGrid, 
				                                              "SelectSkill", 
				                                              "[FFFF00]" + Extensions.KiloFormat(baseSkill.GoldCost) + "G" , 
				                                              false, 
				                                              "skills");
				// Four-digit padding keeps name order equal to add order, e.g. index 9 gives
				// "0009. ", which sorts before "0010. ".
				newBaseSkillButton.name = i.ToString("D4")  + ". " + newBaseSkillButton.name;
				i++;
			}
		}
		
		// Reposition and ResetPosition run one frame later rather than in the frame that rebuilt
		// the children.
		yield return null;
		
		skillsGrid.Reposition();
		skillsPanel.ResetPosition();
	}
	
	
	private void SelectSkill( GameObject selected ) {
	
		buySkillButton.isEnabled = true;
		
		// Clicking the button that is already selected does nothing more. The click arrives from a
		// child of the button object, which is why the code looks up the parent.
		if( selected.transform.parent.gameObject != null && selected.transform.parent.gameObject != cacheSelectedButton ) {
		
			if( cacheSelectedButton != null ) {
				cacheSelectedButton.GetComponent<PixelImageButton>().SetSelected(false);
			}
			
			cacheSelectedButton = selected.transform.parent.gameObject;
			cacheSelectedButton.GetComponent<PixelImageButton>().SetSelected(true);
			
			int i = 0;
			string infoString = string.Empty;
			// Walks the grid children in order and uses the counter as the index into
			// availableBaseSkills, e.g. the third child maps to availableBaseSkills[2].
			foreach(Transform child in skillsGrid.transform) {
				if( child.gameObject == selected.transform.parent.gameObject ) {
					ParseBaseSkill baseSkill = availableBaseSkills[i];
					// The new skill starts at level 1 and copies its stats from the base skill,
					// and it is not saved until BuySkillPressed.
					newlyCreatedUserSkill = new ParseUserSkill() {
						AssetName = baseSkill.AssetName,
						SkillName = baseSkill.SkillName,
						Level = 1,
						PowerLevel = baseSkill.PowerLevel,
						BaseMultiplier = baseSkill.BaseMultiplier,
						PerLevelMultiplier = baseSkill.PerLevelMultiplier,
						UserId = ParseController.Instance.currentUser,
						Element = baseSkill.Element,
						
						Ticks = baseSkill.Ticks,
						Frequency = baseSkill.Frequency,
						Healing = baseSkill.Healing,
						Physical = baseSkill.Physical
					};
					
					infoString = baseSkill.GetInfoDisplayString();
					newSkillBaseSkill = baseSkill;
					break;
				}
				i++;
			}
			
			parentController.DisplayItem("skills", newlyCreatedUserSkill.AssetName, newlyCreatedUserSkill.SkillName, infoString);
			parentController.titleLabel.text = newlyCreatedUserSkill.SkillName;
		}
	}
	

	
	private void BuySkillPressed() {
		buySkillButton.isEnabled = false;
		ParseBarcodeWarsUser user = ParseController.Instance.currentUser;
		// Locals, so selecting another skill while the save runs changes nothing about this one.
		ParseUserSkill newlyCreatedUserSkill = this.newlyCreatedUserSkill;
		ParseBaseSkill newSkillBaseSkill = this.newSkillBaseSkill;
		// Gold is checked here but subtracted only after the skill save succeeds.
		if( user.Gold < newSkillBaseSkill.GoldCost ) {
			GameController.Instance.AddErrorDialog("OOPS!\nYOU DON'T HAVE ENOUGH GOLD FOR THIS SKILL.\nGOLD IS WON FROM FIGHTING MONSTERS AND COMPLETING QUESTS, OR YOU CAN BUY GOLD IN THE SHOP.");
		} else {
			// valid buy, just finish up here
			
			newlyCreatedUserSkill.SaveAsync().ContinueWith(skillT => {
				if( skillT.IsFaulted ) {
					GameController.ForceLoginFromTaskError(skillT, "FAILED TO SYNC\n\n" );
				} else {
					// The success work runs inside Loom.QueueOnMainThread because it changes Unity
					// objects and starts a coroutine.
					Loom.QueueOnMainThread( () => {
						Debug.Log("skill " + newlyCreatedUserSkill.SkillName + " added for user");

						user.Gold -= newSkillBaseSkill.GoldCost;
						user.UserSkills.Add(newlyCreatedUserSkill);
						
						// user syncs always
						ParseController.Instance.Save(ParseController.Instance.currentUser, "saved user as bought skills", "FAILED TO SYNC USER", true);

						Debug.Log( "adding skill with objectId: " + newlyCreatedUserSkill.ObjectId );
						
						ParseUserHero hero = ParseController.Instance.currentUserHero;
						
						// Slots are tried in order 1, 2, 3 and the skill goes into the first empty
						// one. With all three filled the skill is only owned, and syncHero is left
						// as it was.
						if( hero.UserSkill1 == null ) {
							hero.UserSkill1 = newlyCreatedUserSkill;
							syncHero = true;
							GameController.Instance.AddGameDialog(new string[] {
								"SKILL BOUGHT!\n\n[00CC00]" + 
								hero.HeroName + 
								"[-] EQUIPPED [00CC00]" + 
								newlyCreatedUserSkill.SkillName + 
								"[-] IN SKILL SLOT 1."
							});
						} else if( hero.UserSkill2 == null ) {
							hero.UserSkill2 = newlyCreatedUserSkill;
							syncHero = true;
							GameController.Instance.AddGameDialog(new string[] {
								"SKILL BOUGHT!\n\n[00CC00]" + 
								hero.HeroName + 
								"[-] EQUIPPED [00CC00]" + 
								newlyCreatedUserSkill.SkillName + 
								"[-] IN SKILL SLOT 2."
							});
						} else if( hero.UserSkill3 == null ) {
							hero.UserSkill3 = newlyCreatedUserSkill;
							syncHero = true;
							GameController.Instance.AddGameDialog(new string[] {
								"SKILL BOUGHT!\n\n[00CC00]" + 
								hero.HeroName + 
								"[-] EQUIPPED [00CC00]" + 
								newlyCreatedUserSkill.SkillName + 
								"[-] IN SKILL SLOT 3."
							});
						} else {
							GameController.Instance.AddGameDialog(new string[] {
								"SKILL BOUGHT!\n\n[00CC00]" + 
								hero.HeroName + 
								"[-] CURRENTLY HAS ALL SKILL SLOTS FILLED, IF YOU WANT TO EQUIP [00CC00]" + 
								newlyCreatedUserSkill.SkillName + 
								"[-] GO TO THE HEROES SCREEN."
							});
						}
						
						
						// Adding the skill to the cached user skills before the new layout removes
						// it from the grid.
						ParseController.Instance.userSkills.Add(newlyCreatedUserSkill);
						StartCoroutine( LayoutSkillsGrid() );
						parentController.SetupTopUI();
					});

				}
			});
		}
	}
	

	
}
