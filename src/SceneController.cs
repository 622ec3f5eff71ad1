/*
 * Fades the camera to and from black, and fills the top bar's level, XP and gold labels from
 * ParseController's current user.
 */
using UnityEngine;

public class SceneController : MonoBehaviour {

    private UILabel LevelLabel;
    private UILabel XPLabel;
    private UILabel GoldLabel;
    private UILabel GemsLabel;

    public GameObject TopUI;
    public GameObject BottomMenuUI;

    public void FadeIn() {
        CameraFade.StartAlphaFade(Color.black, true, Constants.SCREEN_FADE_IN_TIME);
    }

    public void FadeOut() {
        CameraFade.StartAlphaFade (Color.black, false, Constants.SCREEN_FADE_OUT_TIME);
    }

    public void SetupTopUI() {

        // Labels are found once, by child name under TopUIPanel, and cached; the check looks only
        // at LevelLabel.
        if (LevelLabel == null) {
            var panel = GameObject.Find("TopUIPanel");
            LevelLabel = FindChildGameObject(panel, "levelValueLabel").GetComponent<UILabel>();
            XPLabel = FindChildGameObject(panel, "xpValueLabel").GetComponent<UILabel>();
            GoldLabel = FindChildGameObject(panel, "goldValueLabel").GetComponent<UILabel>();
        }

        var pbcUser = ParseController.Instance.currentUser;
        // With no user, the labels keep their previous text.
        if (pbcUser != null) {
            var level = pbcUser.Level;
            LevelLabel.text = "" + level;
            // XP reads as progress toward the amount Util gives for the current level, with both
            // numbers kilo-formatted.
            XPLabel.text = pbcUser.XP.KiloFormat() + "/" + Util.GetXPRequiredToLevel(level).KiloFormat();
            GoldLabel.text = pbcUser.Gold.KiloFormat();
        }

    }

    public static GameObject FindChildGameObject(GameObject g, string searchName) {
        // The search includes g itself and skips inactive children. The first match wins, and null
        // means no match.
        var children = g.transform.GetComponentsInChildren <Transform>();
        foreach(var foundChild in children) {
            if (foundChild.name == searchName) {
                return foundChild.gameObject;
            }
        }

        return null;
    }
}
