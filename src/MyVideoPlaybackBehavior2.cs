using UnityEngine;

/// <summary>
/// A video surface: plays m_path on this object's texture through its own VideoPlayerHelper, or
/// full screen when playLoresVideo is false (MyVideoPlaybackController2 sets it per device), which
/// it reports through the controller's mWentToFullScreen.
/// </summary>
public class MyVideoPlaybackBehavior2 : MonoBehaviour
{
	public string m_path = null;

	[HideInInspector]
	public bool playLoresVideo = true;

	private VideoPlayerHelper mVideoPlayer = new VideoPlayerHelper();
	private VideoPlayerHelper.MediaState mCurrentState = VideoPlayerHelper.MediaState.NOT_READY;
	private bool mIsInited = false;
	private bool mIsPrepared = false;

	public VideoPlayerHelper VideoPlayer
	{
		get { return mVideoPlayer; }
	}

	public VideoPlayerHelper.MediaState CurrentState
	{
		get { return mCurrentState; }
	}

	void Start()
	{
		mIsInited = mVideoPlayer.Init() && mVideoPlayer.Load(m_path, VideoPlayerHelper.MediaType.ON_TEXTURE_FULLSCREEN, false, 0f);
		if (!mIsInited)
		{
			mCurrentState = VideoPlayerHelper.MediaState.ERROR;
		}
	}

	void Update()
	{
		if (!mIsInited)
		{
			return;
		}

		if (!mIsPrepared)
		{
			mCurrentState = mVideoPlayer.GetStatus();
			if (mCurrentState == VideoPlayerHelper.MediaState.ERROR)
			{
				mIsInited = false;
			}
			// Every state declared before NOT_READY means the file is loaded.
			else if (mCurrentState < VideoPlayerHelper.MediaState.NOT_READY)
			{
				Texture2D videoTexture = new Texture2D(0, 0, TextureFormat.RGB565, false);
				renderer.material.mainTexture = videoTexture;
				mVideoPlayer.SetVideoTextureID(videoTexture.GetNativeTextureID());
				mIsPrepared = true;
				// Registered with the main camera's OnPauseChecker, which releases it on app pause.
				OnPauseChecker pauseChecker = Camera.mainCamera != null ? Camera.mainCamera.GetComponent<OnPauseChecker>() : null;
				if (pauseChecker != null)
				{
					pauseChecker.mVideoPlayers.Add(mVideoPlayer);
					pauseChecker.ShowList();
				}
			}
			return;
		}

		mCurrentState = playLoresVideo ? mVideoPlayer.UpdateVideoData() : mVideoPlayer.GetStatus();
	}

	public void PlayVideo()
	{
		// A finished video starts over; a paused one goes on where it stopped.
		float position = (mCurrentState == VideoPlayerHelper.MediaState.REACHED_END) ? 0f : mVideoPlayer.GetCurrentPosition();
		mVideoPlayer.Play(!playLoresVideo, position);
		if (!playLoresVideo)
		{
			MyVideoPlaybackController2 controller = (MyVideoPlaybackController2)FindObjectOfType(typeof(MyVideoPlaybackController2));
			if (controller != null)
			{
				controller.mWentToFullScreen = true;
			}
		}
	}

	public void PauseVideo()
	{
		if (mCurrentState == VideoPlayerHelper.MediaState.PLAYING)
		{
			mVideoPlayer.Pause();
			mCurrentState = mVideoPlayer.GetStatus();
		}
	}

	// A surface hidden with its target (lost track) pauses; FadeBehavior2 plays it on when shown again.
	void OnDisable()
	{
		PauseVideo();
	}
}
