/*
 * Fills the panel's grid with the user's found barcode monsters and keeps the selected one in
 * ParseController.currentMonster. LoadContents loads the list if needed, then calls
 * LayoutMonstersGrid, which sorts the list, rebuilds one grid item per monster and picks a default
 * selection. Tapping an item maps its grid position back to an index in the sorted list.
 * Forgetting a monster removes it locally and rebuilds the grid; the user is saved to Parse only
 * when the panel is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Parse;

public class MonstersPanelController : SlidePanelController
{
    public UIGrid monstersGrid;
    public UIButton battleButton;
    public UIButton forgetMonsterButton;
    public UIDraggablePanel draggablePanel;
    public UITexture heroTexture;

	/// <summary>
	/// The grid item currently highlighted; MonsterSelected compares against it to ignore repeat
	/// taps and to clear the old highlight.
	/// </summary>
	private GameObject cacheSelected;
	private MonstersController parentController;
    /// <summary>
    /// Set by ForgetMonsterConfirmed, so several removals lead to one save in OnDestroy.
    /// </summary>
    private bool monstersToForget = false;

    override public void LoadContents()
	{
        ParseController.Instance.UpdateSenseiMonster();

		heroTexture.mainTexture  = (Texture2D)Resources.Load("Images/heroes/" + ParseController.Instance.currentUserHero.AssetName);
		heroTexture.gameObject.SetActive(true);

		// parentSceneController must be a MonstersController or this cast throws; layout and
		// selection call back through it to display monsters.
		parentController = (MonstersController)parentSceneController;
		parentController.SetupTopUI();

        // When the list is not loaded yet, LayoutMonstersGrid is passed as the callback, so the
        // grid is built only after loading finishes.
        if (!ParseController.Instance.foundBarcodeMonstersLoaded)
        {
            StartCoroutine(ParseController.Instance.LoadFoundBarcodeMonsters(LayoutMonstersGrid));
        }
        else
        {            
            LayoutMonstersGrid();
        }
    }

    IEnumerator ShowTutorial()
    {
        // wait a sec so UI screen is not covered up
        yield return new WaitForSeconds(0.5f);

        GameController.Instance.AddGameDialog(new string[]{
            "YOU HAVEN'T FOUND ANY MONSTERS YET! YOU CAN ALWAYS FIGHT AGAINST ME BUT [00CC00]BARCODE MONSTERS GIVE MUCH MORE GOLD AND XP![-]\n\nTO FIND MONSTERS GO TO THE [00CC00]SCAN[-] SCREEN AND SCAN SOME BARCODES.",
            "ONCE YOU'VE FOUND SOME MONSTERS YOU CAN COME HERE TO SELECT WHICH ONES YOU WANT TO FIGHT.\n\nBE CAREFUL THOUGH, AS YOU FIGHT MONSTERS THEY WILL GET STRONGER!",    
        });      
    }

	private void LayoutMonstersGrid()
	{
        // show tutorials if this is the first time they open the monster panel
        if (ParseController.Instance.foundBarcodeMonsters == null || ParseController.Instance.foundBarcodeMonsters.Count <= 1)
        {
            StartCoroutine(ShowTutorial());
        }

        // sort the monsters by level in descending order, then by name ascending
        ParseController.Instance.foundBarcodeMonsters = ParseController.Instance.foundBarcodeMonsters.OrderBy(x=>  -x.Level).ThenBy(x => x.MonsterName).ToList();
        Radical.DestroyChildren(monstersGrid.transform);

		int count = 0;

        foreach(ParseBarcodeMonster m in ParseController.Instance.foundBarcodeMonsters)
        {
			GameObject gridItem;
			bool currentLoaded = false;

            if (ParseController.Instance.currentMonster != null && ParseController.Instance.currentMonster.ObjectId == m.ObjectId)
			{
				currentLoaded = true;
            }
            else if (ParseController.Instance.currentMonster == null)
			{
				// With no current monster, the first in sorted order, which is the highest level,
				// becomes current and is displayed.
				ParseController.Instance.currentMonster = m;
				currentLoaded = true;

				parentController.DisplayMonster(m);
			}

            gridItem = AddItemToGrid(m.AssetName, monstersGrid, "MonsterSelected",  "LVL:" + Util.TrafficLightLevels(m.Level, ParseController.Instance.currentUser.Level), currentLoaded, "monsters");

			// name the grid items based on order
            gridItem.name = count.ToString("D5") + ". " + gridItem.name;

			if (currentLoaded)
			{
				cacheSelected = gridItem;
			}

			count ++;
        }

        // The buttons are turned on only when at least one monster was laid out; with an empty
        // list, as after forgetting the last one, they keep their disabled state.
        if (count > 0)
        {
            battleButton.isEnabled = true;
            forgetMonsterButton.isEnabled = true;
        }

		// enable the grid which disables dragging & clicking initially
		monstersGrid.enabled = true;

        StartCoroutine(UpdateContents());
    }

    IEnumerator UpdateContents()
    {
        // need to wait a sec for us to reposition
        yield return null;
        monstersGrid.Reposition();
        draggablePanel.ResetPosition();
    }

    private void MonsterSelected(GameObject selected)
    {
        // selected is a child inside a grid item, so its parent is the item itself; tapping the
        // item already highlighted does nothing.
        if (selected.transform.parent.gameObject != null)
        {
            if (selected.transform.parent.gameObject != cacheSelected)
            {
                // safety
                if (cacheSelected != null)
                {
                    cacheSelected.GetComponent<PixelImageButton>().SetSelected(false);
                }

                cacheSelected = selected.transform.parent.gameObject;
                cacheSelected.GetComponent<PixelImageButton>().SetSelected(true);

                // set the current monster, guts of this should be in the ParseController as its common functionality across multiple scenes
                ParseBarcodeMonster monster = null;
				int count = 0;
				// Counts grid children up to the tapped item and uses that position as the list
				// index, e.g. the third child maps to foundBarcodeMonsters[2].
				foreach (Transform child in monstersGrid.transform) {
					
					if (child.gameObject == selected.transform.parent.gameObject)
					{
                        monster = ParseController.Instance.foundBarcodeMonsters[count];
					}
					
					count ++;
                }

                if (monster != null)

                {			
                    ParseController.Instance.currentMonster = monster;

                    // set the voxelator
					parentController.DisplayMonster(monster);                                      

                    // enable the fight button
                    battleButton.isEnabled = true;
                    forgetMonsterButton.isEnabled = true;
                }
            }
        }
    }

	void GoBattleButtonPressed()
	{
		GameController.Instance.GoBattleScreen();
	}

    void ForgetMonster()
    {
        // When the sensei monster is current, pressing forget does nothing and no confirmation is
        // shown.
        if (ParseController.Instance.currentMonster == ParseController.Instance.senseiMonster)
        {
        }
        else
        {
			GameController.Instance.AddYesNoDialog(null, ForgetMonsterConfirmed, "ARE YOU SURE YOU WANT TO FORGET [00CC00]" + ParseController.Instance.currentMonster.MonsterName + "[-]?");
        }
    }

    void ForgetMonsterConfirmed()
    {
        // use this to trigger a save when changed panel or scene
        monstersToForget = true;

        // disable buttons until we reload
        forgetMonsterButton.isEnabled = false;
        battleButton.isEnabled = false;

        // The monster is matched by ObjectId, then removed from both the shared list and the
        // user's FoundBarcodeMonsters so the two stay in step.
        int index = ParseController.Instance.foundBarcodeMonsters.FindIndex(m => m.ObjectId == ParseController.Instance.currentMonster.ObjectId);
        if (index != -1)
        {
            ParseBarcodeMonster toRemove = ParseController.Instance.foundBarcodeMonsters[index];
            ParseController.Instance.foundBarcodeMonsters.Remove(toRemove);

            ParseBarcodeWarsUser user = ParseController.Instance.currentUser;
            user.FoundBarcodeMonsters.Remove(toRemove);
        }
        else
        {
            Debug.Log("couldn't find monster to forget in current found monsters list!");
        }

        // Clearing currentMonster makes the following LayoutMonstersGrid pick the highest-level
        // remaining monster as the new current one.
        ParseController.Instance.currentMonster = null;
		parentController.voxelator.CleanReset();

		parentController.MonsterInfoLabel.text = "Scan barcodes to find monsters.";
		parentController.MonsterNameLabel.text = "MONSTERS";

        LayoutMonstersGrid();
    }

    // to save the users monster list removals happen when changing scenes or panels
    void OnDestroy()
    {
        if (monstersToForget)
        {
            // The flag is cleared before the save, so the user is saved once per panel lifetime
            // however many monsters were forgotten.
            monstersToForget = false;
            Debug.Log("user removed monsters - syncing with parse");
            ParseController.Instance.Save(ParseController.Instance.currentUser, "synced up user found monsters as some removed", "FAILED TO SYNC USER", true);
        }
    }
}
