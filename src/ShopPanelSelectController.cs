/*
 * Top-level shop panel that shows the welcome item and switches to the other shop panels,
 * disabling its own buttons while another panel is open.
 */
using UnityEngine;
using System.Collections.Generic;


public class ShopPanelSelectController : SlidePanelController {

		public UIButton HireHeroButton, BuySkillsButton, BuyIAPButton;
		private ShopController parentController;
		private List<UIButton> buttons;
	
		public override void LoadContents(){
				// The cast throws if the parent scene controller is not a ShopController.
				parentController = (ShopController) parentSceneController;
				parentController.DisplayItem("heroes", "old-sensei", "SHOP", "Welcome to the SHOP. Here you can learn skills, hire heroes, remove ads or buy more gold!");
				// The list is built once and reused on later loads, and all its buttons are
				// re-enabled on every load.
				if (buttons == null) {
						buttons = new List<UIButton> ();
						buttons.Add (HireHeroButton);
						buttons.Add (BuySkillsButton);
						buttons.Add (BuyIAPButton);
				}
				EnableButtons (true);	
		}
		


		private void ShowBuyIAPPanel(){
				parentController.voxelator.CleanReset ();
				SwitchPanel (this, parentController.iapPanelController);
				EnableButtons (false);
		}

		private void EnableButtons(bool enable){
				foreach (UIButton button in buttons) {
						button.isEnabled = enable;
				}
		}
}
