/*
 * Stretches the object to the screen's pixel width, height or both, once per scaleNow request,
 * also in the editor. It divides out the scale of a parent PixelPerfectResizer and can resize a
 * panel's clip area to match.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ScaleToScreenSize : MonoBehaviour
{
    public bool snapToWidth;
    public bool snapToHeight;
    public UIPanel optionalPanelToAdjustClippingOn;

    public bool resetScaleToOriginal;
    
    public Vector3 originalScale = Vector3.zero;
	public bool scaleNow = true;

	void Start ()
	{
		// A zero originalScale counts as unset, so a value saved in the inspector survives Start.
		if (originalScale == Vector3.zero)
		{
			originalScale = transform.localScale;
		}
		
		scaleNow = true;
	}

    void Update()
    {
        // Applied every frame while set, and before any pending ScaleNow, which then measures from
        // the original scale.
        if(resetScaleToOriginal)
            transform.localScale = originalScale;

		if(scaleNow){
			scaleNow = false;
			ScaleNow();
		}
    }

    void ScaleNow()
    {
        Vector3 newScale = transform.localScale;
        if (snapToWidth)
        {
            newScale = new Vector3(Screen.width, newScale.y, newScale.z);
        }

        if (snapToHeight)
        {
            newScale = new Vector3(newScale.x, Screen.height, newScale.z);
        }

        // This comparison uses the screen size before the parent's scale is divided out.
        if (transform.localScale != newScale)
        {
            PixelPerfectResizer pixelResizer = transform.parent.GetComponent<PixelPerfectResizer>();
            if (pixelResizer != null)
            {
                if (snapToWidth)
                {
                    // For example, 1280 pixels under a parent scaled 2 gives 640.
                    newScale = new Vector3(newScale.x * (1.0f / pixelResizer.gameObject.transform.localScale.x), newScale.y, newScale.z);
                }
                if (snapToHeight)
                {
                    newScale = new Vector3(newScale.x, newScale.y * (1.0f / pixelResizer.gameObject.transform.localScale.y), newScale.z);
                }

                if (name == "Annoyingbackground")
                {
                    Debug.Log("2newScale parent x scale :" + pixelResizer.gameObject.transform.localScale.x + " Now: " + newScale.x + " " + newScale.y + " " + newScale.z);
                }
            }

            transform.localScale = newScale;


            if (optionalPanelToAdjustClippingOn != null)
            {
                // Keeps the clip centre and sets the clip size to the new scale, truncated to
                // whole units.
                optionalPanelToAdjustClippingOn.clipRange = new Vector4(optionalPanelToAdjustClippingOn.clipRange.x, optionalPanelToAdjustClippingOn.clipRange.y, (int)newScale.x, (int)newScale.y);
            }
        }
    }
}
