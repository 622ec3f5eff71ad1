/*
 * Sets up one floating number spawned by Skill.AnimateHitLabel: its size, random offset, text,
 * colour, and the tweens that move and fade it.
 */
using UnityEngine;

public class HitLabelController : MonoBehaviour {

	public TweenPosition positionTween;
	public TweenColor colorTween;
	
	public UILabel label;
	
	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}

	void DestroyLabel() {
		Destroy(gameObject);
	}

	public void SetupWithSkill(Skill s, Fighter f, int randomXOffset, int randomYOffset) {
		// 98 * 140 / 98 evaluates to 140, so critical numbers draw larger than the normal size of
		// 98.
		int scale = s.Critical ? 98 * 140 / 98 : 98;
		label.transform.localScale = new Vector3(scale,scale,scale);
		label.transform.localPosition += new Vector3(randomXOffset,randomYOffset,0);

		positionTween.from = label.transform.localPosition;
		positionTween.to += new Vector3(randomXOffset,randomYOffset,0);
		
		// Heals show in green and damage in red, each fading from full to zero alpha.
		if (s.parseSkill.Healing) {
			label.text = s.Healing.ToString();
			label.color = new Color(0,1,0,1);
			
			colorTween.from = new Color(0,1,0,1);
			colorTween.to = new Color(0,1,0,0);
		}
		else {
			label.text = s.Damage.ToString();
			label.color = new Color(1,0,0,1);
			
			colorTween.from = new Color(1,0,0,1);
			colorTween.to = new Color(1,0,0,0);
		}
	}
}
