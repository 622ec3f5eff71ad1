/*
 * Shows the store's in-app purchases and grants their effects, either ad removal or a fixed amount
 * of gold. LoadContents asks for product data under both the iOS IDs and the Android SKUs and
 * subscribes to Google purchase failures. GotProductData then builds one button per recognized
 * product. A Select method records the chosen item and enables the buy button, BuyButtonPressed
 * dispatches to the matching purchase call, and each purchase callback applies its reward.
 * ClosePanel removes the failure handler, so each LoadContents is meant to be paired with a
 * ClosePanel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using System;

public class IAPPanelController : SlidePanelController {
	
	public UIGrid IAPGrid;
	
	public UIDraggablePanel draggablePanel;
	public UIButton buyButton;
	
	private ShopController parentController;
	
	/// <summary>
	/// Gold granted per pack, shown in the Select descriptions and added by AwardGold.
	/// </summary>
	private int purseAmount = 10000;
	private int sackAmount = 50000;
	private int chestAmount = 100000;
	private int pileAmount = 250000;
	
	/// <summary>
	/// Shown again after product data arrives and after ads are removed.
	/// </summary>
	private string kDefaultIAPInfoText = "Want to buy your heroes a boost or remove Ads from the game? Here's where all your dreams come true!";
	
	/// <summary>
	/// Both arrays list products in IAP_LIST order, e.g. index 1 is the purse in each.
	/// </summary>
	private string[] androidSkus;
	private string[] iosProductIds;
	
	/// <summary>
	/// The order matches the SKU and product ID arrays and the 01 to 05 button name prefixes.
	/// </summary>
	private enum IAP_LIST
	{
		REMOVE_ADS,
		PURSE_OF_GOLD,
		SACK_OF_GOLD,
		CHEST_OF_GOLD,
		PILE_OF_GOLD
	}
	
	/// <summary>
	/// Set by the Select methods and read by BuyButtonPressed and OnGooglePurchaseFail.
	/// </summary>
	IAP_LIST currentSelectedPurchase;
	
	public override void LoadContents() {
		buyButton.isEnabled = false;
		
		parentController = (ShopController)parentSceneController;
		parentController.titleLabel.text = "PURCHASES";
		parentController.infoLabel.text = "Loading In-App purchases ...";

		androidSkus = new string[] {"remove_ads", "purse_of_gold", "sack_of_gold", "chest_of_gold", "pile_of_gold"};
		iosProductIds = new string[] {"com.norlafen.barcodewars.removeads", "com.norlafen.barcodewars.purseofgold", "com.norlafen.barcodewars.sackofgold", "com.norlafen.barcodewars.chestofgold", "com.norlafen.barcodewars.pileofgold"};
		
		
		// Paired with the removal of this handler in ClosePanel.
		GoogleIABManager.purchaseFailedEvent += OnGooglePurchaseFail;
		
		
		// GotProductData receives the result, which may be null, and lays out the grid from it.
		IAP.requestProductData(iosProductIds, androidSkus, GotProductData);
		
		
	}
	
	private void GotProductData(List<IAPProduct> productList) {
		
		parentController.infoLabel.text = kDefaultIAPInfoText;
		Debug.Log("Product list received");
		
		// A null list is passed on unchanged and handled by LayoutIAPGrid.
		if(productList != null) {
			foreach(IAPProduct p in productList) {
				Debug.Log("product: " + p.productId);
			}
		}
		
		LayoutIAPGrid(productList);
		Prime31.Utils.logObject(productList);
	}
	
	private void LayoutIAPGrid(List<IAPProduct> productList) {
		Radical.DestroyChildren(IAPGrid.transform);
		
		// A null list means there is no store data. Hard-coded buttons with fixed prices are added
		// only in the macOS editor, and on other platforms the grid stays empty.
		if(productList == null) {
			
			Debug.Log("null product list!");
			
			// testing in editor
			
			if(Application.platform == RuntimePlatform.OSXEditor) {
				Debug.Log("ading purchases to grid, for test");
				
				
				GameObject removeButton = AddItemToGrid("AD-Icon-v2",
				                                          IAPGrid,
				                                          "SelectRemoveAds",
				                                          "[FFFF00]$0.99",
				                                          false,
				                                          "IAP");
				
				removeButton.name = "01. remove ads purchase";
				
				
				GameObject purseButton = AddItemToGrid("coins-purch",
				                                             IAPGrid,
				                                             "SelectPurseOfGold",
				                                             "[FFFF00]$0.99", 
				                                             false,
				                                             "IAP");
				
				purseButton.name = "02. purse of gold";

				GameObject sackButton = AddItemToGrid("coins-sack",
				                                            IAPGrid,
				                                            "SelectSackOfGold", 
				                                            "[FFFF00]$2.99", 
				                                            false,
				                                            "IAP");
				
				sackButton.name = "03. sack of gold";
				
				GameObject chestButton = AddItemToGrid("coins-chest",
				                                             IAPGrid,
				                                             "SelectChestOfGold", 
				                                             "[FFFF00]$4.99", 
				                                             false,
				                                             "IAP");
				
				chestButton.name = "04. chest of gold";
				
				GameObject pileButton = AddItemToGrid("Pile-of-coins",
				                                            IAPGrid,
				                                            "SelectPileOfGold",
				                                            "[FFFF00]$9.99", 
				                                            false,
				                                            "IAP");
				pileButton.name = "05. pile of gold";
			}
			StartCoroutine( UpdateContents() );
			return;
		}
		
		// The remove-ads button is added only while ads are still shown.
		if(!GameController.Instance.AdsRemoved()) {
		
			foreach(IAPProduct purchase in productList) {
	
				// Each product is matched on either its Android SKU or its iOS product ID, so one
				// list works for both stores.
				if(purchase.productId == "remove_ads" || purchase.productId == "com.norlafen.barcodewars.removeads") {

					GameObject removeButton = AddItemToGrid("AD-Icon-v2",
					                                        IAPGrid,
					                                        "SelectRemoveAds",
					                                        "[FFFF00]" + purchase.price,
					                                        false,
					                                        "IAP");
					
					removeButton.name = "01. remove ads purchase";
				}
			}
		}

		
		// The name prefixes 01 to 05 give the buttons a fixed name order whatever order the
		// products arrive in. Products with any other ID get no button.
		foreach(IAPProduct purchase in productList) {
			if(purchase.productId == "purse_of_gold" || purchase.productId == "com.norlafen.barcodewars.purseofgold") {
				
				GameObject purseButton = AddItemToGrid("coins-purch",
				                                       IAPGrid,
				                                       "SelectPurseOfGold",
				                                       "[FFFF00]" + purchase.price, 
				                                       false,
				                                       "IAP");
				
				purseButton.name = "02. purse of gold";
			}

			if(purchase.productId == "sack_of_gold" || purchase.productId == "com.norlafen.barcodewars.sackofgold") {

				GameObject sackButton = AddItemToGrid("coins-sack",
				                                      IAPGrid,
				                                      "SelectSackOfGold", 
				                                      "[FFFF00]" + purchase.price, 
				                                      false,
				                                      "IAP");

				sackButton.name = "03. sack of gold";
			}

			if(purchase.productId == "chest_of_gold" || purchase.productId == "com.norlafen.barcodewars.chestofgold") {

				GameObject chestButton = AddItemToGrid("coins-chest",
				                                       IAPGrid,
				                                       "SelectChestOfGold", 
				                                       "[FFFF00]" + purchase.price, 
				                                       false,
				                                       "IAP");

				chestButton.name = "04. chest of gold";
			}

			if(purchase.productId == "pile_of_gold" || purchase.productId == "com.norlafen.barcodewars.pileofgold") {

				GameObject pileButton = AddItemToGrid("Pile-of-coins",
				                                      IAPGrid,
				                                      "SelectPileOfGold",
				                                      "[FFFF00]" + purchase.price, 
				                                      false,
				                                      "IAP");
				pileButton.name = "05. pile of gold";
			}
			
		}
		
		StartCoroutine( UpdateContents() );
		
	}
	
	/// <summary>
	/// Waits one frame before repositioning, so the layout runs after the buttons have been added.
	/// </summary>
	private IEnumerator UpdateContents() {
		yield return null;
		IAPGrid.Reposition();
		draggablePanel.ResetPosition();
	}
	
	public override void ClosePanel() {
		SwitchPanel( this, parentController.shopPanelSelectController );
		
		GoogleIABManager.purchaseFailedEvent -= OnGooglePurchaseFail;

	}
	
	/// <summary>
	/// The buy button stays disabled after a press until one of the Select methods enables it
	/// again.
	/// </summary>
	private void BuyButtonPressed() {
		buyButton.isEnabled = false;
		// At most one branch runs, because the enum holds a single value.
		if( currentSelectedPurchase == IAP_LIST.REMOVE_ADS ) PurchaseRemoveAds();
		if( currentSelectedPurchase == IAP_LIST.PURSE_OF_GOLD ) PurchasePurseOfGold();
		if( currentSelectedPurchase == IAP_LIST.SACK_OF_GOLD ) PurchaseSackOfGold();
		if( currentSelectedPurchase == IAP_LIST.CHEST_OF_GOLD ) PurchaseChestOfGold();
		if( currentSelectedPurchase == IAP_LIST.PILE_OF_GOLD ) PurchasePileOfGold();
	}
	
	/// <summary>
	/// Each Select method sets the enum that BuyButtonPressed reads and previews the item with its
	/// description.
	/// </summary>
	private void SelectRemoveAds() {
		buyButton.isEnabled = true;
		currentSelectedPurchase = IAP_LIST.REMOVE_ADS;
		parentController.DisplayItem("IAP", "AD-Icon-v2", "REMOVE ADS", "Want to remove ads from the game and help development of Barcode Wars? Purchase the remove ads item.");
	}
	private void SelectPurseOfGold() {
		buyButton.isEnabled = true;
		currentSelectedPurchase = IAP_LIST.PURSE_OF_GOLD;
		parentController.DisplayItem("IAP", "coins-purch", "GOLD PURSE", "A heavy purse of gold.\nPurchasing this will give you [FFFF00]" + purseAmount.CommaFormat() + "[-] gold coins.");
	}
	private void SelectSackOfGold() {
		buyButton.isEnabled = true;
		currentSelectedPurchase = IAP_LIST.SACK_OF_GOLD;
		parentController.DisplayItem("IAP", "coins-sack", "GOLD SACK", "A bulging sack of gold.\nPurchasing this will give you [FFFF00]" + sackAmount.CommaFormat() + "[-] gold coins.");
	}
	private void SelectChestOfGold() {
		buyButton.isEnabled = true;
		currentSelectedPurchase = IAP_LIST.CHEST_OF_GOLD;
		parentController.DisplayItem("IAP", "coins-chest", "GOLD CHEST", "An elaborate chest, full of gold.\nPurchasing this will give you [FFFF00]" + chestAmount.CommaFormat() + "[-] gold coins.");
	}
	private void SelectPileOfGold() {
		buyButton.isEnabled = true;
		currentSelectedPurchase = IAP_LIST.PILE_OF_GOLD;
		parentController.DisplayItem("IAP", "Pile-of-coins", "PILE OF GOLD", "A mountainous heap of gold coins.\nPurchasing this will give you [FFFF00]" + pileAmount.CommaFormat() + "[-] gold coins.");
	}
	
	
	
	/// <summary>
	/// The purchase calls pass the Android SKU strings. Remove-ads is bought as non-consumable,
	/// while the gold packs are consumable and can be bought again.
	/// </summary>
	private void PurchaseRemoveAds() {
		IAP.purchaseNonconsumableProduct("remove_ads", PurchasedRemoveAds);
	}
	
	private void PurchasePurseOfGold() {
		IAP.purchaseConsumableProduct("purse_of_gold", PurchasedPurseOfGold);
	}

	private void PurchaseSackOfGold() {
		IAP.purchaseConsumableProduct("sack_of_gold", PurchasedSackOfGold);
	}

	private void PurchaseChestOfGold() {
		IAP.purchaseConsumableProduct("chest_of_gold", PurchasedChestOfGold);
	}

	private void PurchasePileOfGold() {
		IAP.purchaseConsumableProduct("pile_of_gold", PurchasedPileOfGold);
	}
	
	
	/// <summary>
	/// Product data is requested again whether or not the purchase succeeded, which rebuilds the
	/// grid.
	/// </summary>
	private void PurchasedRemoveAds(bool success) {
		Debug.Log("purchase remove ads success: " + success);
		if( success ) {
			Debug.Log("removing ads");
		
			parentController.infoLabel.text = kDefaultIAPInfoText;
			
			// Clears the preview of the bought item.
			parentController.voxelator.CleanReset();
			
			GameController.Instance.RemoveAds();
			
			GameController.Instance.AddGameDialog( new string[] { 
				"WOOHOO! No more ads, thank you for helping support continued development of the game."
			});
			
		} 
		
		IAP.requestProductData(iosProductIds, androidSkus, GotProductData);
	}
	
	private void PurchasedPurseOfGold(bool success) {
		if(success) {
			AwardGold(purseAmount);
			// Records an analytics event only after the gold has been awarded.
			Flurry.LogEvent("SHOP - purchased purse");
		}
	}
	
	private void PurchasedSackOfGold(bool success) {
		if(success) {
			AwardGold(sackAmount);
			Flurry.LogEvent("SHOP - purchased sack");
		}
	}
	
	private void PurchasedChestOfGold(bool success) {
		if(success) {
			AwardGold(chestAmount);
			Flurry.LogEvent("SHOP - purchased chest");
		}
	}
	
	private void PurchasedPileOfGold(bool success) {
		if(success) {
			AwardGold(pileAmount);
			Flurry.LogEvent("SHOP - purchased pile");
		}
	}
	
	
	/// <summary>
	/// Adds the amount to the cached user's gold, saves the user, refreshes the top UI and shows a
	/// thank-you dialog, e.g. a chest adds 100000.
	/// </summary>
	private void AwardGold( int amount ) {
		ParseBarcodeWarsUser user = ParseController.Instance.currentUser;
		user.Gold += amount;
		
		ParseController.Instance.Save(user, "saved user having bought gold", "FAILED TO SYNC USER", true, 3);
		
		parentController.SetupTopUI();
		GameController.Instance.AddGameDialog( new string[] { 
			"Excellent! Truly these coins will help you become a more powerful warrior."
		});
	}
	
	
	
	/// <summary>
	/// Only the already-owned case for remove-ads is acted on, and ads are then removed locally.
	/// Every other failure is only logged.
	/// </summary>
	private void OnGooglePurchaseFail( string failMessage ) {
		Debug.Log("caught purchase fail: " + failMessage);
		
		// IndexOf returns -1 when the text is absent, so this tests whether the message contains
		// the phrase.
		if( failMessage.IndexOf("Item Already Owned") != -1 && currentSelectedPurchase == IAP_LIST.REMOVE_ADS) {
			GameController.Instance.AddErrorDialog("YOU'VE ALREADY PAID TO REMOVE ADS, REMOVING THEM FROM THE GAME NOW!");
			GameController.Instance.RemoveAds();
		}
	}
	
}
