/*
 * Hero list panel of the hero-select scene. LoadContents loads the user's heroes if needed and
 * lays them out as grid buttons, most recently updated first. A tap maps the tapped grid child
 * back to userHeroes by position and makes that hero current. The stats, skills and hire buttons
 * switch to sibling panels. initialHero remembers the hero that was current at first layout, and
 * SyncHero pushes a change to ParseController on close or destroy.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;

public class UserHeroesPanelController : SlidePanelController 
{
	public UIGrid userHeroGrid;
	public UIDraggablePanel heroesPanel;
	public UIButton StatsButton;
	public UIButton SkillsButton;
	public UIButton battleButton;
	public UIButton HireHeroButton;
	
	public ParseUserHero selectedHero;

	public UITexture monsterTexture;
	
	private ParseUserHero initialHero;
	private HeroSelectController parentController;

	public override void LoadContents () {
        parentController = (HeroSelectController)this.parentSceneController;
		
		// Heroes are fetched only once, and LoadUserHeroes calls LayoutUserHeroesGrid when it
		// finishes.
		if (ParseController.Instance.userHeroesLoaded == false) {
            parentController.infoLabel.text = "Loading heroes ...";
			StartCoroutine(ParseController.Instance.LoadUserHeroes(LayoutUserHeroesGrid));
		} else {
			LayoutUserHeroesGrid();
		}
	}

	public override void ClosePanel() {
		SyncHero();
    }
	
	void OnDestroy() {
		SyncHero();
	}
	
	void SyncHero() {
        // This is a reference comparison. Setting initialHero afterwards means ClosePanel followed
        // by OnDestroy sends the same change once.
        if (initialHero != selectedHero) {
            initialHero = selectedHero;
            ParseController.Instance.UpdateCurrentUserHero(selectedHero);
        }
    }
	
	public void LayoutUserHeroesGrid () {
		HireHeroButton.isEnabled = true;
		heroesPanel.ResetPosition();
		
		// The panel buttons are enabled only with at least one hero. The monster preview and
		// battle button also need a current monster.
		if (ParseController.Instance.userHeroes.Count > 0) {
			EnableButtons(true);
			if (ParseController.Instance.currentMonster != null) {
				monsterTexture.mainTexture = (Texture2D)Resources.Load("Images/monsters/" + ParseController.Instance.currentMonster.AssetName);
				monsterTexture.gameObject.SetActive(true);
				battleButton.gameObject.SetActive(true);
			}
		}
		
		// Old buttons are removed so a second layout does not add duplicates.
		userHeroGrid.transform.DestroyChildren();
		
		ParseUserHero currentHero = ParseController.Instance.currentUserHero;
		
		// Sorts by UpdatedAt, newest first. This has to happen before the buttons are built,
		// because UserHeroSelected treats a button's grid position as the hero's list index.
		ParseController.Instance.userHeroes.Sort(delegate (ParseUserHero x, ParseUserHero y) {
			return y.UpdatedAt.Value.CompareTo(x.UpdatedAt.Value);
		});
		
		int idx = 0;
		foreach (ParseUserHero h in ParseController.Instance.userHeroes) {
			bool startingHero = false;
            // Matches by ObjectId rather than by reference, then makes the list's instance the
            // current hero.
            if (currentHero != null && currentHero.ObjectId == h.ObjectId) {
				selectedHero = h;
				if (initialHero == null) {
					initialHero = selectedHero;
				}
                ParseController.Instance.currentUserHero = h;
                parentController.DisplayItem("heroes", selectedHero.AssetName, selectedHero.HeroName, selectedHero.UserHeroStatsString());
				
				startingHero = true;
				UpdateStatsPanelButton(h);
            }

			// Three unassigned points render as "PTS:" with a green 3, and zero renders in grey.
			string unassignedStatPoints = h.UnassignedStatPoints() == 0 ? "PTS:[CCCCCC]0" : "PTS:[00FF00]" + h.UnassignedStatPoints();
            GameObject g = AddItemToGrid(h.AssetName, 
                                        userHeroGrid, 
                                        "UserHeroSelected", 
                                        unassignedStatPoints, 
                                        startingHero, 
                                        "heroes");
            // Zero-padded position prefix in the name, for example index 2 gives "0002. " followed
            // by the hero name.
            g.name = idx.ToString("D4") + ". " + h.HeroName;
            if (startingHero) {
                cacheSelectedButton = g;
            }
            idx++;
		}
	
		StartCoroutine(UpdateContents());
	}
	
	IEnumerator UpdateContents() {
		// Waits one frame so the new buttons are in place before the grid lays them out and the
		// scroll panel resets.
		yield return null;
		userHeroGrid.Reposition();
		heroesPanel.ResetPosition();
	}
	
	void UserHeroSelected(GameObject selected) {
		// The tapped object is a child of the button, so the parent is compared. Tapping the
		// already selected button does nothing.
		if (selected.transform.parent.gameObject != null && selected.transform.parent.gameObject != cacheSelectedButton) {
			if (cacheSelectedButton != null) {
                cacheSelectedButton.GetComponent<PixelImageButton>().SetSelected(false);
			}
			
			cacheSelectedButton = selected.transform.parent.gameObject;
			cacheSelectedButton.GetComponent<PixelImageButton>().SetSelected(true);
			
			int idx = 0;
			// The child's position in the grid is used as the hero's index in userHeroes, which
			// holds while the grid keeps the order from the sort.
			foreach (Transform t in userHeroGrid.transform) {
				if (t.gameObject == selected.transform.parent.gameObject) {
					selectedHero = ParseController.Instance.userHeroes[idx];
					ParseController.Instance.currentUserHero = selectedHero;
					// The sensei monster is refreshed every time the current hero changes.
					ParseController.Instance.UpdateSenseiMonster();
				}
				idx++;
			}
			if (selectedHero != null) {
				UpdateStatsPanelButton(selectedHero);
                parentController.DisplayItem("heroes", selectedHero.AssetName, selectedHero.HeroName, selectedHero.UserHeroStatsString());
			}
		}
	}
	
	public void UpdateStatsPanelButton(ParseUserHero hero) {
		int unassignedStatPoints = hero.UnassignedStatPoints();
		StatsButton.GetComponentInChildren<UILabel>().text = "[00CC00]" + unassignedStatPoints + "[-]\nPOINTS";
	}
	
	void ShowStatsPanel() {
		EnableButtons(false);
		SwitchPanel(this, parentController.statsPanelController);
	}
	
	void ShowSkillsPanel() {
		EnableButtons(false);
		SwitchPanel(this, parentController.skillsPanelController);
	}
	
	void ShowHireHeroPanel() {
		// The shared voxel model is cleared before the hire panel opens.
		parentController.voxelator.CleanReset();
		EnableButtons(false);
		SwitchPanel(this, parentController.hireHeroPanelController);
	}
	
	void EnableButtons(bool enable) {
		StatsButton.isEnabled = enable;
		SkillsButton.isEnabled = enable;
		HireHeroButton.isEnabled = enable;
	}
	
	void GoBattleButtonPressed() {
		GameController.Instance.GoBattleScreen();
	}
}
