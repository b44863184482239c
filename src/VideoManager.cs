using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Class manages all the video playback.
/// </summary>
public class VideoManager : MonoBehaviour {

	// Manages the mode of video player.
	private enum PlayerState { Null, Idle, Initialized, Ready, Change };

	public Material standardMaterial;

	public Material chromaKeyMaterial;

	public GameObject border; // plane that creates the edge around the video

	public GameObject KeyFramePlane; // plane that holds the video keyframe

	public TextAsset defaultKeyframeBytes; // default key frame image data

	public Transform menuPlane; // holds play and exit button

	public Transform exitButton; // x button to exit video

	// video state options.
	public const string END_OPTION_CLOSE = "close";
	public const string END_OPTION_REPLAY = "replay";
	public const string END_OPTION_SHOW_CONTROLS = "showControls";
	public const string END_OPTION_OPEN_URL = "Open URL";

	// video player helper for android and IOS platform specific operations
	private VideoPlayerHelper videoPlayer;

	private VideoPlayerHelper.MediaState _currentState = VideoPlayerHelper.MediaState.NOT_READY;

	/// <summary>
	/// CurrentState variable allows us to see the current state 
	/// of the video and respond appropriately. 
	/// </summary>
	/// <value>The state of the current.</value>
	public VideoPlayerHelper.MediaState CurrentState { 
		get { return _currentState;}
		set {
			// HandleStateChange runs before the field is assigned, so inside it CurrentState still
			// holds the old state; the fullscreen check at its end depends on that.
			HandleStateChange(value);
			_currentState = value;
		}
	}

	// standard mediastates, these are the states where play and pause is handled
	private IList<VideoPlayerHelper.MediaState> standardMediaStates = new System.Collections.ObjectModel.ReadOnlyCollection<VideoPlayerHelper.MediaState>(new List<VideoPlayerHelper.MediaState>() {
		VideoPlayerHelper.MediaState.PLAYING,
		VideoPlayerHelper.MediaState.READY,
		VideoPlayerHelper.MediaState.PAUSED,
		VideoPlayerHelper.MediaState.STOPPED
	});

	// type of video player.
	private VideoPlayerHelper.MediaType mediaType = VideoPlayerHelper.MediaType.ON_TEXTURE_FULLSCREEN;

	private PlayerState playerState; // current player state.

	// video texture and keyframe image data
	private Texture2D videoTexture;
	private byte[] keyFrame;

	// normal play sequence or augmented video
	private Transform target;
	private Renderer borderRenderer;
	private Mesh borderMesh;
	private MeshFilter borderFilter;

	// normal play sequence
	private Transform myTransform;
	private Renderer myRenderer;
	private Mesh myMesh;

	// keyframe renderers and mesh
	private Renderer keyFramePlaneRenderer;
	private MeshFilter keyFramePlaneFilter;

	// keyframe, video texture, paths, and video offset
	private Texture2D keyFrameTexture;
	private MeshFilter myFilter;
	private MeshCollider myCollider;
	private string videoFilePath;
	private string fullscreenPath;
	private float pausedPosition = 0.0f;
	private float offsetTime;

	// true if tapped off screen
	private bool tappedOutside = false;

	// the video has been tapped
	private bool tappedVideo = false;

	// truew if the 2d video can be played on the texture
	private bool playableOnTexture = false;

	// state of the video
	private bool readyToPlay = false;
	private bool forceFullScreen = false;
	private bool isLost = false;

	// true if the video is a 3D experience without AR
	private bool withAR = false;
	private float previousPinchDistance = -1f;
	public float pinchPadding = 20f;

	// video end variables
	// Event handler events for videos
	private string mVideoEndedURL;
	private EventManager eventManager;

	// holds the option to end videos
	private VideoEndedControls mVideoEndedControls;

	// event handler for exiting videos
	private EventHandler<EventArgs> exitEventHandler;

	// event handler for showing the video control options
	private EventHandler<EventArgs> optionsEventHandler;

	// event handler to open url after video is finished.
	private EventHandler<EventArgs> urlEventHandler;

	// Instance of video manager class which
	// manages video playback.
	static VideoManager instance = null;

	// video fade variables
	// true if the video is in a fade in state
	private bool mFadingIn;

	// true if the video is in a fade out state
	private bool mFadingOut;

	// true if this is the start from a new video or after each loop
	private bool mFadeOnce;

	// amount of time in seconds for video to fade in
	private float mFadeInTime;

	// amount of time in seconds for video to fade out
	private float mFadeOutTime;

	// timer for fading the video in and out
	private float mFadeTimer;

	// determines whether we are looping the video or not
	private bool loopVideo = false;

	// determines if the video is initially paused on start
	private bool pausedOnStart = false;

	// flag for playbutton visibility
	private bool playButtonVisible;

	// flag for exit button visibility
	private bool exitButtonVisible;

	// flag for tap to video for pause and play
	private bool tapToPauseEnabled;

	/// <summary>
	/// Gets the instance of video manager class. Singleton behavior.
	/// </summary>
	/// <value>The instance.</value>
	public static VideoManager Instance { 
		get {
			return instance;
		}
	}

	/// <summary>
	/// Gets the current material.
	/// </summary>
	/// <value>The current material.</value>
	public Material CurrentMaterial { 
		get {
			return renderer.material;
		}
	}

	/// <summary>
	/// Initialization of video manager.
	/// </summary>
	void Awake() {
		instance = this;
		myTransform = transform;
		myRenderer = renderer;
		myFilter = gameObject.GetComponent<MeshFilter>();
		myCollider = collider as MeshCollider;
	}

	/// <summary>
	/// Initialization of event handlers for the video.
	/// </summary>
	void Start() {
		border.transform.localPosition = new Vector3(0, -0.1f, 0);
		KeyFramePlane.transform.localPosition = new Vector3(0, 0.1f, 0);
		borderRenderer = border.renderer;
		borderFilter = border.GetComponent<MeshFilter>();
		
		keyFramePlaneRenderer = KeyFramePlane.renderer;
		keyFramePlaneFilter = KeyFramePlane.GetComponent<MeshFilter>();
		
		eventManager = EventManager.Instance;
		exitEventHandler = ExitToSparks;
		optionsEventHandler = ShowEndOptions;
		urlEventHandler = OpenUrl;

		videoPlayer = new VideoPlayerHelper();

		myRenderer.enabled = false;
		myCollider.enabled = false;
		borderRenderer.enabled = false;
		keyFramePlaneRenderer.enabled = false;
		CurrentState = VideoPlayerHelper.MediaState.NOT_READY;

	}

	/// <summary>
	/// Update and render the video. 
	/// Handles playing and pausing video.
	/// </summary>
	void Update() {
		// handles video fade.
		HandleFade();
		// Change is a hold state set while the player is being stopped or unloaded; nothing
		// advances until SetTarget or PlayArVideo moves it to Idle.
		switch(playerState) {
		case PlayerState.Change:
			return;
		case PlayerState.Null:
			if(!videoPlayer.Init()) {
				if(Preferences.Instance.verboseLogging) { 
					Debug.Log("Could not initialize video player");
				}
				CurrentState = VideoPlayerHelper.MediaState.ERROR;
				this.enabled = false;
				return;
			}
			InitVideoTexture();
			// Init runs once; the manager then waits in Change until a target or AR video is
			// assigned.
			playerState = PlayerState.Change;
			break;
		case PlayerState.Idle:
			GaldarixUtils.Log ("Video Load: " + videoFilePath + "\nVideo Exists: " + File.Exists(videoFilePath));
			if(!videoPlayer.Load(videoFilePath, mediaType, false, 0.0f)) {
				GaldarixUtils.Log ("Could not load video '" + videoFilePath + 
				                "' for media type "+ mediaType);
				CurrentState = VideoPlayerHelper.MediaState.ERROR;
				this.enabled = false;
				return;
			}
			playerState = PlayerState.Initialized;
			break;
		case PlayerState.Initialized: 
			VideoPlayerHelper.MediaState mediaState = videoPlayer.GetStatus();
			GaldarixUtils.Log ("Video Media State: " + mediaState.ToString());
			if(mediaState == VideoPlayerHelper.MediaState.ERROR) {
				GaldarixUtils.Log ("Could not load video '" + videoFilePath + 
				                "' for media type "+ mediaType);
				CurrentState = VideoPlayerHelper.MediaState.ERROR;
				this.enabled = false;
			}
			else if(mediaState < VideoPlayerHelper.MediaState.NOT_READY) {
				// A pinch-out sets forceFullScreen, which overrides on-texture playback even when
				// the platform supports it.
				playableOnTexture = videoPlayer.IsPlayableOnTexture() && !forceFullScreen;
				GaldarixUtils.Log ("Video Playable On Texture: " + playableOnTexture.ToString());
				if(playableOnTexture) {
					int videoTextureID = videoTexture.GetNativeTextureID();
					videoPlayer.SetVideoTextureID(videoTextureID);
					// Restores the position saved by Pause after a reload, so playback does not
					// restart from zero; a position of exactly 0 skips the seek.
					if(pausedPosition > 0) {
						videoPlayer.SeekTo(pausedPosition);
					}
				}
				else {
					CurrentState = videoPlayer.GetStatus();
				}
				playerState = PlayerState.Ready;
			}
			break;
		case PlayerState.Ready:
			// While tracking is lost, wait two seconds from DelayPause before pausing; a target
			// found again within that window keeps playing, and isLost is cleared either way.
			if(isLost && Time.time - offsetTime > 2) {
				isLost = false;
				if(CurrentState == VideoPlayerHelper.MediaState.PLAYING) {
					videoPlayer.Pause();
					readyToPlay = false;
				}
				break;
			}
			VideoPlayerHelper.MediaState newState = playableOnTexture 
				? videoPlayer.UpdateVideoData() : videoPlayer.GetStatus();
			if(newState != CurrentState) {
				CurrentState = newState;
			}

			if(readyToPlay) {
				if(CurrentState == VideoPlayerHelper.MediaState.PAUSED 
				   || CurrentState == VideoPlayerHelper.MediaState.READY 
				   || CurrentState == VideoPlayerHelper.MediaState.STOPPED) {
					if(forceFullScreen || !playableOnTexture) { 
						PlayMovieFullScreen(fullscreenPath, true);
						forceFullScreen = false;
					} 
					else if(withAR || !pausedOnStart) {
						Play ();
					}
				}
			}

			if(!withAR) {
				HandleInput();

				if(CurrentState == VideoPlayerHelper.MediaState.PLAYING && forceFullScreen) {
					GaldarixUtils.Log("forceFullScreen");
					forceFullScreen = false;
					PlayMovieFullScreen(fullscreenPath, true);
				}
			}
			break;
		}
		
		// target is removed via VuforiaBehavior when it is found 
		if(this.transform.parent == null && myRenderer.enabled == true) {
			RemoveTarget();
		}
	}

	/// <summary>
	/// Handles the input on the device.
	/// </summary>
	private void HandleInput() {
		// input is only allowed for the standard media states.
		if(standardMediaStates.Contains(CurrentState)) {
			// Single finger raycast to check if touch is on video.
			if(Input.touchCount == 1) {
				// A touch begun on the video marks tappedVideo; the play or pause action fires
				// later when the touch ends, so a drag still counts as a tap.
				if(Input.GetTouch(0).phase == TouchPhase.Began) {
					// Raycast to see if touch is on the video.
					RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.GetTouch(0).position));
					bool found = false;
					for(int i = 0; i < hits.Length; i++) {
						if(hits[i].collider.transform == myTransform) {
							found = true;
						}
					}
					// touch is on video.
					if(found) {
						tappedVideo = true;

						// this is where play and pause is handled on tap.
						if(tapToPauseEnabled) {
							// When the video is playing we should just pause the video on tap.
							if(CurrentState == VideoPlayerHelper.MediaState.PLAYING) {
								// Passing true shows the pressed look of the controls while the
								// finger is down; the matching false is sent when the touch ends
								// or more fingers arrive.
								VideoControlSwitcher.OnTapVideo(true);
							}	
						}
						
					} else {
							tappedOutside = true;
					}
				}
			} else {
				// A second finger cancels the tap, on or off the video, so a pinch cannot also
				// toggle playback or close the video.
				if(tappedVideo && tapToPauseEnabled) {
					VideoControlSwitcher.OnTapVideo(false);
					tappedVideo = false;
				}
				tappedOutside = false;
			}

			// two finger pinch gesture for closing and full screen resize video. If the exit button is set to visible 
			// the close gesture will not work.
			if(Input.touchCount == 2) {
				float currentPinchDistance = Mathf.Abs(Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position));
				// The baseline is taken when the second finger lands. -1 means no baseline, so a
				// release without one does nothing.
				if(Input.GetTouch(1).phase == TouchPhase.Began) {
					previousPinchDistance = currentPinchDistance;
				} else if(Input.GetTouch(0).phase == TouchPhase.Ended ) {
					// The distance must shrink by more than pinchPadding pixels to count as a
					// close; for example a baseline of 300 and a release at 270 with padding 20
					// closes the video.
					if (previousPinchDistance != -1f && ((currentPinchDistance-previousPinchDistance) < -pinchPadding)) {
					      if(!exitButtonVisible) {
						       SparkMgr.ResetVideoExperience();
					      }
					} else if(previousPinchDistance != -1f && ((currentPinchDistance-previousPinchDistance) > pinchPadding)) {
						// A pinch-out on a stopped video is ignored; otherwise the next Ready
						// frame switches to full screen.
						if(CurrentState != VideoPlayerHelper.MediaState.STOPPED) {
							forceFullScreen = true;
						}
					}
					previousPinchDistance = -1f;
				}
			}

			// single tap functionality for play and pause of video, while anywhere outside of video will close
			// the video and come back to augment space.
			if(Input.touchCount > 0) {
				if(Input.GetTouch(0).phase == TouchPhase.Ended) {
					if(tappedVideo) {
						tappedVideo = false;
						VideoControlSwitcher.OnTapVideo(false);
						switch(CurrentState) {
						case VideoPlayerHelper.MediaState.PLAYING:
							if(tapToPauseEnabled) {
								Pause ();
							}
							break;
						case VideoPlayerHelper.MediaState.PAUSED:
							if(tapToPauseEnabled) {
								Resume();
							}
							break;
						// plays the video when the video has just been loaded.
						case VideoPlayerHelper.MediaState.READY:
							Play();
							break;
						}
					}	else if(tappedOutside) {
						tappedOutside = false;
						if(!exitButtonVisible) {
								SparkMgr.ResetVideoExperience();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Handles the fade for videos.
	/// </summary>
	private void HandleFade() {
		// fade in sequence
		if(mFadingIn && !mFadeOnce) {
			// Alpha goes from 0 to 1 over mFadeInTime; for example with 2 s and 60 fps each frame
			// adds about 0.0083. A fade time of 0 lands straight in the else branch and sets full
			// alpha.
			if(mFadeTimer < mFadeInTime) {
				mFadeTimer += Time.deltaTime;
				float fraction = Mathf.Lerp(0, 1, mFadeTimer / mFadeInTime);
				myRenderer.material.SetFloat("_AlphaVal", fraction);
				borderRenderer.material.SetFloat("_AlphaVal", fraction);
				keyFramePlaneRenderer.material.SetFloat("_AlphaVal", fraction);
			} else {
				ResetFade();
				// For a looping video mFadeOnce stays true, so later loops do not fade in again; a
				// non-looping video leaves it false.
				mFadeOnce = loopVideo;
				myRenderer.material.SetFloat("_AlphaVal", 1.0f);
				borderRenderer.material.SetFloat("_AlphaVal", 1.0f);
				keyFramePlaneRenderer.material.SetFloat("_AlphaVal", 1.0f);
			}
		}
		
		// there is no fade while we are in a loop
		if(!loopVideo) {
			// fade out sequence
			if(mFadingOut) {
				// The shared mFadeTimer must have been reset by ResetFade before the fade-out, or
				// the fade-out begins part-way through.
				if(mFadeTimer < mFadeOutTime) {
					mFadeTimer += Time.deltaTime;
					float fraction = Mathf.Lerp(1.0f, 0, mFadeTimer / mFadeOutTime);
					myRenderer.material.SetFloat("_AlphaVal", fraction);
					borderRenderer.material.SetFloat("_AlphaVal", fraction);
					keyFramePlaneRenderer.material.SetFloat("_AlphaVal", fraction);
				} else {
					// fade end
					myRenderer.material.SetFloat("_AlphaVal", 0);
					borderRenderer.material.SetFloat("_AlphaVal", 0);
					keyFramePlaneRenderer.material.SetFloat("_AlphaVal", 0);
				}
			}
			
			// if the video is within the fade range and the video is currently playing
			// we will set the video to the fade out mode.
			if(mFadeOutTime > 0 && videoPlayer.GetStatus() == VideoPlayerHelper.MediaState.PLAYING 
			   && videoPlayer.GetCurrentPosition() >= videoPlayer.GetLength() - mFadeOutTime
			   && myRenderer.material.GetFloat("_AlphaVal") != 0) {
				mFadingOut = true;
			}
		}
	}
	
	/// <summary>
	/// Raises the application pause event.
	/// </summary>
	/// <param name="pause">If set to <c>true</c> pause.</param>
	void OnApplicationPause(bool pause) {
		if(pause) {
			RemoveTarget();
		}
	}
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	void OnDestroy() {
		videoPlayer.Deinit();
	}
	
	/// <summary>
	/// Sets the target with the given variables.
	/// </summary>
	/// <param name="newTarget">New target.</param>
	/// <param name="newPath">New path.</param>
	/// <param name="newFullPath">New full path. The full screen video path.</param>
	/// <param name="corners">Corners.</param>
	/// <param name="afterVideo">After video.</param>
	/// <param name="keyFrameBytes">Key frame bytes.</param>
	
	public void SetTarget(Transform newTarget, string newPath, string newFullPath, 
							float[] corners, Action afterVideo, byte[] keyFrameBytes) {
		myRenderer.enabled = false;
		borderRenderer.enabled = false;
		keyFramePlaneRenderer.enabled = false;
		isLost = false;
		readyToPlay = false;
		withAR = false;

		// Another video starts from 0; only a reload of the same video seeks back to its pause.
		if(videoFilePath != newPath) pausedPosition = 0.0f;
		videoFilePath = newPath;
		if(newFullPath == null) {
			fullscreenPath = videoFilePath;
		} else {
			fullscreenPath = newFullPath;
		}
		
		page_element videoInfo = SparkMgr.ActiveSparkDescs.SparkJsonInfo;
		
		ResetFade();
		
		// this needs to be reset per video.
		exitButtonVisible = videoInfo.isExitButtonVisible;
		playButtonVisible = videoInfo.isPlayButtonVisible;
		tapToPauseEnabled = videoInfo.isTapToPauseEnabled;

		// register video end events
		RegisterEvents(videoInfo.isVideoPausedOnStart, videoInfo.content.onVideoEnded, videoInfo.content.onVideoEndedUrl, videoInfo.content.videoEndedControls);
		
		// only do this if its a different target than last
		if(target == null || !target.Equals(newTarget)) {
			
			// Keyframe source order: supplied bytes, then a 1x1 texture in the configured colour,
			// then the default asset.
			if(keyFrameBytes != null && keyFrameBytes.Length > 0) {
				keyFrame = keyFrameBytes;
			} else if(!string.IsNullOrEmpty(videoInfo.keyFrameColor)) {
				Texture2D tempKeyFrame = new Texture2D(1, 1, TextureFormat.ARGB32, true);
				Color kColor = GaldarixUtils.HexToColor(videoInfo.keyFrameColor);
				tempKeyFrame.SetPixel(0, 0, kColor);
				tempKeyFrame.Apply();
				keyFrame = tempKeyFrame.EncodeToPNG();
				
			} else {
				keyFrame = defaultKeyframeBytes.bytes;
			}
			
			// load keyframe image data
			keyFrameTexture.LoadImage(keyFrame);
			keyFrameTexture.Apply();
			
			// Image rows are reversed top-to-bottom to match the mesh UVs, which map v=1 to the
			// bottom-left corner; a 1x1 colour keyframe needs no flip.
			if(keyFrameTexture.width > 1 || keyFrameTexture.height > 1) {
				Color[] pixels = keyFrameTexture.GetPixels();
				Color[] flippedPixels = new Color[pixels.Length];
				
				int top = 0;
				// Start index of the last row; for example a 4x3 image starts it at 8, and each
				// source row is copied there, then the index moves back one row.
				int bottom = (keyFrameTexture.height - 1) * keyFrameTexture.width;
				while(top < pixels.Length) {
					for(int i = 0; i < keyFrameTexture.width; i++) {
						flippedPixels[bottom + i] = pixels[top + i];
					}
					top += keyFrameTexture.width;
					bottom -= keyFrameTexture.width;
				}
				
				keyFrameTexture.SetPixels(flippedPixels);
				keyFrameTexture.Apply();
			}
			
			myTransform.localRotation = Quaternion.identity;
			myTransform.localPosition = Vector3.zero;
			
			target = newTarget;
			
			myTransform.parent = newTarget;

			PrepareMesh(corners, videoInfo.videoBorderThickness, videoInfo.videoRotation);
			// Rotates about the menu plane centre, so the video turns in place rather than around
			// the target origin.
			myTransform.RotateAround(menuPlane.position, Vector3.up, videoInfo.videoRotation);

			if(mFadeInTime > 0) {
				mFadingIn = true;
			}
			
			// Stop and Unload the previous video before the state returns to Idle; Update then
			// reloads from videoFilePath.
			if (target != null) {
				playerState = PlayerState.Change;
				CurrentState = VideoPlayerHelper.MediaState.NOT_READY;
				videoPlayer.Stop();
				videoPlayer.Unload();
			}
			playerState = PlayerState.Idle;

			if(!string.IsNullOrEmpty(videoInfo.chromaKey)) {
				myRenderer.material = chromaKeyMaterial;

				myRenderer.material.SetColor("_ChromaKey", GaldarixUtils.HexToColor(videoInfo.chromaKey));
				myRenderer.material.SetFloat("_HueThreshold", videoInfo.chromaThreshold);
				myRenderer.material.SetFloat("_MinShadeDarkness", videoInfo.chromaShadeDarknessMin);
				myRenderer.material.SetFloat("_MaxShadeDarkness", videoInfo.chromaShadeDarknessMax);
				myRenderer.material.SetFloat("_MinSaturation", videoInfo.chromaSaturationMin);
				myRenderer.material.SetFloat("_MaxSaturation", videoInfo.chromaSaturationMax);
				myRenderer.material.SetFloat("_MinLightness", videoInfo.chromaLightnessMin);
				myRenderer.material.SetFloat("_MaxLightness", videoInfo.chromaLightnessMax);
			} else {
				myRenderer.material = standardMaterial;
			}

			// A negative secondsToFadeIn means no fade, so the video is shown at full alpha at
			// once.
			if(videoInfo.secondsToFadeIn >= 0) {
				mFadeInTime = videoInfo.secondsToFadeIn;
				myRenderer.material.SetFloat("_AlphaVal", 0);
				borderRenderer.material.SetFloat("_AlphaVal", 0);
				keyFramePlaneRenderer.material.SetFloat("_AlphaVal", 0);
				mFadingIn = true;
			} else {
				myRenderer.material.SetFloat("_AlphaVal", 1.0f);
				borderRenderer.material.SetFloat("_AlphaVal", 1.0f);
				keyFramePlaneRenderer.material.SetFloat("_AlphaVal", 1.0f);
				mFadingIn = false;
			}
			
			if(videoInfo.secondsToFadeOut >= 0)
				mFadeOutTime = videoInfo.secondsToFadeOut;
			
			// The border is hidden only when there is neither a thickness nor a colour; a colour
			// with no thickness keeps the border plane on.
			if(videoInfo.videoBorderThickness <= 0 && string.IsNullOrEmpty(videoInfo.videoBorderColor)) {
				videoInfo.videoBorderThickness = 0;
				border.active = false;
				borderRenderer.enabled = false;
			} else {
				borderRenderer.material.SetColor("_Color", GaldarixUtils.HexToColor(videoInfo.videoBorderColor));
				border.active = true;
				borderRenderer.enabled = true;
			}
		}
		
		// These renderers are enabled even when the target is unchanged, so a re-found target
		// shows again without rebuilding its mesh.
		myCollider.enabled = true;
		myRenderer.enabled = true;
		borderRenderer.enabled = true;
		keyFramePlaneRenderer.enabled = true;
		
		myRenderer.material.mainTexture = videoTexture;
		keyFramePlaneRenderer.material.mainTexture = keyFrameTexture;
		
		readyToPlay = true;
	}
	
	/// <summary>
	/// Removes the target.
	/// </summary>
	public void RemoveTarget() {
		
		// Passing true performs the full teardown rather than the timed pause for a lost target.
		DelayPause(true);
	}

	/// <summary>
	/// Plays the movie in full screen mode.
	/// </summary>
	/// <param name="filePath">File path of the movie.</param>
	/// <param name="withControls">If set to <c>true</c> with controls.</param>
	public void PlayMovieFullScreen(string filePath, bool withControls) {
		RemoveTarget();
		Handheld.PlayFullScreenMovie (filePath, Color.black, withControls ? FullScreenMovieControlMode.Full : FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
	}
	
	/// <summary>
	/// Adds some time to allow for the data to clear and tracking to be cleaned up
	/// before the video goes to Idle. / Phase1A
	/// </summary>
	/// <param name="complete">If set to <c>true</c> complete.</param>
	public void DelayPause(bool complete = false) {
		// A second call while already tearing down or already waiting as lost is ignored, so the
		// lost timer is not restarted.
		if(playerState == PlayerState.Change || isLost) {
			return;
		}
		if(complete) {
			playerState = PlayerState.Change;
			myTransform.parent = null;
			target = null;
			videoPlayer.Stop();
			videoPlayer.Unload();
			
			myRenderer.enabled = false;
			borderRenderer.enabled = false;
			keyFramePlaneRenderer.enabled = false;
			
			CurrentState = VideoPlayerHelper.MediaState.NOT_READY;
			
			myCollider.enabled = false;
		} else {
			// Marks the target lost and notes the time; Update pauses playback if it stays lost
			// for two seconds.
			isLost = true;
			offsetTime = Time.time;
			ResetFade();
		}
	}
	
	/// <summary>
	/// initializes the video texture.
	/// </summary>
	void InitVideoTexture() {
		// Zero-sized textures; the video texture gets its native ID in Update, and the keyframe
		// texture is filled by LoadImage later.
		videoTexture = new Texture2D(0, 0, TextureFormat.RGB565, false);
		videoTexture.filterMode = FilterMode.Bilinear;
		videoTexture.wrapMode = TextureWrapMode.Clamp;
		
		keyFrameTexture = new Texture2D(0, 0, TextureFormat.RGB565, false);
		keyFrameTexture.filterMode = FilterMode.Bilinear;
		keyFrameTexture.wrapMode = TextureWrapMode.Clamp;
	}
	
	/// <summary>
	/// Handles the state change.
	/// </summary>
	/// <param name="newState">New state.</param>
	private void HandleStateChange(VideoPlayerHelper.MediaState newState) {
		Debug.Log("HandleStateChange " + newState.ToString());
		if(!withAR) {
			VideoControlSwitcher.State(newState, playButtonVisible, exitButtonVisible);
		} else {
			// In AR mode the controls are always hidden by passing ERROR with both buttons off.
			VideoControlSwitcher.State(VideoPlayerHelper.MediaState.ERROR, false, false);
		}

		myRenderer.material.mainTexture = videoTexture;
		myRenderer.material.mainTextureScale = new Vector2(1.0f, 1.0f);

		switch(newState) {
		case VideoPlayerHelper.MediaState.PLAYING:
			keyFramePlaneRenderer.enabled = false;
			if(myRenderer.enabled == false) {
				// The short wait in DelayedStart lets other handlers finish before the renderers
				// are shown again.
				StartCoroutine( DelayedStart () );
			}
			break;
		case VideoPlayerHelper.MediaState.REACHED_END:
			if(loopVideo) {
				// Looping is done by pausing, marking STOPPED and resuming, which plays again from
				// 0.
				Stop();
				Resume();
			} else {
				videoPlayer.Pause();
				if(videoTexture != null) {
					myRenderer.material.mainTexture = videoTexture;
				}
				// Listeners registered by RegisterEvents decide what happens at the end: close,
				// show options or open a link.
				eventManager.InvokeEvent("OnVideoEnd", this);
			}
			break;
		case VideoPlayerHelper.MediaState.PLAYING_FULLSCREEN:
			// Tracking is turned off while the native full-screen player is showing.
			QCARBehaviour qBehavior = (QCARBehaviour) FindObjectOfType(typeof(QCARBehaviour));
			qBehavior.enabled = false;
			break;
		case VideoPlayerHelper.MediaState.READY:
			keyFramePlaneRenderer.enabled = true;
			break;
		}
		// Compares the incoming state with the still-unassigned previous one, so tracking is
		// re-enabled only on the step out of PLAYING_FULLSCREEN.
		if(newState != VideoPlayerHelper.MediaState.PLAYING_FULLSCREEN && CurrentState == VideoPlayerHelper.MediaState.PLAYING_FULLSCREEN) {
			QCARBehaviour qBehavior = (QCARBehaviour) FindObjectOfType(typeof(QCARBehaviour));
			qBehavior.enabled = true;
		}
	}

	/// <summary>
	/// This is to resolve an event order with all parties. Please refer to MVO-14. / Phase1A
	/// </summary>
	/// <returns>The start.</returns>
	public IEnumerator DelayedStart() {
		yield return new WaitForSeconds(0.2f);
		// Only re-shows the renderers if a target is still attached after the delay; a
		// RemoveTarget during the wait keeps them hidden.
		if(target != null && !withAR) {
			myRenderer.enabled = true;
			borderRenderer.enabled = true;
			keyFramePlaneRenderer.enabled = true;
		}
	}
	
	/// <summary>
	/// Prepares the video mesh.
	/// </summary>
	/// <param name="corners">Corners.</param>
	/// <param name="borderPercent">Border percent.</param>
	/// <param name="rotation">Rotation.</param>
	private void PrepareMesh(float[] corners, float borderPercent = 0, float rotation = 0) {
		// corners holds minX, minZ, maxX, maxZ in target space, at a height of 0.01 so the quad
		// sits just above the target surface.
		Vector3 bottomLeft = new Vector3(corners[0], 0.01f, corners[1]);
		Vector3 upperLeft = new Vector3(corners[0], 0.01f, corners[3]);
		Vector3 bottomRight = new Vector3(corners[2], 0.01f, corners[1]);
		Vector3 upperRight = new Vector3(corners[2], 0.01f, corners[3]);
		
		GaldarixUtils.Log(string.Format("Video Corners - p0: {0}\np1: {1}\np2: {2}\np3: {3}", bottomLeft, upperLeft, bottomRight, upperRight));
		
		//Create the border if it is longer than 0 by containing the corners into an area in 10% v/width/height,
		//then calculate the area in between 
		if(borderPercent > 0) {
			// The border mesh uses the outer corners; the video mesh built below uses the inset
			// ones, so the border shows only as the surrounding band.
			borderMesh = CreateMesh(bottomLeft, upperLeft, bottomRight, upperRight);
			
			borderFilter.mesh = borderMesh;
			
			float height = Vector3.Distance(bottomLeft, upperLeft);
			float width = Vector3.Distance(bottomLeft, bottomRight);
			// The border is a fraction of the shorter side; for example 0.1 on a 200x100 quad
			// gives 10 units, inset on every edge.
			float borderThickness = (width > height ? height : width) * (borderPercent);
			
			GaldarixUtils.Log("Video Width " + width + "\nHeight " + height + "\nBorder Thickness " + borderThickness);
			
			bottomLeft = new Vector3(corners[0] + borderThickness, 0.01f, corners[1] + borderThickness);
			upperLeft = new Vector3(corners[0] + borderThickness, 0.01f, corners[3] - borderThickness);
			bottomRight = new Vector3(corners[2] - borderThickness, 0.01f, corners[1] + borderThickness);
			upperRight = new Vector3(corners[2] - borderThickness, 0.01f, corners[3] - borderThickness);
			
			GaldarixUtils.Log(string.Format("Video Corners - p0: {0}\np1: {1}\np2: {2}\np3: {3}", bottomLeft, upperLeft, bottomRight, upperRight));
		}	
		
		// Centre of the video quad, raised to y=1 so the menu sits above the video.
		Vector3 menuPlanePosition = bottomLeft + ((bottomRight - bottomLeft) * .5f) + ((upperLeft - bottomLeft) * .5f);	
		menuPlanePosition.y = 1f;
		menuPlane.localPosition = menuPlanePosition;
		
		exitButton.localPosition = upperRight + new Vector3(0,1f,-1f);
		
		myMesh = CreateMesh(bottomLeft, upperLeft, bottomRight, upperRight);
		myFilter.mesh = myMesh;
		myCollider.sharedMesh = myMesh; // need to set to mesh so that it manages the touches properly
		
		keyFramePlaneFilter.mesh = myMesh;
		KeyFramePlane.transform.localScale = Vector3.one;
		
		myTransform.localScale = Vector3.one;

		// this is for the length of the control bars relative to the size of the device only for Phase1A
		float offSet = Vector3.Distance(bottomLeft, upperLeft) * .025f;
		VideoControlSwitcher.SetScale(Mathf.Abs(offSet));
	}
	
	/// <summary>
	/// Creates the mesh.
	/// </summary>
	/// <returns>The mesh.</returns>
	/// <param name="bottomLeft">Bottom left.</param>
	/// <param name="upperLeft">Upper left.</param>
	/// <param name="bottomRight">Bottom right.</param>
	/// <param name="upperRight">Upper right.</param>
	private Mesh CreateMesh(Vector3 bottomLeft, Vector3 upperLeft, Vector3 bottomRight, Vector3 upperRight) {
		Mesh mesh = new Mesh();
		
		//Creates a quad w/ counter clockwise vert array
		mesh.vertices = new Vector3[] { bottomLeft, upperLeft, bottomRight, upperRight };
		// Two triangles share the 1-2 edge to make the quad.
		mesh.triangles = new int[] { 0, 1, 2, 2, 1, 3 };
		mesh.normals = new Vector3[mesh.vertices.Length];
		mesh.uv = new Vector2[] { 
			new Vector2 (0f, 1f), new Vector2 (0f, 0f), 
			new Vector2 (1f, 1f), new Vector2 (1f, 0f)
		};
		mesh.RecalculateNormals();
		return mesh;
	}
	
	/// <summary>
	/// Play the media file normally.
	/// </summary>
	/// <param name="fullScreen">If set to <c>true</c> full screen.</param>
	/// <param name="seekPosition">Seek position.</param>
	public void Play(bool fullScreen = false, float seekPosition = 0) {
		videoPlayer.Play(fullScreen, seekPosition);
	}
	
	/// <summary>
	/// Plays the augmented video. Path to the video, loop the video, 
	/// action to be taken afterwards, autoplay the video, and passing in the keyframe
	/// in the form of a 1f x 1f or 1f x h image PNG byte array.
	/// </summary>
	/// <param name="videoPath">Video path.</param>
	/// <param name="loop">If set to <c>true</c> loop.</param>
	/// <param name="afterVideo">After video.</param>
	/// <param name="autoPlay">If set to <c>true</c> auto play.</param>
	/// <param name="keyframeImgData">Key frame image data in the video playing area.</param>
	public void PlayArVideo(string videoPath, bool loop, Action afterVideo = null, bool autoPlay = true, byte[] keyframeImgData = null) {
		readyToPlay = false;
		isLost = false;
		withAR = true;
		loopVideo = loop;
		if(videoFilePath != videoPath) pausedPosition = 0.0f;
		videoFilePath = videoPath;
		
		UnregisterEvents();
		
		if(videoTexture == null) {
			InitVideoTexture();
		}

		if (keyframeImgData != null && keyframeImgData.Length > 0) {
			keyFrame = keyframeImgData;
		} else {
			keyFrame = defaultKeyframeBytes.bytes;
		}

		// The keyframe image is also loaded into the video texture so it shows something before
		// the first decoded frame.
		videoTexture.LoadImage(keyFrame);
		videoTexture.Apply();
		keyFrameTexture.LoadImage(keyFrame);
		keyFrameTexture.Apply();
		
		playerState = PlayerState.Change;
		CurrentState = VideoPlayerHelper.MediaState.NOT_READY;
		try {
			videoPlayer.Stop();
			videoPlayer.Unload();
		}
		catch {
			GaldarixUtils.Log("Stop/Unload Failed!");
		}
		playerState = PlayerState.Idle;
		CurrentState = VideoPlayerHelper.MediaState.NOT_READY;
		
		// Without autoPlay, Update does not start the loaded video until readyToPlay is set
		// elsewhere.
		readyToPlay = autoPlay;
	}
	
	/// <summary>
	/// Resume the video.
	/// </summary>
	public void Resume() {
		switch(CurrentState) {
		case VideoPlayerHelper.MediaState.PLAYING:
			// While already playing, Play is called again from the current position.
			Play(false, videoPlayer.GetCurrentPosition());
			break;
		case VideoPlayerHelper.MediaState.STOPPED:
		case VideoPlayerHelper.MediaState.READY:
			Play(false, 0);
			break;
		case VideoPlayerHelper.MediaState.PAUSED:
			Play(false, pausedPosition);
			break;
		}
	}
	
	/// <summary>
	/// Stop the video.
	/// </summary>
	public void Stop() {
		// Stop pauses rather than unloading, so Resume can restart from 0 without reloading.
		videoPlayer.Pause();
		CurrentState = VideoPlayerHelper.MediaState.STOPPED;
		readyToPlay = false;
		ResetFade();
	}
	
	/// <summary>
	/// Pause the video.
	/// </summary>
	public void Pause() {
		// Only a playing video is paused; the saved position is what Resume and a reload seek back
		// to.
		if (CurrentState == VideoPlayerHelper.MediaState.PLAYING) {
			pausedPosition = videoPlayer.GetCurrentPosition();
			videoPlayer.Pause ();
			CurrentState = VideoPlayerHelper.MediaState.PAUSED;
			readyToPlay = false;
		}
	}
	
	private void ResetFade() {
		mFadingIn = false;
		mFadingOut = false;
		mFadeTimer = 0;
		mFadeOnce = false;
	}
	
	/// <summary>
	/// End of the video and view options from within video player.
	/// </summary>
	/// <param name="onVideoEnded">On video ended.</param>
	/// <param name="videoEndedURL">Video ended UR.</param>
	/// <param name="videoEndedControls">Video ended controls.</param>
	private void RegisterEvents(bool isPausedOnStart, string onVideoEnded, string videoEndedURL, VideoEndedControls videoEndedControls) {
		pausedOnStart = isPausedOnStart;
		// Any handler from an earlier video is removed first, so only one end action fires per
		// video.
		UnregisterEvents();

		// Looping is off unless the end option is replay, also after a looping video.
		loopVideo = false;

		// onVideoEnded is an option that can be used to customize the end of video user experience.
		if(!string.IsNullOrEmpty(onVideoEnded)) {
			if(onVideoEnded.Equals(END_OPTION_REPLAY)) {

				// will loop the video.
				loopVideo = true;

			} else if(onVideoEnded.Equals(END_OPTION_OPEN_URL)) {

				// will open a given web link in the phone's browser.
				eventManager.RegisterEvent("OnVideoEnd", urlEventHandler);
				this.mVideoEndedURL = videoEndedURL;
			} else if(onVideoEnded.Equals(END_OPTION_CLOSE) || videoEndedControls == null) {

				// will close the video and transition back to 3D, AR, or Sparks space 
				// depending on the transitions.
				eventManager.RegisterEvent("OnVideoEnd", exitEventHandler);

			} else if(onVideoEnded.Equals(END_OPTION_SHOW_CONTROLS)) {

				// this will show the endVideoOptions, this payload comes from the spark JSON parse the field
				// video_ended_controls.
				eventManager.RegisterEvent("OnVideoEnd", optionsEventHandler);
				this.mVideoEndedURL = videoEndedControls.webLinkUrl;
			}
		} else {
			// Will exit by default.
			eventManager.RegisterEvent("OnVideoEnd", exitEventHandler);
		}
		
		mVideoEndedControls = videoEndedControls;
	}

	/// <summary>
	/// UnRegisters the events.
	/// </summary>
	private void UnregisterEvents() {
		eventManager.RemoveEvent("OnVideoEnd", optionsEventHandler);
		eventManager.RemoveEvent("OnVideoEnd", urlEventHandler);
		eventManager.RemoveEvent("OnVideoEnd", exitEventHandler);
	}

	/// <summary>
	/// Opens the URL from the url event handler.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="e">E.</param>
	private void OpenUrl(object sender, EventArgs e) {
		OpenWebLinkUrl();
	}

	/// <summary>
	/// Shows the end options. This is the end options from within the video player
	/// after it is complete.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="e">E.</param>
	private void ShowEndOptions(object sender, EventArgs e) {
		VideoControlSwitcher.ShowEndOptions(mVideoEndedControls);
	}

	/// <summary>
	/// Exits to sparks from the event handler and reset the video
	/// experience from pause.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="e">E.</param>
	private void ExitToSparks(object sender, EventArgs e) {
		SparkMgr.ResetVideoExperience();
	}

	/// <summary>
	/// Opens the web link URL. This is used when video ends to open a browse to
	/// the URL.
	/// </summary>
	public void OpenWebLinkUrl() {
		// With no URL set, ending does nothing here.
		if(mVideoEndedURL != null) {
			GaldarixUtils.OpenURL(mVideoEndedURL, null);
		}
	}
	
	/// <summary>
	/// Handles replaying the video within the video player after the video ends.
	/// </summary>
	public void Replay() {
		ResetFade();
		// Fade in again on replay, since ResetFade cleared the flag.
		mFadingIn = true;
		Play();
	}
}
