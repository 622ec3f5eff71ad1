/*
 * Paged text dialog. ShowWithParams loads the pages, the callback and an optional texture, then
 * fades the background in and the content in after it. The next button steps through the pages
 * and, on the last one, closes through RemoveDialog, which fades everything out before destroying
 * the dialog.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class PopoverDialog : MonoBehaviour {

		public List<string> textSnippets = new List<string>();
		public UILabel pageLabel;
	    public UILabel dialogLabel;
		public UISprite characterSprite;
		public UIButton nextButton;
		public UILabel nextButtonLabel;
		public UIPanel dialogPanel, backgroundPanel, contentPanel;
		public UITexture OptionalTexture;
	
		public int page;
	    public int totalPages;
        private Action closeAction;
		private float kFadeTime = 0.5f;
		private string finalButtonLabelText = "DONE";

		
		void Awake() {
				backgroundPanel.alpha = 0;
				contentPanel.alpha = 0;
		}

	
		public void ShowWithParams(string[] snippets, Action callback, string texturePath, string finalButtonText){
				if (texturePath != null){
						OptionalTexture.mainTexture = (Texture2D) Resources.Load(texturePath);
						OptionalTexture.gameObject.SetActive(true);
				}
				
				if (finalButtonText != null){
						finalButtonLabelText = finalButtonText;
				}

			
				closeAction = callback;
				page = 0;
				// Snippets are appended to whatever the list already holds, and totalPages counts
				// the whole list; with no snippets at all, UpdateLabels indexes an empty list and
				// throws.
				foreach (string snippet in snippets) {
						textSnippets.Add(snippet);
				}
				totalPages = textSnippets.Count;
				UpdateLabels();
		    TweenAlpha.Begin(backgroundPanel.gameObject, kFadeTime, 1.0f);
			TweenAlpha delayedFade = contentPanel.gameObject.AddComponent<TweenAlpha>();
			delayedFade.duration = kFadeTime;
			// The delay equals the background fade time, so the content begins fading in only once
			// the background is fully shown.
			delayedFade.delay = kFadeTime;
			delayedFade.from = 0;
			delayedFade.to = 1;
		}
	
	    void NextButtonHit() {
	        // On the last page, for example page index 2 of 3 pages, a press closes the dialog
	        // instead of advancing.
	        if (page >= (totalPages - 1)) {
	            RemoveDialog();
		    }else{
	            page += 1;
	            UpdateLabels();
	        }
	    }
	    
	    void UpdateLabels() {
	        dialogLabel.text = textSnippets[page];
	        if (totalPages == 1) {
	            pageLabel.text = string.Empty;
	        }else{
	            // Pages are shown one-based, so page 0 of 3 reads 1/3.
	            pageLabel.text = (page + 1) + "/" + totalPages;
	        }
	        if (page == (totalPages - 1)){
	            nextButtonLabel.text = finalButtonLabelText;
	        }
	    }
	    
	    void RemoveDialog() {
            // closeAction runs before the fade, and the button is disabled so a second tap, on
            // either button, cannot close again.
            if (!nextButton.isEnabled) {
                return;
            }
            if (closeAction != null) {
                closeAction();
            }
	        nextButton.isEnabled = false;
	        GameController.Instance.gameDialogZOffset += Constants.DIALOG_SEPARATION;
            // Tweens left from the opening fade are destroyed at once so they cannot keep driving
            // alpha against the closing fades.
            TweenAlpha closeFade = contentPanel.GetComponent<TweenAlpha>();
            if (closeFade) {
                DestroyImmediate(closeFade);
            }
            TweenAlpha closeFadeBg = backgroundPanel.GetComponent<TweenAlpha>();
            if (closeFadeBg) {
                DestroyImmediate(closeFadeBg);
            }
            TweenAlpha.Begin(contentPanel.gameObject, kFadeTime, 0);
            TweenAlpha tween = backgroundPanel.gameObject.AddComponent<TweenAlpha>();
            tween.duration = kFadeTime;
            tween.delay = kFadeTime;
            tween.from = 1;
            tween.to = 0;
	        // The content fades out first and the background after the same delay, so destroying
	        // at twice the fade time waits for both fades.
	        StartCoroutine(Util.DestroyDelayed(gameObject, kFadeTime*2));
	    }
	    
	    void CloseButtonHit() {
	        RemoveDialog();
	    }
}
