/*
 * Shows and lays out the video control buttons for the current playback state through a single
 * static instance. The static entry points State, OnTapVideo, ShowEndOptions and SetScale each
 * return quietly when no instance exists; otherwise they call the private SetMode overloads.
 * SetMode toggles each button and the key frame renderer, then PositionButtons centres the active
 * buttons in one row. State records the last media state, which OnTapVideo reads to decide whether
 * a tap may toggle the pause button.
 */
using System.Collections.Generic;
using System.Timers;
using UnityEngine;

/**
 * An object must be added for this to be useful
 */
public class VideoControlSwitcher : MonoBehaviour
{
    private Timer hideAll;

    public Transform buttonPlay;

    public Transform buttonPause;	
	
    public Transform buttonReplay;
	
    public Transform buttonLink;

    public Transform buttonEndExit;
	
	public Transform buttonExit;
	
	public Renderer keyFramePlane;

	/// <summary>
	/// Until State is first called, OnTapVideo does nothing, because it acts only in PLAYING.
	/// </summary>
	private VideoPlayerHelper.MediaState lastState = VideoPlayerHelper.MediaState.ERROR  ;
	
	private static VideoControlSwitcher instance = null;
	
	/// <summary>
	/// SetScale multiplies from this captured value, so calling it twice with 2 still gives twice
	/// the original size, not four times.
	/// </summary>
	private Vector3 originalScale;
	
    /// <summary>
    /// The most recently constructed component becomes the instance used by every static entry
    /// point.
    /// </summary>
    private VideoControlSwitcher() {
        instance = this;
		hideAll = new Timer(3);
		hideAll.Elapsed += new ElapsedEventHandler(instance.TimerCompleted);
    }
	
	#region instance methods
    private void Start() {
		originalScale = transform.localScale;
	}
	
	public static void SetScale(float iconScaleFactor){
		if(!CheckInstance()){
			return;
		}
		
		instance._SetScale(iconScaleFactor);
	}
	
	private void _SetScale(float iconScaleFactor)
	{
		transform.localScale = originalScale * iconScaleFactor;
		// buttonExit gets this object's original scale times the factor, not its own.
		buttonExit.localScale = originalScale * iconScaleFactor;
		
		PositionButtons();
		
		Debug.Log("Menu Scale: " + transform.localScale);
		Debug.Log("Exit Button Scale: " + buttonExit.localScale);
	}
   
    /// <summary>
    /// This function sets which buttons to show
    /// given the state of the media player.
    /// The play button is passed in since it 
    /// has additional conditions that must be satisfied.
    /// </summary>
    /// <param name="state"></param>
    /// <param name="isPlayButtonVisible"></param>
    public static void State(VideoPlayerHelper.MediaState state, 
        bool isPlayButtonVisible, bool isExitButtonVisible) {
		
		if(!CheckInstance()){
			return;
		}

        if (Preferences.Instance.verboseLogging)
            Debug.Log("VideoControlSwitcher.State(" + state + ")");

		// Stored before the switch so later taps can be checked against it.
		instance.lastState = state;
		
		switch (instance.lastState) {
			case VideoPlayerHelper.MediaState.PLAYING:
    			// PLAYING hides every row button; OnTapVideo can later bring back the pause
    			// button.
    			instance.SetMode(false, false, false, false, false, isExitButtonVisible, false);
				break;
			case VideoPlayerHelper.MediaState.PAUSED: 
				instance.SetMode(true, false, false, false, false, isExitButtonVisible, false);
				break;
			case VideoPlayerHelper.MediaState.STOPPED: 
				// STOPPED shows replay and link together.
				instance.SetMode(false, false, true, true, false, isExitButtonVisible, false);
				break;
			case VideoPlayerHelper.MediaState.READY: 
				// READY is the only state that shows the key frame plane, and it shows play only
				// when the caller allows it.
				instance.SetMode(isPlayButtonVisible, false, false, false, false, isExitButtonVisible, true);
				break;
			
			case VideoPlayerHelper.MediaState.REACHED_END: 
			case VideoPlayerHelper.MediaState.NOT_READY: 
			case VideoPlayerHelper.MediaState.ERROR: 
			case VideoPlayerHelper.MediaState.PLAYING_FULLSCREEN: 
			default: 
				// Every other state also hides buttonExit, whatever isExitButtonVisible says.
				instance.SetMode(false, false, false, false, false, false, false);
				break;
		}
    }
	
	/// <summary>
	/// This should toggle the icons on and off when the 
	/// video is being played, otherwise it does nothing.
	/// </summary>
	/// <param name="show"></param>
	public static void OnTapVideo(bool show) {
		
		if(!CheckInstance()){
			return;
		}
		
        // The six-argument overload leaves buttonExit as it was, so a tap shows or hides only the
        // pause button.
        if (instance.lastState == VideoPlayerHelper.MediaState.PLAYING) {
            if (show)
                instance.SetMode(false, true, false, false, false, false);
            else
                instance.SetMode(false, false, false, false, false, false);
        }
	}
    public static void ShowEndOptions(VideoEndedControls videoEndedControls)
    {
		if(!CheckInstance()){
			return;
		}

        // The link button appears only for a non-empty webLinkUrl. buttonExit and lastState are
        // left unchanged, and the key frame is hidden.
        instance.SetMode(false, false, videoEndedControls.isReplayButtonVisible,
            !string.IsNullOrEmpty(videoEndedControls.webLinkUrl),
            videoEndedControls.isExitButtonVisible, false);
    }
    #endregion instance methods
		
    #region private members
    /// <summary>
    /// buttonExit and buttonEndExit are separate buttons: isExitButtonVisible drives the first, and
    /// showExit drives the second through the other overload.
    /// </summary>
    private void SetMode(bool showPlay, bool showPause, bool showReplay, bool showLink, bool showExit, bool isExitButtonVisible, bool showKeyFrame)
    {
        buttonExit.gameObject.SetActiveRecursively(isExitButtonVisible);
        SetMode(showPlay, showPause, showReplay, showLink, showExit, showKeyFrame);
    }

    private void SetMode(bool showPlay, bool showPause, bool showReplay, bool showLink, bool showExit, bool showKeyFrame)
    {
        buttonPlay.gameObject.SetActiveRecursively(showPlay);
        buttonPause.gameObject.SetActiveRecursively(showPause);
        buttonReplay.gameObject.SetActiveRecursively(showReplay);
        buttonLink.gameObject.SetActiveRecursively(showLink);
        buttonEndExit.gameObject.SetActiveRecursively(showExit);
		keyFramePlane.enabled = showKeyFrame;
      
		// Laid out after toggling, so only the buttons now active take part.
		PositionButtons();
    }
	
	private void PositionButtons()
	{
		// Left-to-right order is fixed: play, pause, replay, link, end exit.
		List<Transform> buttons = new List<Transform>();

		if (buttonPlay.gameObject.active)
		    buttons.Add(buttonPlay);
		
		if (buttonPause.gameObject.active)
		    buttons.Add(buttonPause);
		        
		if (buttonReplay.gameObject.active)
		    buttons.Add(buttonReplay);
		
		if (buttonLink.gameObject.active)
		    buttons.Add(buttonLink);
		
		if (buttonEndExit.gameObject.active)
		    buttons.Add(buttonEndExit);
		
		// With no active button, nothing is moved.
		if (buttons.Count > 0) {
	        // The first active button's first child sets the spacing for all of them.
	        float buttonWidth = buttons[0].GetChild(0).localScale.x;
			float padding = buttonWidth * 0.10f;
			// Example: three buttons of width 1 give padding 0.1 and step 1.1; offset = 2 * 0.5 *
			// 1.1 = 1.1, so the positions are -1.1, 0 and 1.1, centred on 0.
			float offset = (buttons.Count - 1.0f) * 0.5f * (buttonWidth + padding);

			for (int i = 0; i < buttons.Count; i++) {            
		        buttons[i].localPosition = new Vector3(i * (buttonWidth + padding) - offset, 0.0f, 0.0f);
		    }
		}
	}
	
    private void TimerCompleted(object sender, ElapsedEventArgs e) {
		// Hides the row buttons and key frame but not buttonExit.
		SetMode(false, false, false, false, false, false);
    }
	
	private void StopHideAllTimer() {
		hideAll.Stop();
	}
	
	private static bool CheckInstance()
	{
		// Logs the failure only when verbose logging is on.
		if(instance == null){
			if(Preferences.Instance.verboseLogging){
				Debug.Log("VideoControlSwitcher.CheckInstance() failed.");
			}
			
			return false;
		}
		
		return true;
	}
    #endregion private members
}
