/*
 * Shows a full-screen credits page with Unity's immediate-mode GUI. Start fills the two string
 * arrays once. OnGUI then redraws every frame a centered title, two column headings and the array
 * entries beneath them, recomputing font sizes and rectangles from the current screen size so the
 * layout follows resolution changes. Update loads the menu scene on Escape release or a left
 * click.
 */
using UnityEngine;

public class Credits : MonoBehaviour {

	public Texture background;
	
	//Used for displaying text of credits for music
	private string[] musicTitles;
	private string[] developers;

	//font size is percentage of screen height;
	private int titleFontSize;
	private int headingFontSize;
	private int normalFontSize;
	
	private GUIStyle titleStyle;
	
	private string credits = "Credits";
	private string music = "Music";
	private string developersTitle = "Developers";

	private float leftColumnPos = 0.1f;
	private float rightColumnPos = 0.6f;
	
	// Use this for initialization
	void Start () {
		// Thirteen slots, all filled below; each entry becomes one row in the left column.
		musicTitles = new string[13];

		musicTitles[0] = "Artist Alpha";
		musicTitles[1] = "Artist Bravo";
		musicTitles[2] = "Artist Charlie";
		musicTitles[3] = "Artist Delta";
		musicTitles[4] = "Artist Echo";
		musicTitles[5] = "Artist Foxtrot";
		musicTitles[6] = "Artist Golf";
		musicTitles[7] = "Artist Hotel";
		musicTitles[8] = "Artist India";
		musicTitles[9] = "Artist Juliet";
		// An empty entry draws as a blank row that separates the artist list from the license
		// lines.
		musicTitles[10] = string.Empty;

		musicTitles[11] = "Music available under Creative Commons License";
		musicTitles[12] = "http://creativecommons.org/licenses/by/3.0/";
		
		// Six slots, with index 4 left empty as a spacer before the final line.
		developers = new string[6];
		developers[0] = "Developer One";
		developers[1] = "Developer Two";
		developers[2] = "Developer Three";
		developers[3] = "Developer Four";
		developers[4] = string.Empty;

		developers[5] = "Developed in association with Example Partner";
		

	}

	void Update() {
		if( Input.GetKeyUp(KeyCode.Escape) || Input.GetMouseButtonDown(0) ) {
			Application.LoadLevel("MenuScene");
		}
	}
	
	void OnGUI () {
		GUI.DrawTexture( new Rect(0f, 0f, Screen.width, Screen.height), background );
		
		//titles
		titleFontSize = (int)(Screen.height * 0.10f);
		// These settings change the shared GUI.skin label style, so each section sets size, style
		// and alignment again before drawing.
		GUI.skin.label.fontSize = titleFontSize;
		GUI.skin.label.fontStyle = FontStyle.Bold;
		GUI.skin.label.alignment = TextAnchor.MiddleCenter;
		GUI.Label(CreateTitleRect (), credits);
		
		headingFontSize = (int)(Screen.height * 0.05f);
		GUI.skin.label.fontSize = headingFontSize;
		GUI.skin.label.fontStyle = FontStyle.Normal;
		GUI.skin.label.alignment = TextAnchor.MiddleLeft;
		GUI.Label(labelRectAtIndex(0, headingFontSize, leftColumnPos), music);
		GUI.Label(labelRectAtIndex(0, headingFontSize, rightColumnPos), developersTitle);
		
		normalFontSize = (int)(Screen.height * 0.025f);
		GUI.skin.label.fontSize = normalFontSize;
		// Entries start at row 2, so row 1 stays blank beneath the headings in row 0.
		for(int i = 0; i < musicTitles.Length; i++) {
			GUI.Label(labelRectAtIndex(i + 2, normalFontSize, leftColumnPos), musicTitles[i]);
		}
		
		for(int i = 0; i < developers.Length; i++) {
			GUI.Label(labelRectAtIndex(i + 2, normalFontSize, rightColumnPos), developers[i]);
		}

	}
	
	Rect CreateTitleRect() {
		float w = Screen.width * 0.5f;
		float h = Screen.height * 0.15f;
		float y = Screen.height * 0.05f;
		float x = Screen.width * 0.5f - w / 2;
		return new Rect( x, y, w, h);
	}
	
	/// <summary>
	/// Row height is twice the font size, and the margin is added in plain pixels. At screen height
	/// 600, heading row 0 sits at y=126 with height 60. Normal row 2 (font 15, height 30) sits at
	/// 126+60+0.01=186.01, just below the heading.
	/// </summary>
	Rect labelRectAtIndex(int i, int fontSize, float columnPos) {
		float margin = 0.005f;
		float w = Screen.width * 0.4f;
		float h = fontSize * 2; //double for padding
		float startY = Screen.height * 0.21f;
		float x = Screen.width * columnPos;
		return new Rect(x, startY + (h * i) + (margin * i), w, h);
	}
}
