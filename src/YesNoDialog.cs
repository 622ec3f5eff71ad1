/*
 * Two-button dialog that runs the matching action, if one is set, and then destroys itself.
 */
using UnityEngine;

public class YesNoDialog : MonoBehaviour {

	private System.Action noAction;		
	private System.Action yesAction;
	public UILabel textLabel;

	public void SetupWithActionsAndText(System.Action actionOnYes, System.Action actionOnNo, string text){
			noAction = actionOnNo;
			yesAction = actionOnYes;
			textLabel.text = text;
	}

	void OnNoPress(){
			// If setup never ran, both actions are null and a press only closes the dialog.
			if (noAction != null) noAction();
			Destroy(gameObject);
	}
	
	void OnYesPress(){
			if (yesAction != null) yesAction();
			Destroy(gameObject);
	}
}
