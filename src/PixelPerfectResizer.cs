/*
 * Rescales its object from a remembered base scale through Util.GetScreenSizeMultiplier, in play
 * mode and in edit mode. Two inspector flags work as one-shot buttons: one reverts to the base
 * scale, the other recomputes the scale.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PixelPerfectResizer : MonoBehaviour {
	public bool revertToOriginal = false;
	public bool updateNow = true;
	public Vector3 originalScale = Vector3.zero;
		
	// Use this for initialization
	void Start () {
		// A zero scale means no base has been captured yet; later starts keep the stored base
		// instead of compounding an already resized scale.
		if(originalScale == Vector3.zero){
			originalScale = transform.localScale;
		}
		updateNow = true;
	}
	
	// Update is called once per frame
	void Update () {
		if(revertToOriginal){
			revertToOriginal = false;
			transform.localScale = originalScale;
		}

		if(updateNow){
			updateNow = false;
			ResizeNow();
		}
	}

	void ResizeNow(){
		Vector3 newScale = Util.GetScreenSizeMultiplier(originalScale);
		if(transform.localScale != newScale){
			transform.localScale = newScale;
		}
	}
}
