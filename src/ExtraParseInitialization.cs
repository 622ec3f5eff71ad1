using Parse;

using UnityEngine;

/// <summary>
/// Registration must come before any login or query returns these classes, which is why it runs in
/// Awake. LoginController's cast of the logged-in user relies on it.
/// </summary>
public class ExtraParseInitialization : MonoBehaviour
{   
    void Awake()
    {
		// register all the Parse classes (Android thinks these may be optimized out if not done here
        ParseObject.RegisterSubclass<ParseBarcodeWarsUser>();

        ParseObject.RegisterSubclass<ParseBaseSkill>();
        ParseObject.RegisterSubclass<ParseUserSkill>();

        ParseObject.RegisterSubclass<ParseBaseHero>();
        ParseObject.RegisterSubclass<ParseUserHero>();

        ParseObject.RegisterSubclass<ParseBaseMonster>();
        ParseObject.RegisterSubclass<ParseBarcodeMonster>();
        ParseObject.RegisterSubclass<ParseMob>();

        ParseObject.RegisterSubclass<ParseLeaderboard>();
    }
}
