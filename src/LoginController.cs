/*
 * Drives the login screen in three modes kept by two flags: plain login, new-user creation and
 * password reset. Each button handler swaps which inputs and buttons are visible. Each input
 * submit re-runs validation for the current mode, which turns that mode's action button on or off.
 * Parse calls finish in a task continuation, so every UI change after them is queued through
 * Loom.QueueOnMainThread. A successful login stores the credentials for the next Start and records
 * the session, then routes to hero selection or, after fetching the current hero, to the home
 * screen; sign-up ends by running the same login path.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Parse;

public class LoginController : SceneController
{
    /// <summary>
    /// Start assigns these as the inputs' defaultText, shown while the matching field is empty.
    /// </summary>
    private const string kDefaultUsernameValue = "USERNAME";
    private const string kDefaultPasswordValue = "PASSWORD";
    private const string kDefaultEmailValue = "E-MAIL";

    public UIButton loginButton;
    public UIButton createButton;
    public UIButton resetButton;
    public UIInput usernameInput;
    public UIInput passwordInput;
    public UIInput emailInput;
    public GameObject cancelButton;
    public GameObject createNewButton;
    public GameObject forgotPasswordButton;
    public UILabel infoText;

    /// <summary>
    /// Captured from the label in Start so that validation failures, failed requests and cancel can
    /// put the original prompt back.
    /// </summary>
    string startingInfoText;

    /// <summary>
    /// Together with resettingPassword this picks which checks ValidateReadyToSubmit runs; in this
    /// class both flags are cleared only by CancelButtonPressed.
    /// </summary>
    private bool creatingNewUser = false;
    private bool resettingPassword = false;

    private void Start()
    {
        Flurry.LogEvent("Screen - Login");

        GameController.Instance.forcingLogout = false;
        // Must be read before any handler overwrites infoText, since every failure path restores
        // this value.
        startingInfoText = infoText.text;
        FadeIn();

        usernameInput.text = string.Empty;
        usernameInput.defaultText = kDefaultUsernameValue;
        passwordInput.text = string.Empty;
        passwordInput.defaultText = kDefaultPasswordValue;
        emailInput.text = string.Empty;
        emailInput.defaultText = kDefaultEmailValue;

        // if a user is selected in the prefs panel use that
        if (CryptoPlayerPrefs.HasKey("USER_PREF_USERNAME") && CryptoPlayerPrefs.HasKey("USER_PREF_PASSWORD"))
        {
            // In this class both keys are written only after a successful login. A returning
            // player therefore gets the fields filled, and login is enabled directly because no
            // submit event has run validation yet.
            usernameInput.text = CryptoPlayerPrefs.GetString("USER_PREF_USERNAME", string.Empty);
            passwordInput.text = CryptoPlayerPrefs.GetString("USER_PREF_PASSWORD", string.Empty);
            Debug.Log("username/password found in player prefs");

            loginButton.isEnabled = true;
        }
        else
        {
            // With no saved credentials the password shows as plain text, and login stays off
            // until the username and password submits pass validation.
            passwordInput.label.password = false;

			loginButton.isEnabled = false;
        }
    }

    void Update()
    {
        // On Android the back button arrives as Escape and quits the app from this screen.
        if (Input.GetKeyDown(KeyCode.Escape) && Application.platform == RuntimePlatform.Android)
        {
            Application.Quit();
        }
    }

    void OnInputChanged()
    {
        Debug.Log("hit");
    }

    public void OnEmailSubmit()
    {
        // ValidateEmail returns null for an acceptable address and a message otherwise; only the
        // null check is used, because the dialog shows fixed text.
        string emailError = ValidateEmail();
        // Every submit re-runs ValidateReadyToSubmit, so a failing one turns the mode's button off.
        if (emailError != null)
        {
            GameController.Instance.AddErrorDialog("Invalid email");
            infoText.text = startingInfoText;
            ValidateReadyToSubmit();
        }
        else
        {
            ValidateReadyToSubmit();
        }
    }

    public void OnUsernameSubmit()
    {
        // Follows the email submit pattern, but the returned reason is appended to the dialog,
        // e.g. "Bad username: username cannot be blank".
        string usernameError = ValidateUsername();
        if (usernameError != null)
        {
            GameController.Instance.AddErrorDialog("Bad username: " + usernameError);
            infoText.text = startingInfoText;
            ValidateReadyToSubmit();
        }
        else
        {
            ValidateReadyToSubmit();
        }
    }

    public void OnPasswordSubmit()
    {
        string passwordError = ValidatePassword();
        if (passwordError != null)
        {
            GameController.Instance.AddErrorDialog("Bad password: " + passwordError);
            infoText.text = startingInfoText;
            ValidateReadyToSubmit();
        }
        else
        {
            ValidateReadyToSubmit();
        }
    }

    public void LoginButtonPressed()
    {
        // All three entry buttons are turned off while the request is pending, so a second login,
        // sign-up or reset cannot start. The failure path turns create and forgot password back on
        // but leaves login off until a submit revalidates the fields.
        loginButton.isEnabled = false;
        forgotPasswordButton.GetComponent<UIButton>().isEnabled = false;
        createNewButton.gameObject.GetComponent<UIButton>().isEnabled = false;

        infoText.text = "Logging into server.";
        Login();
    }

    private void Login()
    {
        // Reads the current text of both inputs, so CreateButtonPressed relies on the fields still
        // holding the new account's details when it calls this.
        ParseUser.LogInAsync(usernameInput.text, passwordInput.text).ContinueWith(t =>
        {
            if (t.IsFaulted)
            {
                Debug.Log("login failed");

                // The task wraps the Parse error in an AggregateException; only the first inner
                // exception is inspected.
                ParseException innerException = (ParseException)t.Exception.InnerExceptions [0];

                // ensure we're on the main thread - showing error messages probably not safe to do on other threads
                Loom.QueueOnMainThread(() =>
                {
                        // A message containing "404 Not Found" and one containing the Java
                        // FileNotFoundException name are both reported as bad credentials; any
                        // other failure shows the Parse error text.
                        if (innerException.Message.IndexOf("404 Not Found", StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            GameController.Instance.AddErrorDialog("LOGIN ERROR:\n\nINVALID USERNAME OR PASSWORD");
                        }
                        else
                        if (innerException.Message.IndexOf("Java.IO.FileNotFoundException", StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            GameController.Instance.AddErrorDialog("LOGIN ERROR:\n\nINVALID USERNAME OR PASSWORD");
                        }
                        else
                        {
                            GameController.ShowErrorFromParseTask(t, "LOGIN ERROR");
                        }
                
                        infoText.text = startingInfoText;

                        loginButton.isEnabled = false;
                        createNewButton.GetComponent<UIButton>().isEnabled = true;
                        forgotPasswordButton.GetComponent<UIButton>().isEnabled = true;
                        createButton.isEnabled = true;
                    }
                );
            }
            else
            {       
                // ensure we're on the main thread
				Loom.QueueOnMainThread(() =>
				{
                    Debug.Log("logged in");

                    // user logged in, write the username & password to prefs as in management mode
                    CryptoPlayerPrefs.SetString("USER_PREF_USERNAME", usernameInput.text);
                    CryptoPlayerPrefs.SetString("USER_PREF_PASSWORD", passwordInput.text);

                    // The result is cast to the ParseBarcodeWarsUser subclass and becomes the
                    // shared current user before the sync manager or later screens read it.
                    ParseBarcodeWarsUser newUser = (ParseBarcodeWarsUser)t.Result;

                    ParseController.Instance.currentUser = newUser;

                    // update current user
                    ParseController.Instance.syncManager.UpdateUserFromCachedIfAvailable(newUser);

                    // update login count
                    newUser.Sessions = newUser.Sessions + 1;
               
                    // update platform
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        // Android and iPhone players are named here; anything else, such as the
                        // editor, is recorded as "Unknown".
                        newUser.Platform = "Android";
                    }
                    else if (Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        newUser.Platform = "iOS";
                    }
                    else
                    {
                        newUser.Platform = "Unknown";
                    }
                    // Called after UpdateUserFromCachedIfAvailable and after the Sessions and
                    // Platform edits, so the object passed along already carries all of them; a
                    // user whose count was 4 is handed over with 5.
                    ParseController.Instance.syncManager.AddObjectToSaveCache(newUser);
							    
                    // retrieve the current hero pointed to by the user
                    ParseUserHero currentHeroPointer = newUser.CurrentUserHeroPointer;

					// Without a hero pointer there is nothing to fetch, so the flow goes straight
					// to initial hero selection.
					if (currentHeroPointer == null)
					{
						GameController.Instance.GoInitialHeroSelect();
					} else
					{
						Debug.Log("user has a pointer to current hero - getting info for hero " + currentHeroPointer.ObjectId
							);

						// currentUserHero is set, and the home screen opened, only after the fetch
						// succeeds and any cached copy of the hero has been applied.
						infoText.text = "Loading hero details ...";
						// A failed fetch logs out with its error instead of opening the home screen.
						currentHeroPointer.FetchAsync().ContinueWith(t2 =>
						{
							if (t2.IsFaulted)
							{
								GameController.ForceLoginFromTaskError(t2, "LOGIN ERROR");
								return;
							}
							Loom.QueueOnMainThread(() =>
							{
								// update the hero from cached Parse copy if we have one
								ParseController.Instance.syncManager.UpdateHeroFromCachedIfAvailable(currentHeroPointer);

								ParseController.Instance.currentUserHero = currentHeroPointer;

								GameController.Instance.GoHomeScreen();
							}
							);
						}
						);
					}		
				}
				);   
            }
        }
        );
    }

    private void OpenInfo()
    {
        GameController.Instance.AddGameDialog(new string[]
        {
            "BARCODE WARS WAS MADE IN EXAMPLEVILLE BY SAMPLE STUDIO LLC.", 
            "MUSIC\n\nMAIN THEME: PHIN PIE, ORIGINAL BY SAMPLE COMPOSER\n\nSFX\n\nBFXR.NET",
            "ART\n\nHEROES: ALEX ARTIST, JORDAN PAINTER AND CASEY SKETCH\nMONSTERS: RLTILES\nITEMS: DANA DRAWER\nUI: PAT DEVELOPER",
            "GAME DESIGN:\n\nCHRIS AND PAT DEVELOPER",
            "PROGRAMMING:\n\nPAT DEVELOPER\n\nTEST:\n\nJAMIE TESTER, ROBIN TESTER"
        });
    }

    public void CreateNewButtonPressed()
    {
        // The flag makes ValidateReadyToSubmit require username, password and email. The create
        // button starts disabled, so it can turn on only after those submits pass.
        creatingNewUser = true;

        loginButton.gameObject.SetActive(false);
        createButton.gameObject.SetActive(true);
        createButton.isEnabled = false;

        cancelButton.SetActive(true);
        createNewButton.SetActive(false);
        forgotPasswordButton.SetActive(false);

        // Fields are emptied so details typed for a login do not carry into the new account; the
        // password shows as plain text, as in the no-saved-credentials case.
        usernameInput.text = string.Empty;
        emailInput.gameObject.SetActive(true);
        emailInput.text = string.Empty;
        passwordInput.text = string.Empty;
        passwordInput.label.password = false;

        infoText.text = "Enter your details and hit the CREATE button.";
    }

    public void ForgotPasswordButtonPressed()
    {
        loginButton.gameObject.SetActive(false);
        createNewButton.SetActive(false);
        emailInput.gameObject.SetActive(true);
        cancelButton.SetActive(true);

        usernameInput.gameObject.SetActive(false);
        passwordInput.gameObject.SetActive(false);
        forgotPasswordButton.SetActive(false);
        resetButton.gameObject.SetActive(true);
        // Username and password are hidden and the flag limits validation to the email, so the
        // reset button stays off until an email submit passes.
        resetButton.isEnabled = false;

        resettingPassword = true;

		infoText.text = "To reset your password enter the email address you signed up with and hit RESET.";
    }

    public void ResetButtonPressed()
    {
        // On success the player is told to check their email, and CancelButtonPressed returns the
        // screen to login mode. On failure the screen stays in reset mode so the address can be
        // corrected.
        ParseUser.RequestPasswordResetAsync(emailInput.text).ContinueWith(t =>
        {
            if (t.IsFaulted || t.IsCanceled)
            {
                Loom.QueueOnMainThread(() =>
                {
                    Debug.Log("reset failed");

                    ParseException innerException = (ParseException)t.Exception.InnerExceptions [0];
                    // A "400 Bad Request" in the message is reported as an unknown email; any
                    // other failure shows the Parse error text.
                    if (innerException.Message.IndexOf("400 Bad Request", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        GameController.Instance.AddErrorDialog("RESET ERROR:\n\nUNKNOWN EMAIL");
                    }
                    else
                    {
                        GameController.ShowErrorFromParseTask(t, "RESET ERROR");
                    }
                });
            }
            else
            { 
                // ensure we're on the main thread
                Loom.QueueOnMainThread(() =>
                {
                    GameController.Instance.AddErrorDialog("Password reset request successful - please check your email for a link to reset password.");

                    CancelButtonPressed();
                });
            }
        });
    }

    public void CreateButtonPressed()
    {
        createButton.isEnabled = false;

        // The new account starts at level 1 with 43 stat points earned; these values are set
        // locally and sent with the sign-up.
        ParseBarcodeWarsUser newUser = new ParseBarcodeWarsUser();
        newUser.Username = usernameInput.text;
        newUser.Password = passwordInput.text;
        newUser.Email = emailInput.text;
        newUser.StatPointsEarned = 43;
        newUser.Level = 1;

        infoText.text = "Creating new User.";
        newUser.SignUpAsync().ContinueWith(t => 
        { 
            if (t.IsFaulted)
            {
                Loom.QueueOnMainThread(() =>
                {
                    ParseException innerException = (ParseException)t.Exception.InnerExceptions [0];
                    Debug.Log("create exception: " + innerException.ToString() + " message: >" + innerException.Message + "<");
                    // A "400 Bad Request" from sign-up is reported as a taken username or invalid
                    // email. After any failure the create button stays disabled until a submit
                    // revalidates the fields.
                    if (innerException.Message.IndexOf("400 Bad Request", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        GameController.Instance.AddErrorDialog("LOGIN ERROR:\n\nUSERNAME ALREADY IN USE OR INVALID EMAIL, PLEASE USE ANOTHER");
                    }
                    else
                    {
                        GameController.ShowErrorFromParseTask(t, "LOGIN ERROR");
                    }
                    infoText.text = startingInfoText;
                });
            }
            else
            {       
                // ensure we're on the main thread
				Loom.QueueOnMainThread(() =>
				{
                    infoText.text = "User created, logging in as new user.";
                    // Logging in with the same inputs means the normal login path stores the
                    // credentials and counts the first session for the new account.
                    Login();
				});
			}
		});
    }

    public void CancelButtonPressed()
    {
        // Clearing both flags returns validation to plain login mode. Every field is emptied and
        // login disabled, so username and password must be submitted again before logging in.
        creatingNewUser = false;
        resettingPassword = false;

        cancelButton.SetActive(false);
        createButton.isEnabled = false;
        createButton.gameObject.SetActive(false);
        emailInput.gameObject.SetActive(false);
        loginButton.gameObject.SetActive(true);
        loginButton.isEnabled = false;
        createNewButton.SetActive(true);        
        usernameInput.gameObject.SetActive(true);
        passwordInput.gameObject.SetActive(true);
        resetButton.gameObject.SetActive(false);
        forgotPasswordButton.SetActive(true);

        usernameInput.text = string.Empty;
        emailInput.text = string.Empty;
        passwordInput.text = string.Empty;
        passwordInput.label.password = false;

        infoText.text = startingInfoText;
    }

    private string ValidateUsername()
    {
        string username = usernameInput.text;

        // Rejects an empty name and anything longer than the input's maxChars. A null return means
        // valid; callers treat any non-null string as the error text.
        if (username.Length == 0)
        {
            return "username cannot be blank";
        }
        if (username.Length > usernameInput.maxChars)
        {
            return "username too long (max length is " + usernameInput.maxChars + ")";
        }
        return null; //else return no error
    }

    private string ValidatePassword()
    {
        string password = passwordInput.text;

        // Only emptiness is checked; no length or character rules apply to the password.
        if (password.Length == 0)
        {
            return "password cannot be blank";
        }
        return null; //else return no error
    }

    private string ValidateEmail()
    {
        const string match = @"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$";
        RegexOptions options = RegexOptions.IgnoreCase;
        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(match, options);

        if (regex.IsMatch(emailInput.text))
        {
            return null; //no error
        }
        else
        {
            return "Invalid e-mail address"; // an error
        }
    }

    private bool ValidateReadyToSubmit()
    {
        // Reset mode is checked first, then create, then plain login, and only the active mode's
        // button is switched. For example, in create mode with a valid email and password but an
        // empty username, the create button goes off and false is returned.
        if (resettingPassword)
        {
            if (ValidateEmail() == null)
            {
                resetButton.isEnabled = true;
                return true;
            }
            else
            {
                resetButton.isEnabled = false;
                return false;
            }
        }
        else
        if (creatingNewUser)
        {
            if (ValidateEmail() == null && ValidateUsername() == null && ValidatePassword() == null)
            {
                createButton.isEnabled = true;
                return true;
            }
            else
            {
                createButton.isEnabled = false;
                return false;
            }
        }
        else
        if (ValidateUsername() == null && ValidatePassword() == null)
        {
            loginButton.isEnabled = true;
            return true;
        }

        // Reached in login mode when either the username or the password fails, so the login
        // button is turned off.
        loginButton.isEnabled = false;
        return false;
    }

}
