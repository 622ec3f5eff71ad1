/*
 * Shows the monsters screen: a voxel model of the selected barcode monster with its name and info
 * text, next to the panel that lists the monsters the user has found. Awake puts the screen into a
 * loading state. Start fills the panel, logging in through the backdoor first when no user is set,
 * and reshows any monster already chosen. The panel calls DisplayMonster whenever the selection
 * changes.
 */
using UnityEngine;

public class MonstersController : SceneController
{
    public Voxelator voxelator;
    public MonstersPanelController monstersPanelController;
    public UILabel MonsterNameLabel;
    public UILabel MonsterInfoLabel;
    public TweenPosition MonsterTweenPositionIn;

    /// <summary>
    /// The bottom menu's monsters button is disabled while this screen is shown. The hero image
    /// stays hidden until the panel's LoadContents sets its texture and shows it.
    /// </summary>
    private void Awake()
    {
        SetupTopUI();
        BottomMenuUI.GetComponent<BottomUIController> ().MonstersButton.isEnabled = false;

		MonsterNameLabel.text = "MONSTERS";
		MonsterInfoLabel.text = "Loading monsters ...";
        voxelator.CleanReset();

		monstersPanelController.heroTexture.gameObject.SetActive(false);
    }

	private void Start()
	{
        Flurry.LogEvent("Screen - Monsters");

		FadeIn();

        // if there's no user logged in load the contents now, otherwise load
        // the monsters panel contents once found monsters are loaded
		if (ParseController.Instance.currentUser == null)
		{
            // LoadContents is passed as the callback so the panel fills only after the login
            // coroutine has set a user.
            StartCoroutine(ParseController.Instance.BackdoorLogin(monstersPanelController.LoadContents));
		} else
		{
			monstersPanelController.LoadContents();
		}

		// Runs right after the load call, so a monster kept from an earlier visit is shown and the
		// battle button enabled without waiting for the list.
		if (ParseController.Instance.currentMonster != null)
		{
			DisplayMonster(ParseController.Instance.currentMonster);
			monstersPanelController.battleButton.isEnabled = true;
        }
	}

    void OpenHelp()
    {
        GameController.Instance.AddGameDialog(new string[]{
            "THESE ARE ALL THE MONSTERS YOU'VE FOUND. MONSTERS LEVEL UP WHEN ANYONE FIGHTS THEM. HIGHER LEVEL MONSTERS GIVE BETTER REWARDS BUT ARE HARDER TO KILL!",
            "DON'T HAVE A MONSTER TO FIGHT AGAINST? YOU CAN TRAIN AGAINST ME!",
        });
    }

    public void DisplayMonster(ParseBarcodeMonster monster)
    {
        // The model is cleared first, so passing null leaves an empty view with the labels
        // unchanged.
        voxelator.CleanReset();
        
        if (monster != null)
        {
			MonsterNameLabel.text = monster.MonsterName;
            MonsterInfoLabel.text = monster.DisplayText();
            
            // The image is loaded from Resources by asset name and voxelated. The model's rotation
            // and drag spin are then reset, so each monster starts upright and still before the
            // slide-in tween replays.
            voxelator.SourceImage = (Texture2D)Resources.Load("Images/monsters/" + monster.AssetName);
            voxelator.Voxelate();
            voxelator.transform.localRotation = Quaternion.identity;
            voxelator.gameObject.GetComponent<RotateOnDrag>().CurrentSpinSpeed = Vector3.zero;
            MonsterTweenPositionIn.Reset();
            MonsterTweenPositionIn.Play(true);
        }
    }
}
