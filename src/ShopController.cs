/*
 * Shop scene. Awake disables the bottom bar's shop button and builds the top UI, logging in first
 * if no user is set; panels call DisplayItem to show a voxelated preview with a title and text.
 */
using UnityEngine;
using Parse;


public class ShopController : SceneController {

	public Voxelator voxelator;
	public UILabel titleLabel, infoLabel;

	public SlidePanelController shopPanelSelectController, hireHeroPanelController, buySkillPanelController, iapPanelController;
	public TweenPosition itemTweenPositionIn;

	void Awake(){
		BottomMenuUI.GetComponent<BottomUIController>().ShopButton.isEnabled = false;
		if (ParseController.Instance.currentUser == null){
			// SetupTopUI is passed as a callback so the top UI is built only after the login
			// coroutine finishes.
			StartCoroutine(ParseController.Instance.BackdoorLogin(SetupTopUI));
		}else{
			SetupTopUI();
		}
	}

	// Use this for initialization
	void Start () {
		Flurry.LogEvent("Screen - Shop");
		FadeIn();
		iapPanelController.LoadContents();
	}
	
	void OpenHelp(){
		GameController.Instance.AddGameDialog(new string[] {"NEED A BOOST? HERE'S WHERE YOU CAN GET SOME EXTRA GOLD TO BUY THAT AWESOME NEW SKILL OR HERO."});
	}
	
	public void DisplayItem(string directory, string assetName, string title, string infoText){
		voxelator.CleanReset();
		titleLabel.text = title;
		infoLabel.text = infoText;
		voxelator.SourceImage = (Texture2D)Resources.Load("Images/" + directory + "/" + assetName);
		voxelator.Voxelate();
		// Rotation and spin are reset so each item starts facing forward and still, and then the
		// tween slides it in from its start.
		voxelator.transform.localRotation = Quaternion.identity;
		voxelator.gameObject.GetComponent<RotateOnDrag>().CurrentSpinSpeed = Vector3.zero;
		itemTweenPositionIn.Reset();
		itemTweenPositionIn.Play(true);
	}
}
