/*
 * Base class for panels that slide in and out. Subclasses override LoadContents and ClosePanel,
 * AddItemToGrid fills a grid with image buttons that send messages to this panel, and SwitchPanel
 * swaps two panels by tweening their positions.
 */
using UnityEngine;

public class SlidePanelController : MonoBehaviour {

		public TweenPosition panelTweenPosition;
		public SceneController parentSceneController;
		public GameObject cacheSelectedButton;
	
		private Vector3 onscreenPosition, offscreenPosition;
		public GameObject buttonPrefab;

		// Virtual methods w/ default implementations
		public virtual void ClosePanel() {
		}

		public virtual void LoadContents() {
		}
	
		// Generalized logic
	public GameObject AddItemToGrid(string textureName, UIGrid grid, string functionToCall, string infoLabelText, bool selected, string directory) {
			// Each button loads Images/<directory>/<textureName> and, when its image is pressed,
			// calls the method named by functionToCall on this panel's game object.
			Texture2D tex2D = (Texture2D) Resources.Load("Images/" + directory + "/" + textureName);
			GameObject buttonGO = NGUITools.AddChild(grid.gameObject, buttonPrefab);
			PixelImageButton button = buttonGO.GetComponent<PixelImageButton>();
			UIButtonMessage thisButtonMessage = button.imageButton.GetComponent<UIButtonMessage>();
			thisButtonMessage.target = gameObject;
			thisButtonMessage.functionName = functionToCall;
			button.SetSelected(selected);
			button.SetTexture(tex2D);
			button.SetInfoLabel(infoLabelText);
			button.name = textureName;
			return buttonGO;
	}
	
	public void SwitchPanel(SlidePanelController fromController, SlidePanelController toController) {
			TweenPosition tOut = fromController.panelTweenPosition;
			TweenPosition tIn = toController.panelTweenPosition;

			toController.LoadContents();
			
			// The panels trade places: the outgoing panel slides to where the incoming one sits
			// now, and the incoming panel slides into the outgoing one's current spot.
			offscreenPosition = tIn.transform.localPosition;
			onscreenPosition = tOut.transform.localPosition;
			UIAnchor anchorOut = tOut.gameObject.GetComponent<UIAnchor>();
			UIAnchor anchorIn = tIn.gameObject.GetComponent<UIAnchor>();
			
			// Anchors are disabled so they stop setting the panels' positions while the tweens
			// move them.
			if (anchorOut != null){
					anchorOut.enabled = false;
			}
			
			if (anchorIn != null){
					anchorIn.enabled = false;
			}

			tOut.transform.localPosition = onscreenPosition;
			tIn.transform.localPosition = offscreenPosition;
			tOut.from = onscreenPosition;
			tOut.to = offscreenPosition;
			tIn.from = offscreenPosition;
			tIn.to = onscreenPosition;
			tOut.delay = 0f;
			// Delaying the incoming tween by the outgoing tween's duration makes the two slides
			// run one after the other.
			tIn.delay = tOut.duration;
			tOut.Reset();
	        tIn.Reset();
	        tOut.Play(true);
	        tIn.Play(true);
	}
}
