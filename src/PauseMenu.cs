/*
 * Draws the in-game pause menu with Unity's immediate-mode GUI, and pauses or resumes play through
 * Time.timeScale and GameController.Instance.IsPaused. A set of boolean flags decides which screen
 * OnGUI draws on each pass: the stage or overworld main menu, quit confirmation, settings,
 * calibration, or the eye-tracker auto-pause notice. Escape in Update and every Continue button go
 * through TogglePause, which also clears the sub-screen flags. Calibration runs over many frames:
 * a button starts it, Update keeps advancing it, and the End button clears it.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour
{
	
	private float btnWidth;
	private float btnHeight;
	private float btnHorizontalPos;
	private float btnVerticalPos;
	private float btnSpacing;
	
	private float imageHeight;
	private float imageWidth;
	private int imageRectHeight;
	private int imageRectWidth;
	/// <summary>
	/// Counts SetupMenuBackground calls since the eye-tracker image was last loaded; it starts at
	/// 0.
	/// </summary>
	private int lastImageRead;
	
	private float btnFontSize;
	private float labelFontSize;
	private float titleSize;
	
	private string focalpoint = "FocalPoint";
	private string continueGame = "Continue Game";
	private string calibrateButton = "Calibrate Eye-Tracker";
	private string eyeTrackerButton = "Eye-Tracker";
	private string quitGame = "Quit Game";
	private string quit = "Quit";
	private string sureQuit = "Are you sure you want to quit?";
	private string mainMenu = "Main Menu";
	private string settings = "Settings";
	private string back = "Back";
	private string overworld = "Stage Select";
	private string reset = "Reset Stage";
	private string autoPauseMessage = "The game was paused because the eye-tracker cannot see your eyes";
	
	public bool gameIsPaused = false;
	private bool isQuitting = false;
	private bool isSettings = false;
	private bool isAutoPaused = false;
	
	private bool calibrating = false;
	private bool calStarted = false;
	private bool sendingEyeImage = false;
	
	private bool isSoundEffectsOn = false;
	private bool isBackgroundMusicOn = false;
	private bool isMute = false;
	
	public Texture pauseBackground;
	public Texture priveriaLogo;
	public Texture2D eyeTrackerPicture;
	
	private StageController stageController;
	private EyeTrackerController eyeTrackerController;
	private AudioController audioController;
	
	
	public GUISkin menuSkin;
	private GUIStyle titleStyle;
	
	/// <summary>
	/// Layout sizes are fractions of the screen size and are taken only here, so a later resolution
	/// change is not picked up. On a 1920x1080 screen, buttons are 768 by 129.6 at x 576 and y 324
	/// with 21.6 spacing, and the button and label fonts are 38.
	/// </summary>
	void Start()
	{
		eyeTrackerController = GameObject.Find("Eye-Tracker Controller").GetComponent<EyeTrackerController>();
		audioController = GameObject.Find ("Audio Controller").GetComponent<AudioController>();
		
		btnWidth = Screen.width * 0.4f;
		btnHeight = Screen.height * 0.12f;
		btnHorizontalPos = Screen.width * 0.5f - btnWidth/2;
		btnVerticalPos = Screen.height * 0.3f;
		btnSpacing = Screen.height * 0.02f;
		
		btnFontSize = btnHeight*0.3f;
		labelFontSize = btnHeight*0.3f;
		titleSize = btnHeight;
		
		imageHeight = Screen.height * 0.28f;
		// The 1.3333 factor gives a 4:3 picture. At 1080 high that is 302.4 by about 403.2, cut to
		// 302 and 403 for the texture.
		imageWidth = imageHeight * 1.3333f;
		imageRectHeight = (int)imageHeight;
		imageRectWidth = (int)imageWidth;
		
		// LoadImage later replaces this texture's size and contents with the decoded image, and
		// drawing scales it into the picture rect.
		eyeTrackerPicture = new Texture2D(imageRectWidth, imageRectHeight);

		// Without an eye tracker the cursor is shown once here and TogglePause leaves it alone.
		// With a tracker, TogglePause shows it only while paused.
		if (!eyeTrackerController.usingEyeTracker){
			Screen.showCursor = true;
		}
	}

	void Update()
	{
		// Escape is ignored during calibration, so the End calibration button is the only way out.
		if (Input.GetKeyUp (KeyCode.Escape) && !calibrating)
		{
			TogglePause ();
		}
		
		// Runs every frame while calibrating, so calibrate can start the tracker's calibration
		// once its delay has passed.
		if (calibrating && gameIsPaused)
		{
			calibrate();
		}
	}
	
	//Separate method for the element positioning code.
	Rect buttonRectAtIndex (int i)
	{
		// Rows stack downward from btnVerticalPos: y = btnVerticalPos + i × (btnHeight +
		// btnSpacing). At 1080 high, index 2 gives 324 + 2 × 151.2 = 626.4.
		return new Rect (btnHorizontalPos, btnVerticalPos + (btnHeight*i) + (btnSpacing * i), btnWidth, btnHeight);
	}
	
	Rect labelRectAtIndex (int i) {
		// Uses the same rows as the buttons but the full screen width, so long text such as the
		// auto-pause message has room.
		return new Rect (0, btnVerticalPos + (btnHeight*i) + (btnSpacing * i), Screen.width, btnHeight);
	}

	Rect CreateLogoRect()
	{
		float logoWidth = Screen.width * 0.12f;
		// The logo is 12% of the screen width and a quarter of that tall, anchored bottom-right.
		// At 1920 wide it is 230.4 by 57.6.
		float logoHeight = logoWidth / 4;
		
		return new Rect (Screen.width - logoWidth, Screen.height - logoHeight, logoWidth, logoHeight);
	}
	
	Rect CreateTitleRect()
	{
		
		float titleWidth = Screen.width * 0.5f;
		float titleHeight = Screen.height * 0.15f;
		float titleVertPos = Screen.height * 0.08f;
		// The title box is half the screen wide, centred, and 8% of the screen height down from
		// the top.
		float titleHorizPos = Screen.width * 0.5f - titleWidth/2;
		
		return new Rect (titleHorizPos, titleVertPos, titleWidth, titleHeight);
	}
	
	Rect CreateEyeTrackerPictureRect()
	{
		float imageVerticalPosition = 0;
		// The picture is centred horizontally at the top edge and is drawn in place of the title.
		float imageHorizontalPosition = Screen.width * 0.5f - imageWidth/2;
		
		return new Rect (imageHorizontalPosition, imageVerticalPosition, imageWidth, imageHeight);
	}
	
	/// <summary>
	/// Every screen calls this on each pass. It sets the skin and font sizes, rebuilds the bold
	/// title style from the skin's label, then draws the background, the logo, and either the
	/// eye-tracker picture or the title.
	/// </summary>
	void SetupMenuBackground()
	{
		GUI.skin = menuSkin;
		menuSkin.button.fontSize = (int)btnFontSize;
		menuSkin.label.fontSize = (int)labelFontSize;
		
		titleStyle = new GUIStyle(menuSkin.label);
		titleStyle.fontSize = (int)titleSize;
		titleStyle.fontStyle = FontStyle.Bold;
		
		GUI.DrawTexture (new Rect (0, 0, Screen.width, Screen.height), pauseBackground);
		GUI.DrawTexture (CreateLogoRect(), priveriaLogo);
		
		//check to see if there is a valid ET picture to display
		if (eyeTrackerController.usingEyeTracker && eyeTrackerController.activeUDPClient) {
			//only read the image every 10 frames to save battery
			if (lastImageRead > 10)
			{
				//check to see if this is the first time reading an image and issue start command if yes
				if (!sendingEyeImage) {
					eyeTrackerController.startSendingEyeTrackerImage();
				}
				//load the image from the ET controller
				eyeTrackerPicture.LoadImage (eyeTrackerController.getEyeTrackerImage());
				lastImageRead = 0;
			} 
			else 
			{
				// A load happens only once the counter exceeds 10. Starting from 0, the first load
				// is on the twelfth call, and each later one comes twelve calls after the reset to
				// 0. OnGUI can run several times per frame, so these are calls rather than frames.
				lastImageRead += 1;
			}
			// The last loaded picture is drawn on every call, including calls that skip the load.
			GUI.DrawTexture (CreateEyeTrackerPictureRect(), eyeTrackerPicture);
		} 
		else 
		{
			// Without a tracker or an active UDP client, the focalpoint text is drawn as the title
			// instead.
			GUI.Label (CreateTitleRect(), focalpoint, titleStyle);
		}
	}
	

	void OnGUI()
	{
		// Nothing is drawn until a skin is assigned, since SetupMenuBackground writes font sizes
		// into it.
		if (menuSkin == null) 
		{
			return;
		}
		
		//main pause menu for a stage
		if (gameIsPaused && !calibrating && !isQuitting && !isSettings && !isLastLoadedOverworld () && !isAutoPaused) 
		{
			// The stage main menu needs the game paused, no sub-screen flag set, and a scene other
			// than Overworld. Its buttons form an else-if chain, so a click runs one action and
			// the buttons after it are skipped on that pass.
			SetupMenuBackground();

			if (GUI.Button (buttonRectAtIndex (0), continueGame) && !calibrating) {
				TogglePause();
			} else if (GUI.Button (buttonRectAtIndex (1), reset)) {
				// The stage is reloaded first, then TogglePause restores timeScale 1 and the
				// audio.
				GameController.Instance.ReloadStage();
				TogglePause();
			} else if (GUI.Button (buttonRectAtIndex (2), calibrateButton)) {
				if (eyeTrackerController.usingEyeTracker) {
					// Without an eye tracker this button does nothing.
					calibrate();
				}
			} else if (GUI.Button (buttonRectAtIndex (3), settings)) {
				// Later blocks in this same OnGUI call read the flags set here, so the settings or
				// quit screen already appears on this pass.
				isSettings = true;
			}  else if (GUI.Button (buttonRectAtIndex (4), quit)) {
				isQuitting = true;
			}
		}
		
		//main pause menu for overworld
		if (gameIsPaused && !calibrating && !isQuitting && !isSettings && isLastLoadedOverworld () && !isAutoPaused)
		{
			// The overworld menu is the stage menu without Reset Stage, so Calibrate, Settings and
			// Quit each sit one row higher.
			SetupMenuBackground();

			if (GUI.Button (buttonRectAtIndex (0), continueGame) && !calibrating) {
				TogglePause();
			} else if (GUI.Button (buttonRectAtIndex (1), calibrateButton)) {
				if (eyeTrackerController.usingEyeTracker) {
					calibrate();
				}
			} else if (GUI.Button (buttonRectAtIndex (2), settings)) {
				isSettings = true;
			}  else if (GUI.Button (buttonRectAtIndex (3), quit)) {
				isQuitting = true;
			}
		}
		
		//quit pause menu for a stage
		if (gameIsPaused && isQuitting && !isLastLoadedOverworld ())
		{
			SetupMenuBackground();
			// Row 0 holds the question as a label. Back only clears isQuitting, which returns to
			// the main menu.
			GUI.Label (buttonRectAtIndex (0), sureQuit);
			if (GUI.Button (buttonRectAtIndex (1), back))
			{
				isQuitting = false;
			} 
			else if (GUI.Button (buttonRectAtIndex (2), overworld)) 
			{
				GameController.Instance.LoadOverworld ();
				// TogglePause is needed here because the game is still paused, and it restores
				// timeScale to 1.
				TogglePause();
			} 
			else if (GUI.Button(buttonRectAtIndex (3), mainMenu)) 
			{
				// Unpausing first matters because Time.timeScale keeps its value across scene
				// loads, so the menu scene would otherwise start with time stopped.
				TogglePause();
				Application.LoadLevel ("MenuScene");
			} 
			else if (GUI.Button (buttonRectAtIndex (4), quitGame)) 
			{
				GameController.Instance.QuitGame ();
			}
 		}
		
		//quit pause menu for an overworld
		if (gameIsPaused && isQuitting && isLastLoadedOverworld ())
		{
			SetupMenuBackground();
			// The overworld quit screen has no Stage Select, so Main Menu and Quit Game move up a
			// row.
			GUI.Label (buttonRectAtIndex (0), sureQuit);
			if (GUI.Button (buttonRectAtIndex (1), back))
			{
				isQuitting = false;
			} 
			else if(GUI.Button(buttonRectAtIndex (2), mainMenu)) 
			{
				TogglePause ();
				Application.LoadLevel ("MenuScene");
			} 
			else if (GUI.Button (buttonRectAtIndex (3), quitGame)) 
			{
				GameController.Instance.QuitGame ();
			}
		}
		
		if (gameIsPaused && isSettings) 
		{
			// Each label is read from the audio or tracker state on this pass, so a toggled
			// setting shows its new text on the next pass.
			SetupMenuBackground();
			
			if (GUI.Button(buttonRectAtIndex (0), GetSoundEffectsButtonText ())) {
				audioController.ToggleSoundEffects();
			} else if (GUI.Button(buttonRectAtIndex (1), GetBackgroundMusicButtonText ())) {
				audioController.ToggleBackgroundMusic();
			} else if (GUI.Button (buttonRectAtIndex (2), GetMuteButtonText ())) {
				audioController.ToggleMute();
			} else if (GUI.Button (buttonRectAtIndex (3), GetEyeTrackerButtonText ())) {
				eyeTrackerController.CreateEyeTrackerConnection();
			} else if (GUI.Button (buttonRectAtIndex (4), back)) {
				isSettings = false;
			}
		}
		
		// Ending calibration clears both calibrating and calStarted, so the next calibration waits
		// for its delay again. endCalibration is sent only when a tracker is in use.
		if (gameIsPaused && calibrating)
		{
			SetupMenuBackground();
			if (GUI.Button (buttonRectAtIndex (0), "End calibration"))
			{
				if (eyeTrackerController.usingEyeTracker) {
					eyeTrackerController.endCalibration();
				}
				calibrating = false;
				calStarted = false;
			}
		}
		
		if (gameIsPaused && isAutoPaused) 
		{
			SetupMenuBackground();
			
			// Shown after EyeTrackerAutoPause. The message fills row 0 across the full width, and
			// Continue sits in row 1.
			GUI.Label(labelRectAtIndex(0), autoPauseMessage);
			
			if (GUI.Button(buttonRectAtIndex (1), continueGame)) {
				TogglePause ();
			} 
		}
		
	}
	
	public void TogglePause()
	{
		// The flags are cleared on both pause and resume, so any later pause opens at the main
		// menu.
		isQuitting = false;
		isSettings = false;
		isAutoPaused = false;
		
		if (!gameIsPaused)
		{
			GameController.Instance.IsPaused = true;
			// A timeScale of 0 stops deltaTime-based movement. calibrate uses
			// Time.realtimeSinceStartup, which keeps running while paused.
			Time.timeScale = 0;
			gameIsPaused = true;
			audioController.pauseAudioSource ();
			if (eyeTrackerController.usingEyeTracker)
			{
					eyeTrackerController.startSendingEyeTrackerImage();
					sendingEyeImage = true;
			}
		}
		else
		{
			Time.timeScale = 1;
			GameController.Instance.IsPaused = false;
			gameIsPaused = false;
			// The audio source resumes only if background music is switched on.
			if (audioController.isBackgroundMusicPlaying ())
			{
				audioController.playAudioSource ();
			}
			if (eyeTrackerController.usingEyeTracker)
			{
					eyeTrackerController.stopSendingEyeTrackerImage();
			}
		}
		
		if (eyeTrackerController.usingEyeTracker)
		{
			// With a tracker, the cursor is visible exactly while paused.
			Screen.showCursor = gameIsPaused;
		}
	}
	
	public void EyeTrackerAutoPause()
	{
		// The flag must be set after TogglePause, because TogglePause clears it. If this is called
		// while already paused, the toggle resumes play, and the notice stays hidden because it
		// also needs gameIsPaused.
		TogglePause ();
		isAutoPaused = true;
	}
	
	private void calibrate()
	{
		// The first call, from a menu button, enters calibration and shows the calibration
		// display. Later calls from Update wait until realtimeSinceStartup is more than 2 seconds
		// past eyeTrackerController.startTime, then start calibration once, guarded by calStarted.
		if(!calibrating)
		{
			calibrating = true;
			eyeTrackerController.showCalibration();
		}
		else
		{
			if(Time.realtimeSinceStartup > (eyeTrackerController.startTime + 2) && !calStarted)
			{
				eyeTrackerController.startCalibration();
				calStarted = true;
			}		
		}
	}
	
	private string GetSoundEffectsButtonText ()
	{
		// The label getters query the controllers on every pass instead of caching, so the text
		// follows changes made anywhere.
		if (audioController.isSoundEffectsPlaying ())
		{
			return "Sound effects: ON";
		}
		else
		{
			return "Sound effects: OFF";
		}
	}
	
	private string GetBackgroundMusicButtonText ()
	{
		if (audioController.isBackgroundMusicPlaying ())
		{
			return "Background music: ON";
		}
		else
		{
			return "Background music: OFF";
		}
	}
	
	private string GetMuteButtonText ()
	{
		if (audioController.isMute ())
		{
			return "Mute: ON";
		}
		else
		{
			return "Mute: OFF";
		}
	}
	
	private string GetEyeTrackerButtonText()
	{
			if (eyeTrackerController.usingEyeTracker) 
			{
					return "EyeTracker Connected: YES";
			} 
			else 
			{
					return "EyeTracker Connected: NO";
			}
	}
	
	bool isLastLoadedOverworld () {
		// An exact, case-sensitive match on the scene name "Overworld"; any other scene counts as
		// a stage.
		return Application.loadedLevelName.Equals("Overworld");
	}
}
