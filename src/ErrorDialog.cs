/*
 * Shows a full-screen error panel that fades in on start, then fades out and destroys itself when
 * OK is pressed; Start sets up every child's color tweens, and OKButtonPressed runs those same
 * tweens in reverse.
 */
using UnityEngine;
using System.Collections;

public class ErrorDialog : MonoBehaviour {
	private const float kFadeTime = 0.5f;

	public UISprite backgroundSprite;
	public UILabel errorText;

	void Start () {
		ResizeBackground();
		errorText.color = Color.clear;
	
		foreach (UIWidget widget in gameObject.GetComponentsInChildren<UIWidget>()){
			widget.color = Color.clear;
			foreach (TweenColor tweenAlpha in widget.gameObject.GetComponentsInChildren<TweenColor>()){
				tweenAlpha.duration = kFadeTime;
				tweenAlpha.method = UITweener.Method.EaseIn;
				tweenAlpha.from = Color.clear;
			}
		}
		
	}
	
	void Update () {
	}
	
	private void ResizeBackground(){
		// The scale and the collider both take the screen's pixel size, so the background covers
		// the screen and catches taps anywhere.
		backgroundSprite.transform.localScale = new Vector3(Screen.width, Screen.height, 1);
		backgroundSprite.GetComponent<BoxCollider>().size = new Vector3(Screen.width, Screen.height, 1);
	}
	
	public IEnumerator OKButtonPressed(){
		foreach(TweenColor tween in gameObject.GetComponentsInChildren<TweenColor>()){
			tween.delay = 0;
			// Setting from to the previous target makes each tween run from the shown color to
			// clear, and the wait matches the fade time, so the object is destroyed only after the
			// fade ends.
			tween.from = tween.to;
			tween.to = Color.clear;
			tween.duration = kFadeTime;
			tween.Reset();
			tween.enabled = true;
		}
		
		yield return new WaitForSeconds(kFadeTime);
		Destroy(gameObject);
	}
}
