using UnityEngine;

public class AudioController : MonoBehaviour {

	//declare any needed sound or music clips here
	AudioClip Stage1, Stage2, Stage3, Stage4, Stage5, Stage6, Stage7,
	OverworldSong, KeySound, DoorSound, OpenDoorSound, JumpSound, GravitySound;
	/// <summary>
	/// This one source plays both the looping music and the one-shot effects, so muting it silences
	/// both.
	/// </summary>
	AudioSource audioSource;

	private bool playSoundEffects = true;
	private bool playBackgroundMusic = true;

	void Awake(){
		// Both components go on the object named "Audio Controller", so that object must exist
		// when Awake runs.
		audioSource = GameObject.Find("Audio Controller").AddComponent<AudioSource>();
		GameObject.Find("Audio Controller").AddComponent<AudioListener>();

		//Load the music files here.
		Stage1 = Resources.Load<AudioClip>("maintheme");
		Stage2 = Resources.Load<AudioClip>("DST-Raiser");
		Stage3 = Resources.Load<AudioClip>("DST-Running");
		Stage4 = Resources.Load<AudioClip>("DST-2ndBallad");
		Stage5 = Resources.Load<AudioClip>("DST-1990");
		Stage6 = Resources.Load<AudioClip>("DST-ByTheField");
		Stage7 = Resources.Load<AudioClip>("DST-OceanEye");
		OverworldSong = Resources.Load<AudioClip>("overworldtheme");

		JumpSound = Resources.Load<AudioClip>("jump");
		GravitySound = Resources.Load<AudioClip>("weaponswipe03");
		KeySound = Resources.Load<AudioClip>("keysound");
		DoorSound = Resources.Load<AudioClip>("dooropen");
		// Both door sounds load the same clip.
		OpenDoorSound = Resources.Load<AudioClip>("dooropen");

		// Looping affects only the assigned music clip. PlayOneShot effects still play once.
		audioSource.loop = true;
	}

	void Update(){

		if (Input.GetKeyUp (KeyCode.M)) {
			ToggleMute();
		}
	}

	//add any needed sound or music clips as public functions here

	//=================================================
	//Getter methods

	//this prevents some sound effects from playing if they are
	//disabled in the game
	public bool isSoundEffectsPlaying() {
		return playSoundEffects;
	}
	
	public bool isBackgroundMusicPlaying() {
		return playBackgroundMusic;
	}

	public bool isMute(){
		return audioSource.mute;
	}

	public void pauseAudioSource () {
		audioSource.Pause ();
	}

	public void playAudioSource () {
		audioSource.Play ();
	}

	//=================================================
	//Toggle methods
	public void ToggleBackgroundMusic() {
		// Turning music back on only unmutes; the source stays paused until Play is called again.
		if( playBackgroundMusic) {
			audioSource.Pause();
			playBackgroundMusic = false;

			//if both sound effects are disabled, mute the audio source
			if( !isSoundEffectsPlaying() ) {
				audioSource.mute = true;
			}
		}
		else {
			
			playBackgroundMusic = true;
			audioSource.mute = false;
		}
	}

	/// <summary>
	/// This only sets the flag. It neither pauses nor mutes the source.
	/// </summary>
	public void SetBackgroundMusic(bool playMusic) {
		if (!playMusic) {
			playBackgroundMusic = false;
		}
		else {
			playBackgroundMusic = true;
		}
	}

	public void ToggleSoundEffects() {
		playSoundEffects = !playSoundEffects;
		
		//unmute if sound effects are on
		if( playSoundEffects) {
			audioSource.mute = false;
		}
		
		//mute if music and sound effects are off
		if( !isBackgroundMusicPlaying() && !isSoundEffectsPlaying() ) {
			audioSource.mute = true;
		}
	}

	/// <summary>
	/// Toggles between mute and unmute.
	/// When toggling, music playback is toggled on or off.
	/// Sound effects are always set to the opposite of mute.
	/// Unmuting music via this method despite its repercussions
	/// was done to save time.
	/// </summary>
	public void ToggleMute() {
		// Mute state, not the flags, decides the direction. Both flags are then forced to match
		// it.
		if( !audioSource.mute ) {
			SetBackgroundMusic(false);
			playSoundEffects = false;
			audioSource.mute = true;
		}
		else {
			SetBackgroundMusic(true);
			playSoundEffects = true;
			audioSource.mute = false;

		}
	}
	
	//=================================================
	//Playback controls
	
	//plays the background music for the various stages
	public void PlayLevelMusic(string stage){
		// Null or unknown stage names fall back to Stage1.
		if(stage == "Stage1"){
			audioSource.clip = Stage1;
		}else if(stage == "Stage2"){
			audioSource.clip = Stage2;
		}else if(stage == "Stage3"){
			audioSource.clip = Stage3;
		}else if(stage == "Stage4"){
			audioSource.clip = Stage4;
		}else if(stage == "Stage5"){
			audioSource.clip = Stage5;
		}else if(stage == "Stage6"){
			audioSource.clip = Stage6;
		}else if(stage == "Stage7"){
			audioSource.clip = Stage7;
		}else{
			audioSource.clip = Stage1;
		}
		audioSource.Play ();
	}

	public void PlayOverworldMusic () {
		// Skips restarting so the overworld song continues, unless another clip was set or
		// playback stopped.
		if (audioSource.clip != OverworldSong || !audioSource.isPlaying) { 
			audioSource.clip = OverworldSong;
			audioSource.Play ();
		}
	}

	public void PlayJumpSound(){
		// Checked here because effects share the source with music and may be off while it stays
		// unmuted.
		if (playSoundEffects == true) {
			audioSource.PlayOneShot (JumpSound);
		}
	}

	public void PlayGravitySwitchSound(){
		if (playSoundEffects == true) {
			audioSource.PlayOneShot (GravitySound);		
		}
	}

	public void PlayKeySound(){
		if (playSoundEffects == true) {
			audioSource.PlayOneShot (KeySound);		
		}
	}

	public void PlayOpenDoorSound(){
		if (playSoundEffects == true) {
			audioSource.PlayOneShot (OpenDoorSound);		
		}
	}

	public void PlayDoorSound(){
		if (playSoundEffects == true) {
			audioSource.PlayOneShot (DoorSound);		
		}
	}
}
