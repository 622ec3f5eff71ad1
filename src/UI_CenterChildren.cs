/*
 * Moves all direct children together so the bounds of their widgets centre on this object's
 * position, horizontally, vertically or both. In play mode this runs at Start and, with
 * everyFrame, on every frame. repositionNow triggers one pass, also in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UI_CenterChildren : MonoBehaviour{
    public bool repositionNow;
	
	public enum Direction{
		None,
		Horizontal,
		Vertical,
		Both
	}
	
	public Direction direction = Direction.Both;
    public bool everyFrame = true;

    void Start() {
        if (Application.isPlaying) {
            Recenter();
        }
    }
	
	void Update () {
        if (everyFrame && Application.isPlaying) {
            Recenter();
        }
		
		if(repositionNow){
			repositionNow = false;
			Recenter();
		}
	}
	
	void Recenter(){
        if (direction != Direction.None) {
            // Bounds are measured once; shifting along x leaves their y centre unchanged, so the
            // vertical pass can reuse the same value.
            Vector3 center = NGUIMath.CalculateAbsoluteWidgetBounds(this.transform).center;
			
			if(direction == Direction.Horizontal || direction == Direction.Both){
	            // With a position x of 0 and a bounds centre x of 30, every child moves by -30.
	            float offsetX = this.transform.position.x - center.x;
	            foreach (Transform child in transform)
	            {
	                // Translate uses each child's own axes by default.
	                child.Translate(offsetX, 0, 0);
	            }
			}

			if(direction == Direction.Vertical || direction == Direction.Both){
	            float offsetY = this.transform.position.y - center.y;
	            foreach (Transform child in transform)
	            {
	                child.Translate(0, offsetY, 0);
	            }
			}
		}
	}
}
