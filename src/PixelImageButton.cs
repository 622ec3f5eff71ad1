/*
 * Grid button that shows a texture, an optional info label and a selection background.
 */
using UnityEngine;

public class PixelImageButton : MonoBehaviour {

		public UITexture image;
		public GameObject imageButton;
		public UILabel infoLabel;
		public GameObject SelectedBackground;
	
		void Awake() {
				infoLabel.transform.parent.gameObject.SetActive (false);		
		}

		
		public void SetTexture(Texture2D tex) {
				image.mainTexture = tex;
		}
	
		public void SetInfoLabel(string text) {
				// The label's parent is shown only for non-empty text; null or empty hides it, as
				// Awake does at start.
				if (text != null && text != string.Empty){
						infoLabel.transform.parent.gameObject.SetActive (true);		
						infoLabel.text = text;
				}else{
						infoLabel.transform.parent.gameObject.SetActive (false);		
				}
		}
	
		public void SetSelected(bool selected) {
				SelectedBackground.SetActive (selected);
		}
	

}
