/*
 * Home panel in the home scene's set of slide panels. It can switch to the settings panel or fetch
 * a leaderboard from Parse and show it as a dialog. parentController is cast from
 * parentSceneController in Start, so both actions assume a HomeController parent and that Start
 * has already run.
 */
using System;
using Parse;
using UnityEngine;

public class HomePanelController : SlidePanelController
{
    private HomeController parentController;	
	
    void Start () {
        parentController = (HomeController)this.parentSceneController;	
	}
	
	void Update () {
		
	}

    public override void LoadContents() {
    }

    public override void ClosePanel() {
    }

    public void OpenSettingsPanel() {
        SwitchPanel(this, parentController.settingsPanelController);
    }
	
	void OpenLeaderboards () {
        parentController.HeroInfoLabel.text = "Fetching leaderboards ...";
		
		// Asks for one leaderboard object by a fixed objectId, and FirstAsync returns the first
		// match.
		ParseQuery<ParseLeaderboard> query = new ParseQuery<ParseLeaderboard>().WhereEqualTo("objectId", "DKblbGjqx9");
		// The continuation is not guaranteed to run on Unity's main thread, so each branch queues
		// its UI work through Loom.QueueOnMainThread.
		query.FirstAsync().ContinueWith(t => {
			if (t.IsFaulted) {
				Loom.QueueOnMainThread(() => {
					// Only the first inner exception is shown, cast to ParseException for its
					// message.
					ParseException parseException = (ParseException)t.Exception.InnerExceptions[0];
					GameController.Instance.AddErrorDialog("error getting leaderboards:\n\n" + parseException.Message);
					parentController.HeroInfoLabel.text = string.Empty;
                });
			} else {
				Loom.QueueOnMainThread(() => {
					ParseLeaderboard leaderboard = t.Result;
					Debug.Log("board: " + leaderboard);
					
					string dialogString = "HIGHEST LEVEL\n\n";
					// Entries are numbered from 1 with a green index. For example, the entry at
					// position 1 renders as "2. " followed by its text.
					for (int i = 0; i < leaderboard.HighestLevel.Count; i++) {
						string text = (string)leaderboard.HighestLevel[i];
						dialogString += "[00CC00]" + (i + 1) + ".[-] " + text + "\n";
					}
					
					parentController.HeroInfoLabel.text = string.Empty;
					
					GameController.Instance.AddGameDialog(new string[] { dialogString });
				});
			}
		});
	}
	
}
