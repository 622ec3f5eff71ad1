/*
 * Sets up the skill name label that appears with each hit number, showing MISS! when the roll
 * missed.
 */
using UnityEngine;

public class SkillNameLabelController : MonoBehaviour {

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

	public void SetupWithSkill(Skill s, int randomXOffset, int randomYOffset) {
		int scale = 56;
		label.transform.localScale = new Vector3(scale,scale,scale);
		// Uses the hit number's random offsets but sits 50 units lower, at a fixed scale of 56.
		label.transform.localPosition += new Vector3(randomXOffset,randomYOffset-50,0);
		if (s.skillHit) {
			label.text = s.parseSkill.SkillName;
		}
		else {
			label.text = "MISS!";
		}
		
		positionTween.from = label.transform.localPosition;
		positionTween.to += new Vector3(randomXOffset,randomYOffset,0);
	}
}
