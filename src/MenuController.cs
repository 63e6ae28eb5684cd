/*
 * Draws the main menu with immediate-mode GUI: start or continue, new game, credits and quit, plus
 * a confirmation view before the save is reset. Layout sizes are computed once in Start from the
 * screen size and shared by the rect helpers.
 */
using UnityEngine;

public class MenuController : MonoBehaviour
{
    #region Style parameters
    private float btnWidth;
    private float btnHeight;
    private float btnHorizontalPos;
    private float btnVerticalPos;
    private float btnSpacing;
    private float btnFontSize;
    private float labelFontSize;
    private float titleSize;
    #endregion

    #region Menu setup
	// Textures
	public Texture backgroundTexture;
	public Texture gazeptLogo;

    // Button skin
    public GUISkin menuSkin;
    public GUIStyle titleStyle;
    #endregion

    private string focalpoint = "Focalpoint";    
    private string newGame = "New game";
    private string quitGame = "Quit game";
    private string credits = "Credits";

    private string confirmationMessage = "Are you sure you want to delete the saved data and start a new game?";
    /// <summary>
    /// Switches OnGUI between the main buttons and the confirmation view.
    /// </summary>
    private bool isConfirmation = false;

	private GameController gameController;

    #region Unity methods

    // Use this for initialization
    void Start()
    {
        gameController = GameController.Instance;

        // Example for a 1920×1080 screen: buttons are 768 wide and 129.6 high, starting at x 576
        // and y 324, with 21.6 spacing. Fonts truncate to 38 for buttons, 51 for labels and 129
        // for the title.
        btnWidth = Screen.width * 0.4f;
        btnHeight = Screen.height * 0.12f;
        btnHorizontalPos = (Screen.width * 0.5f) - (btnWidth / 2);
        btnVerticalPos = Screen.height * 0.3f;
        btnSpacing = Screen.height * 0.02f;
        btnFontSize = btnHeight * 0.3f;
        labelFontSize = btnHeight * 0.4f;
        titleSize = btnHeight * 1f;

        Screen.showCursor = true;
    }

    // The big one: GUI controls
    void OnGUI()
    {        
        if (menuSkin == null) return;

        // The else-if chain acts on at most one button per event. The confirmation check below is
        // a separate if, so after New game is clicked the confirmation view is drawn in the same
        // pass.
        if (!isConfirmation)
        {
            SetupMenuBackground();
          
            if (GUI.Button(buttonRectAtIndex(0), getStartButtonText()))
			{                
                gameController.StartGame();
            }
            else if (GUI.Button (buttonRectAtIndex (1), newGame))
			{
                isConfirmation = true;
            }  
            else if (GUI.Button(buttonRectAtIndex(2), credits))
            {
                Application.LoadLevel("Credits");
            }
            else if (GUI.Button(buttonRectAtIndex(3), quitGame))
            {
                gameController.QuitGame();
            }
        }
        if (isConfirmation)
        {	            
			SetupMenuBackground();
            // The message takes slot 0 at full screen width, so No and Yes use slots 1 and 2.
            GUI.Label(labelRectAtIndex(0), confirmationMessage);

            if (GUI.Button(buttonRectAtIndex(1), "No"))
			{                
				isConfirmation = false;
			}
            else if (GUI.Button(buttonRectAtIndex(2), "Yes"))
			{
                // Yes wipes the save before starting, so play begins at the overworld with empty
                // progress.
                GameController.Instance.ResetGame();
                GameController.Instance.StartGame();
            }
        }
    }
    #endregion

    #region Drawing helpers
    /// <summary>
    /// Calculate dimensions i:th button
    /// </summary>
    /// <returns>A rectangle in screen coordinates, in the middle of the screen and vertically i:th of n buttons.</returns>
    /// <param name="i">Zero based index of current button</param>
    Rect buttonRectAtIndex(int i)
    {
        // Each slot adds one button height plus one spacing: on a 1080-pixel screen, slot 2 sits
        // at 324 + 2 × 129.6 + 2 × 21.6 = 626.4.
        return new Rect(btnHorizontalPos, btnVerticalPos + (btnHeight * i) + (btnSpacing * i), btnWidth,btnHeight);
    }

    /// <summary>
    /// Same as buttonRectAtIndex but used to calculate dimensions for labels.
    /// </summary>
    Rect labelRectAtIndex(int i) {
        return new Rect(0, btnVerticalPos + (btnHeight * i) + (btnSpacing * i), Screen.width, btnHeight);
    }


	Rect logoRect() 
	{
		// A 4:1 rectangle, 12% of the screen width, anchored to the bottom-right corner.
		float logoWidth = (Screen.width * 0.12f);
		float logoHeight = logoWidth / 4;
		float horizontalPos = (Screen.width - logoWidth);
		float verticalPos = (Screen.height - logoHeight);
		return new Rect(horizontalPos, verticalPos, logoWidth, logoHeight);
	}

    Rect titleRect()
    {
        float width = (Screen.width * 0.5f);
        float height = Screen.height * 0.15f;
        float verticalPos = Screen.height * 0.08f;
        float horizontalPos = (Screen.width * 0.5f) - (width / 2);
        return new Rect(horizontalPos, verticalPos, width, height);
    }

    void SetupMenuBackground()
    {
        // Sets the skin's font sizes and rebuilds the bold title style from its label style on
        // every call, before drawing the full-screen background, title and logo.
        GUI.skin = menuSkin;
        menuSkin.button.fontSize = (int) btnFontSize;
        menuSkin.label.fontSize = (int)labelFontSize;
        titleStyle = new GUIStyle(menuSkin.label);
        titleStyle.fontSize = (int)titleSize;
        titleStyle.fontStyle = FontStyle.Bold;

        // Draw the background
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), backgroundTexture);

        GUI.Label(titleRect(), focalpoint, titleStyle);
        GUI.DrawTexture(logoRect(), gazeptLogo);
    }
    #endregion

    #region Button labels
    string getStartButtonText()
    {
        // Both labels lead to StartGame; the text only reflects whether the save holds any stage
        // state.
        if (GameController.Instance.IsFirstGame())
        {
            return "Start game";
        }
        return "Continue game";
    }
    #endregion
}
