/*
 * Manages a hero's three skill slots and the grid of the player's other skills. LoadContents hides
 * the slot buttons and starts loading the player's skills; when that finishes, LayoutSkillsGrid
 * fills the slots from ParseController's equipped skills and lists every remaining skill. Tapping
 * a slot chooses it as the target through skillSlotToReplace, and then tapping a grid skill
 * assigns it to that slot on the current hero and rebuilds the grid. Changes are marked in
 * skillsChanged and pushed once through SyncSkills when the panel closes or is destroyed.
 */
using UnityEngine;
using Parse;
using System.Collections.Generic;

public class UserHeroSkillsPanelController : SlidePanelController {
	
	public UILabel skill1Label;
	public UILabel skill2Label;
	public UILabel skill3Label;
	
	public UIButton skill1Button;
	public UIButton skill2Button;
	public UIButton skill3Button;
	
	public SkillButtonController skill1ButtonController;
	public SkillButtonController skill2ButtonController;
	public SkillButtonController skill3ButtonController;
	
	public ParseUserHero currentHero;
	
	public bool skillsChanged = false;
	
	public UIGrid availableSkillsGrid;
	public UIDraggablePanel availableSkillsPanel;
	
	
	
	/// <summary>
	/// Parallel to the grid's children: the skill at index n belongs to the nth child, which
	/// AvailableSkillSelected depends on.
	/// </summary>
	private List<ParseUserSkill> availableSkills;
	private HeroSelectController parentController;
	
	/// <summary>
	/// Slot chosen for replacement, 1 to 3, or -1 when no slot is highlighted.
	/// </summary>
	private int skillSlotToReplace = -1;
	
	public override void LoadContents()
	{
		
		// Slot buttons stay hidden until skills have loaded and ShowHeroEquippedSkills shows them
		// again.
		skill1Button.gameObject.SetActive(false);
		skill2Button.gameObject.SetActive(false);
		skill3Button.gameObject.SetActive(false);
		
		parentController = (HeroSelectController)parentSceneController;
		
		
		parentController.voxelator.CleanReset();
		currentHero			= ParseController.Instance.currentUserHero;
		
		parentController.titleLabel.text			= "SKILLS";
        parentController.infoLabel.text			= "Loading skills ...";
		
		// GoToGridLayout runs only after the coroutine has loaded the player's skills.
		StartCoroutine( ParseController.Instance.LoadUserSkills(GoToGridLayout));
		
	}
	
	
	public override void ClosePanel()
	{
		SwitchPanel(this, parentController.userHeroesPanelController);
		// All slot highlights and the chosen slot are reset, so reopening starts with nothing
		// selected.
		skill1ButtonController.SelectedBackground.gameObject.SetActive(false);
		skill2ButtonController.SelectedBackground.gameObject.SetActive(false);
		skill3ButtonController.SelectedBackground.gameObject.SetActive(false);
		skillSlotToReplace = -1;
		SyncSkills();
	}
	
	
	private void OnDestroy()
	{
		SyncSkills();
	}
	
	
	private void SyncSkills()
	{
		// The flag is cleared before the updates, so a close followed by destruction triggers only
		// one UpdateSenseiMonster and one save-cache entry.
		if (skillsChanged == true)
		{
			skillsChanged = false;
			ParseController.Instance.UpdateSenseiMonster();
			
			ParseController.Instance.syncManager.AddObjectToSaveCache(currentHero);
		}
	}
	
	
	
	
	private void ShowHeroEquippedSkills()
	{
		// An empty slot hides its image and shows a "SKILL n" placeholder through the button's own
		// SkillNameLabel; a filled slot writes its name through the matching skill label field.
		if (ParseController.Instance.heroEquippedSkill1 != null)
		{
			SetSkillButton(skill1Button, skill1Label, ParseController.Instance.heroEquippedSkill1);
		} else {
			skill1Button.GetComponent<SkillButtonController>().SkillImage.gameObject.SetActive(false);
			skill1Button.GetComponent<SkillButtonController>().SkillNameLabel.text = "SKILL 1";
		}
		
		if (ParseController.Instance.heroEquippedSkill2 != null)
		{
			SetSkillButton(skill2Button, skill2Label, ParseController.Instance.heroEquippedSkill2);
		} else {
			skill2Button.GetComponent<SkillButtonController>().SkillImage.gameObject.SetActive(false);
			skill2Button.GetComponent<SkillButtonController>().SkillNameLabel.text = "SKILL 2";
		}
		
		if (ParseController.Instance.heroEquippedSkill3 != null)
		{
			SetSkillButton(skill3Button, skill3Label, ParseController.Instance.heroEquippedSkill3);
		} else {
			skill3Button.GetComponent<SkillButtonController>().SkillImage.gameObject.SetActive(false);
			skill3Button.GetComponent<SkillButtonController>().SkillNameLabel.text = "SKILL 3";
		}
		skill1Button.gameObject.SetActive(true);
		skill2Button.gameObject.SetActive(true);
		skill3Button.gameObject.SetActive(true);
	}
	
	
	private void SetSkillButton(UIButton button, UILabel buttonLabel, ParseUserSkill skill)
	{
		
		// The sprite is named after the skill's asset, and MakePixelPerfect resizes it to that
		// sprite's native pixel size.
		UISprite skillSprite	= button.GetComponent<SkillButtonController>().SkillImage;
		skillSprite.gameObject.SetActive(true);
		skillSprite.spriteName	= skill.AssetName;
		skillSprite.MakePixelPerfect();
		
		buttonLabel.text		= skill.SkillName;
		
	}
	
	
	private void GoToGridLayout()
	{
		parentController.infoLabel.text			= "Select a current skill slot to change the equipped skill. To learn new skills tap the 'TRAIN SKILLS' button.";
	
		LayoutSkillsGrid();
	}
	
	
	
	private void ShowBuySkillsPanel()
	{
		// The voxel model is cleared before switching so the buy-skills panel starts with an empty
		// preview.
		parentController.voxelator.CleanReset();
		SwitchPanel(this, parentController.buySkillsPanelController);
	}
		
	
	
	private void LayoutSkillsGrid()
	{
		
		// Equipped skills are refreshed first, since both the slot buttons and the filter below
		// rely on heroEquippedSkill1 to 3.
		ParseController.Instance.SetEquippedHeroSkills();
		
		ShowHeroEquippedSkills();
		
		Radical.DestroyChildren(availableSkillsGrid.transform);
		
		availableSkills = new List<ParseUserSkill>();
		
		int thisSkillIndex		= 0;
		
		foreach(ParseUserSkill skill in ParseController.Instance.userSkills)
		{
			// A skill matching any equipped skill by ObjectId is left out, so each skill appears
			// either in a slot or in the grid, never in both.
			if (ParseController.Instance.heroEquippedSkill1 != null 
					&& skill.ObjectId == ParseController.Instance.heroEquippedSkill1.ObjectId)
			{
				
			}
			else if ( ParseController.Instance.heroEquippedSkill2 != null
							&& skill.ObjectId == ParseController.Instance.heroEquippedSkill2.ObjectId)
			{
				
			}
			else if ( ParseController.Instance.heroEquippedSkill3 != null
							&& skill.ObjectId == ParseController.Instance.heroEquippedSkill3.ObjectId)
			{
				
			}
			else
			{
				
                    GameObject newItem = AddItemToGrid(
						skill.AssetName, 
						availableSkillsGrid, 
						"AvailableSkillSelected", 
						skill.GetShortEffectInfoString(),
						false,
						"skills"
					);
				
				// The four-digit index keeps item names in list order; for example, index 12 gives
				// "0012. ", which sorts after "0002. ".
				newItem.name = thisSkillIndex.ToString("D4") + ". " + newItem.name;
				availableSkills.Add(skill);
				thisSkillIndex++;
				
			}
		}
		
		availableSkillsGrid.Reposition();
		availableSkillsPanel.ResetPosition();
		
	}
	
	
	private void AvailableSkillSelected( GameObject selected)
	{
		
		// The tapped object is a child of the grid item, so its parent is what gets selected;
		// tapping the item already selected does nothing.
		if (selected.transform.parent.gameObject != null 
				&& selected.transform.parent.gameObject != cacheSelectedButton)
		{
			
			if (cacheSelectedButton != null)
			{
				cacheSelectedButton.GetComponent<PixelImageButton>().SetSelected(false);
			}
			
			cacheSelectedButton = selected.transform.parent.gameObject;
			
			cacheSelectedButton.GetComponent<PixelImageButton>().SetSelected(true);
			
			
			
			
			int counter				= 0;
			
			ParseUserSkill skill	= null;
			
			// The selected item's position among the grid's children is the index into
			// availableSkills; if it is not found, skill stays null and nothing more happens.
			foreach(Transform child in availableSkillsGrid.transform)
			{
			
				if (child.gameObject == selected.transform.parent.gameObject)
				{
					skill = availableSkills[counter];
					
					// The chosen skill goes into the hero's slot matching skillSlotToReplace; with
					// -1 it is only shown, not equipped.
					switch (skillSlotToReplace)
					{
					case 1:
						currentHero.UserSkill1 = skill;
						break;
					case 2:
						currentHero.UserSkill2 = skill;
						break;
					case 3:
						currentHero.UserSkill3 = skill;
						break;
					default:
						break;
					}	
					
					break;
				}
				
				counter++;
				
			}
			
			if (skill != null)
			{
				parentController.DisplayItem("skills", skill.AssetName, skill.SkillName, skill.GetInfoDisplayString() );
				
				// After an assignment the grid is rebuilt so the equipped skills leave the list;
				// skillSlotToReplace stays set, so the next grid tap replaces the same slot again.
				if (skillSlotToReplace > 0)
				{
					skillsChanged = true;
					LayoutSkillsGrid();
				}
			}
			
		}
		
	}
	
	
	
	private void SkillSlotSelected(GameObject selected)
	{
		// Grid selection is cleared so a slot tap and a grid highlight are never shown together.
		if (cacheSelectedButton != null)
		{
			cacheSelectedButton.GetComponent<PixelImageButton>().SetSelected(false);
			cacheSelectedButton = null;
		}
		
		GameObject skill1ButtonSelected		= skill1ButtonController.SelectedBackground.gameObject;
		GameObject skill2ButtonSelected		= skill2ButtonController.SelectedBackground.gameObject;
		GameObject skill3ButtonSelected		= skill3ButtonController.SelectedBackground.gameObject;
		
		if (selected == skill1Button.gameObject)
		{
			if (ParseController.Instance.heroEquippedSkill1 != null) 
			{
				
					
				parentController.DisplayItem("skills", ParseController.Instance.heroEquippedSkill1.AssetName, 
								ParseController.Instance.heroEquippedSkill1.SkillName, 
								ParseController.Instance.heroEquippedSkill1.GetInfoDisplayString() );
			}
			else
			{
				BlankParentControllerInfo();
			}
			// Tapping a slot whose highlight is already on turns it off and sets the target to -1;
			// otherwise it becomes the target. For example, tapping slot 2 twice gives 2 and then
			// -1, and the other two highlights always go off.
			if (skill1ButtonSelected.activeInHierarchy)
			{
				skillSlotToReplace = -1;	
			} else {
				skillSlotToReplace = 1;
			}
			skill1ButtonSelected.SetActive(!skill1ButtonSelected.activeInHierarchy);
			skill2ButtonSelected.SetActive(false);
			skill3ButtonSelected.SetActive(false);	
		}
		else if ( selected == skill2Button.gameObject)
		{	
			if (ParseController.Instance.heroEquippedSkill2 != null) 
			{
				
				parentController.DisplayItem("skills", ParseController.Instance.heroEquippedSkill2.AssetName, 
								ParseController.Instance.heroEquippedSkill2.SkillName, 
								ParseController.Instance.heroEquippedSkill2.GetInfoDisplayString() );
			}
			else
			{
				BlankParentControllerInfo();
			}
			if (skill2ButtonSelected.activeInHierarchy)
			{
				skillSlotToReplace = -1;
			} else {
				skillSlotToReplace = 2;
			}
			skill2ButtonSelected.SetActive(!skill2ButtonSelected.activeInHierarchy);
			skill1ButtonSelected.SetActive(false);
			skill3ButtonSelected.SetActive(false);	
		}
		else if ( selected == skill3Button.gameObject)
		{	
			if (ParseController.Instance.heroEquippedSkill3 != null) 
			{
				
				parentController.DisplayItem("skills", ParseController.Instance.heroEquippedSkill3.AssetName, 
								ParseController.Instance.heroEquippedSkill3.SkillName, 
								ParseController.Instance.heroEquippedSkill3.GetInfoDisplayString() );
			}
			else
			{
				BlankParentControllerInfo();
			}
			if (skill3ButtonSelected.activeInHierarchy)
			{
				skillSlotToReplace = -1;	
			} else {
				skillSlotToReplace = 3;
			}
			skill3ButtonSelected.SetActive(!skill3ButtonSelected.activeInHierarchy);	
			skill1ButtonSelected.SetActive(false);
			skill2ButtonSelected.SetActive(false);
		}
		
		
	}
	
	
	/// <summary>
	/// Used when a tapped slot is empty, so the previous item's title and info are not left on
	/// screen.
	/// </summary>
	private void BlankParentControllerInfo()
	{
		parentController.titleLabel.text			= string.Empty;
    	parentController.infoLabel.text				= string.Empty;
	}
	
	
	
}
