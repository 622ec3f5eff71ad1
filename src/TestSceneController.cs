/*
 * Test scene that drives a progress bar through an XP grant to show the level-up animations.
 */
using UnityEngine;
using System.Collections;

public class TestSceneController : SceneController
{
	public ProgressBar progressBar;

	// Use this for initialization
	void Start ()
	{
		Application.runInBackground = true;
		progressBar.TotalValue = 150;
		progressBar.StartingValue = 0;
		StartCoroutine(UpdateXPBarRoutine(progressBar, 10, 2000, null));
	}

	private IEnumerator TestHPBars() {
		yield return new WaitForSeconds(0.5f);
		progressBar.CurrentValue -= 500;
		yield return new WaitForSeconds(2);
		progressBar.CurrentValue += 2000;
		yield return new WaitForSeconds(2);
		progressBar.CurrentValue -= 500;
		yield return new WaitForSeconds(2);
		progressBar.CurrentValue += 10000;
	}
	
	private IEnumerator UpdateXPBarRoutine(ProgressBar bar, int currentLevel, int xpLeftToGrant, System.Action callback) {
		yield return new WaitForSeconds(1f);
		float speedUP = 0.15f;
		float maxSpeed = 0.05f;
		float speed = bar.kLeadBarScaleTime;
		float speedRatio = bar.kLeadBarScaleTime/bar.kFollowBarScaleTime;
		// Each pass adds all remaining XP to the bar but subtracts only the room left; for
		// example, with 2000 left, a total of 150 and a current value of 0, 1850 remains, so the
		// level rises and the total becomes the next level's requirement.
		while (xpLeftToGrant > 0) {
			int xpToGrant = xpLeftToGrant;
			xpLeftToGrant -= (bar.TotalValue - bar.CurrentValue); 
			bar.CurrentValue += xpToGrant;
			
			// A negative remainder means the last grant did not fill the bar, so the loop ends
			// without another level.
			if (xpLeftToGrant >= 0){
				currentLevel ++;
				yield return new WaitForSeconds(bar.kLeadBarScaleTime);
				bar.BarLabel.text = "LEVEL " + currentLevel;
				TweenScale t = bar.BarLabel.gameObject.GetComponent<TweenScale>();
				if (t == null){
					t = bar.BarLabel.gameObject.AddComponent<TweenScale>();
					Vector3 barScale = bar.BarLabel.transform.localScale;
					t.to = barScale;
					t.from = barScale * 1.1f;
				}
				t.duration = bar.kLeadBarScaleTime;
				
				t.Reset();
				t.enabled = true;
				t.Play(true);
				yield return new WaitForSeconds(bar.kFollowBarScaleTime);
				// Each level cuts the lead time by 0.15, never below 0.05, and keeps the follow
				// time at the same ratio; for example, 0.5 becomes 0.35, then 0.2, then 0.05.
				speed = Mathf.Max(maxSpeed, speed - speedUP);
				bar.kLeadBarScaleTime = speed;
				bar.kFollowBarScaleTime = speed/speedRatio;
				bar.TotalValue = Util.GetXPRequiredToLevel(currentLevel);
				bar.StartingValue = 0;
			}
		}
		
		if (callback != null){
			callback();
		}
	}
}
