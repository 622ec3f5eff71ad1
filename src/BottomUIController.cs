/*
 * Holds the five bottom navigation buttons and routes each press handler to the matching screen
 * change on GameController.Instance. No state is kept here besides the button references.
 */
using UnityEngine;

public class BottomUIController : MonoBehaviour {

	public UIButton HomeButton;
	public UIButton HeroesButton;
	public UIButton ScanButton;
	public UIButton MonstersButton;
	public UIButton ShopButton;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Sets all five buttons to the same enabled state, so passing false blocks all bottom
	/// navigation until this is called again with true.
	/// </summary>
	public void EnableAllButtons(bool enabledButtons) {
		HomeButton.isEnabled = enabledButtons;
		HeroesButton.isEnabled = enabledButtons;
		ScanButton.isEnabled = enabledButtons;
		MonstersButton.isEnabled = enabledButtons;
		ShopButton.isEnabled = enabledButtons;
	}

	void HomeButtonPressed() {
		GameController.Instance.GoHomeScreen();
	}
	
	void MonstersButtonPressed() {
		GameController.Instance.GoMonstersScreen();
	}

	void BattleButtonPressed() {
		GameController.Instance.GoBattleScreen();
	}

	void QuestButtonPressed() {
		GameController.Instance.GoQuestScreen();
	}
	void ItemsButtonPressed() {
		GameController.Instance.GoItemsScreen();
	}

	void ShopButtonPressed() {
		GameController.Instance.GoShopScreen();
	}

	void ScanButtonPressed() {
		GameController.Instance.GoScanScreen();
	}

	void HeroSelectPressed() {
		GameController.Instance.GoHeroSelectScreen();
	}
}
