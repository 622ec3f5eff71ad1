/*
 * Lets the player spend a hero's unassigned stat points on strength, dexterity, intelligence and
 * vitality. LoadContents snapshots the current hero's four stats, and every add or remove handler
 * changes one stat and calls RefreshStatsLayout, which redraws the labels, enables buttons and
 * recomputes statsChanged against that snapshot. SyncStats, run on close and on destroy, puts a
 * changed hero into the sync manager's save cache once.
 */
using UnityEngine;
using Parse;
using System.Collections.Generic;

public class StatsPanelController : SlidePanelController {
	
    public UILabel AvailablePointsLabel;
	
    public UILabel CurrentStrengthLabel;
    public UILabel CurrentDexterityLabel;
    public UILabel CurrentIntelligenceLabel;
    public UILabel CurrentVitalityLabel;
	
    public UIButton AddStrengthPointButton;
    public UIButton RemoveStrengthPointButton;
	
    public UIButton AddDexterityPointButton;
    public UIButton RemoveDexterityPointButton;
	
    public UIButton AddIntelligencePointButton;
    public UIButton RemoveIntelligencePointButton;
	
    public UIButton AddVitalityPointButton;
    public UIButton RemoveVitalityPointButton;
	
    /// <summary>
    /// The hero is ParseController's current hero itself, so stat changes made here are seen by
    /// every other reader of it before any save.
    /// </summary>
    public ParseUserHero currentHero;
	/// <summary>
	/// True only while some stat differs from the value captured in LoadContents; cleared once the
	/// hero is queued for saving.
	/// </summary>
	public bool statsChanged = false;
	
    private List<UIButton> AddButtons;
    /// <summary>
    /// Cached from the hero's UnassignedStatPoints on every refresh.
    /// </summary>
    private int pointsLeftToAssign;

    /// <summary>
    /// Snapshot of the four stats taken in LoadContents, used to tell whether anything really
    /// changed.
    /// </summary>
    private int startingSTR;
    private int startingDEX;
    private int startingINT;
    private int startingVIT;

	private HeroSelectController parentController;
	
	public override void LoadContents()
	{
		parentController = (HeroSelectController)parentSceneController;
        currentHero = ParseController.Instance.currentUserHero;
        startingSTR = currentHero.STR;
        startingDEX = currentHero.DEX;
        startingINT = currentHero.INT;
        startingVIT = currentHero.VIT;
        RefreshStatsLayout();
	}
	
	
    public override void ClosePanel()
    {
		// Stats are synced before the panel switches back to the hero list.
		SyncStats();
        SwitchPanel(this, parentController.userHeroesPanelController);
    }
	
	private void OnDestroy()
	{
		SyncStats();
	}
	
	private void SyncStats()
	{
		// The flag is cleared before any other work, so the second call that happens when the
		// object is destroyed after a close does not queue the hero again.
		if (statsChanged == true)
		{
			statsChanged = false;
			Debug.Log("syncing user hero on stats changed");
			if ( parentController != null && currentHero != null)
			{
				// Each step checks for nulls on its own, so a missing parent controller still lets
				// the hero be queued.
				parentController.infoLabel.text	= currentHero.UserHeroStatsString();
			}
				
			if ( ParseController.Instance != null && currentHero != null)
			{
				ParseController.Instance.syncManager.AddObjectToSaveCache( currentHero);
			}
		}
	}
	
    private void Start()
    {
        // Built in Start, so RefreshStatsLayout can only toggle the add buttons once Start has
        // run.
        AddButtons = new List<UIButton>
        {
            AddStrengthPointButton,
            AddDexterityPointButton,
            AddIntelligencePointButton,
            AddVitalityPointButton
        };
    }


    private void RefreshStatsLayout()
    {
        pointsLeftToAssign = currentHero.UnassignedStatPoints();
        // All four add buttons turn off together when no points remain; a remove button is enabled
        // only while its stat is above 0.
        if (pointsLeftToAssign == 0)
        {
            ToggleButtonsEnabled(AddButtons, false);
        }
        else
        {
            ToggleButtonsEnabled(AddButtons, true);
        }

        AvailablePointsLabel.text = "AVAILABLE POINTS:[00FF00]" + pointsLeftToAssign;


        CurrentStrengthLabel.text = "STRENGTH:[00FF00]" + currentHero.STR;
        CurrentDexterityLabel.text = "DEXTERITY:[00FF00]" + currentHero.DEX;
        CurrentIntelligenceLabel.text = "INTELLIGENCE:[00FF00]" + currentHero.INT;
        CurrentVitalityLabel.text = "VITALITY:[00FF00]" + currentHero.VIT;

        RemoveStrengthPointButton.isEnabled = currentHero.STR > 0;
        RemoveDexterityPointButton.isEnabled = currentHero.DEX > 0;
        RemoveIntelligencePointButton.isEnabled = currentHero.INT > 0;
        RemoveVitalityPointButton.isEnabled = currentHero.VIT > 0;
		
		parentController.infoLabel.text	= currentHero.UserHeroDerivedStatsString();
		
		// Compared with the snapshot rather than counting clicks, so an add followed by a remove
		// is no change; for example, STR 5 going to 6 sets the flag, and back to 5 clears it.
		if ( currentHero.STR != startingSTR 
				|| currentHero.DEX != startingDEX
				|| currentHero.INT != startingINT
				|| currentHero.VIT != startingVIT
			)
		{
			statsChanged = true;
		} else {
			statsChanged = false;
		}
		
		
		
    }


    private void ToggleButtonsEnabled(List<UIButton> buttons, bool enableButton)
    {
        foreach (UIButton but in buttons)
        {
            but.isEnabled = enableButton;
        }
    }


    /// <summary>
    /// Each add or remove handler changes exactly one stat by one and then refreshes, so the point
    /// count, button states and change flag always follow the latest value.
    /// </summary>
    private void AddStrengthPoint()
    {
        currentHero.STR++;
        RefreshStatsLayout();
    }

    private void RemoveStrengthPoint()
    {
        currentHero.STR--;
        RefreshStatsLayout();
    }

    private void AddDexterityPoint()
    {
        currentHero.DEX++;
        RefreshStatsLayout();
    }

    private void RemoveDexterityPoint()
    {
        currentHero.DEX--;
        RefreshStatsLayout();
    }

    private void AddIntelligencePoint()
    {
        currentHero.INT++;
        RefreshStatsLayout();
    }

    private void RemoveIntelligencePoint()
    {
        currentHero.INT--;
        RefreshStatsLayout();
    }

    private void AddVitalityPoint()
    {
        currentHero.VIT++;
        RefreshStatsLayout();
    }

    private void RemoveVitalityPoint()
    {
        currentHero.VIT--;
        RefreshStatsLayout();
    }


}
