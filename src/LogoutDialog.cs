/*
 * Logout confirmation: No just closes the dialog, while Yes closes it and opens the login screen.
 */
using UnityEngine;

public class LogoutDialog : MonoBehaviour {
	
	void OnNoPress(){
		Destroy(gameObject);
	}
	
	void OnYesPress() {
		Destroy(gameObject);
		GameController.Instance.GoLoginScreen(true, true);
	}
}
