/*
 * Settings panel on the home scene. Its two sliders read and write SoundController's music and
 * effects volumes. Closing switches back to the home panel. A restore button queries Google in-app
 * billing inventory for the remove_ads product and logs the result.
 */
using UnityEngine;
using System.Collections.Generic;
using Parse;

public class SettingsController : SlidePanelController
{
	private HomeController parentController;
	public UISlider sfxSlider;
	public UISlider musicSlider;
	public UIButton restorePurchasesButton;
	
	private void Awake() {
		if (Application.platform == RuntimePlatform.Android) {
			restorePurchasesButton.gameObject.SetActive(false);
		}
	}
	
	void Start () {
		parentController = (HomeController)this.parentSceneController;
		// The sliders take the current volumes in Start, so the panel opens showing the levels
		// already in use.
		musicSlider.sliderValue = SoundController.Instance.MusicVolume;
		sfxSlider.sliderValue = SoundController.Instance.SFXVolume;
	}

	public override void LoadContents() {
	}
	
	public override void ClosePanel() {
		SwitchPanel(this, parentController.homePanelController);
	}
	
	void MusicSliderValueChanged (float newValue) {
		SoundController.Instance.MusicVolume = newValue;
	}
	void SFXSliderValueChanged (float newValue) {
		SoundController.Instance.SFXVolume = newValue;
	}

	void RestorePurchasesPressed () {
		restorePurchasesButton.isEnabled = false;
		// The handler is subscribed just before the query, and the button stays disabled until a
		// successful result arrives.
		GoogleIABManager.queryInventorySucceededEvent += GoogleInventoryQueried;
		GoogleIAB.queryInventory(new string[]{ "remove_ads" });
	}
	
	void GoogleInventoryQueried (List<GooglePurchase> purchaseList, List<GoogleSkuInfo> skuInfoList) {
		// Unsubscribing on the first result means a later press subscribes afresh instead of
		// stacking handlers. The purchase and SKU lists are only logged.
		GoogleIABManager.queryInventorySucceededEvent -= GoogleInventoryQueried;
		restorePurchasesButton.isEnabled = true;
		Debug.Log("purchaseList");
		Prime31.Utils.logObject(purchaseList);
		Debug.Log("skuList");
		Prime31.Utils.logObject(skuInfoList);
	}
}
