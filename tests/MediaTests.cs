/*
 * Drives the video surface, the full-screen stream and the screenshot behaviours through stepped
 * scene frames, then checks their states, colours, playback positions and host records. Video
 * builds one scene and activates its root last, so the camera's controller and pause checker wake
 * together with the surface's playback and fade behaviours. Each video test then steps frames and
 * reads CurrentState, the material colour and the player's position. EngineHost records
 * full-screen movies, log lines and app pauses, and EtceteraAndroid records saved images; the
 * stream and screenshot tests assert on those.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using State = VideoPlayerHelper.MediaState;

public class MediaTests : SceneTest
{
	// The AR camera (video controller, pause checker) and a video surface, activated together as a scene loads.
	static MyVideoPlaybackBehavior2 Video(out GameObject cam)
	{
		// m_path must name an existing file; the old-Android test expects this same path to be the
		// one handed to full-screen playback.
		string path = Path.Combine(Application.persistentDataPath, "clip.mp4");
		File.WriteAllBytes(path, new byte[16]);
		GameObject root = Make("scene");
		// The camera is built here rather than with Cam so it can carry the controller and pause
		// checker and sit under the same root as the surface.
		cam = new GameObject("ARCamera");
		cam.tag = "MainCamera";
		cam.transform.parent = root.transform;
		cam.AddComponent<Camera>();
		cam.AddComponent<MyVideoPlaybackController2>();
		cam.AddComponent<OnPauseChecker>();
		GameObject v = new GameObject("video");
		v.transform.parent = root.transform;
		v.AddComponent<MeshRenderer>();
		MyVideoPlaybackBehavior2 b = v.AddComponent<MyVideoPlaybackBehavior2>();
		b.m_path = path;
		v.AddComponent<FadeBehavior2>();
		// Activating the root last means every component on both objects is activated in this one
		// call, after m_path is already set.
		root.active = true;
		return b;
	}

	// video on a texture
	[Fact]
	public void VideoFadesInThenPlaysOnTheTextureToTheEndAndAReplayStartsOver()
	{
		// A clip length of 2 is what lets the end be reached within the 95 steps below.
		QCARHost.VideoLength = 2;
		MyVideoPlaybackBehavior2 v = Video(out _);
		Step(20);
		Assert.Equal(State.READY, v.CurrentState);
		// An alpha between 0.5 and 0.9 while READY shows the fade-in is under way; by PLAYING the
		// material is fully opaque.
		Assert.InRange(v.renderer.material.color.a, 0.5f, 0.9f);
		Step(15);
		Assert.Equal(State.PLAYING, v.CurrentState);
		Assert.Equal(1f, v.renderer.material.color.a);
		// An empty Movies list shows the clip plays on the texture and is not handed to
		// full-screen playback.
		Assert.Empty(EngineHost.Movies);
		Step(60);
		Assert.Equal(State.REACHED_END, v.CurrentState);
		// PlayVideo(false) after the end restarts from the beginning: the position read 35 steps
		// later is still under 0.2.
		v.GetComponent<FadeBehavior2>().PlayVideo(false);
		Step(35);
		Assert.Equal(State.PLAYING, v.CurrentState);
		Assert.InRange(v.VideoPlayer.GetCurrentPosition(), 0f, 0.2f);
	}

	[Fact]
	public void PauseGreysTheVideoResumeGoesOnAndALostTrackPauseSurvivesRefinding()
	{
		MyVideoPlaybackBehavior2 v = Video(out _);
		FadeBehavior2 f = v.GetComponent<FadeBehavior2>();
		Step(60);
		// PauseVideo(false) takes effect by the next step and greys the material to half
		// intensity, keeping full alpha.
		f.PauseVideo(false);
		Step();
		Assert.Equal(State.PAUSED, v.CurrentState);
		Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), v.renderer.material.color);
		float at = v.VideoPlayer.GetCurrentPosition();
		Assert.True(at > 0.8f);
		// PlayVideo(true) resumes from the paused position; two steps later it has moved on by
		// less than 0.1.
		f.PlayVideo(true);
		Step(2);
		Assert.Equal(State.PLAYING, v.CurrentState);
		Assert.InRange(v.VideoPlayer.GetCurrentPosition(), at, at + 0.1f);
		// A pause asked for with true, followed by a hide and show of the surface, must not
		// restart playback: 40 steps later it is still PAUSED and grey.
		f.PauseVideo(true);
		v.gameObject.active = false;
		v.gameObject.active = true;
		Step(40);
		Assert.Equal(State.PAUSED, v.CurrentState);
		Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), v.renderer.material.color);
		// StopVideo hides the surface at once, with no step needed.
		f.StopVideo();
		Assert.False(v.gameObject.active);
	}

	[Fact]
	public void OldAndroidPlaysFullscreenAndReportsItOnce()
	{
		string os = SystemInfo.operatingSystem;
		// SystemInfo.operatingSystem is static, so it is restored in finally to keep the other
		// tests on the texture path.
		SystemInfo.operatingSystem = "Android OS 2.3.6 / API-10";
		try
		{
			MyVideoPlaybackBehavior2 v = Video(out GameObject cam);
			Step(35);
			// With this OS string the surface's own file is what gets played full screen.
			Assert.Equal(new[] { v.m_path }, EngineHost.Movies);
			MyVideoPlaybackController2 c = cam.GetComponent<MyVideoPlaybackController2>();
			// CheckWentToFullScreen reports true the first time and false afterwards, so reading
			// the flag consumes it.
			Assert.True(c.CheckWentToFullScreen());
			Assert.False(c.CheckWentToFullScreen());
		}
		finally { SystemInfo.operatingSystem = os; }
	}

	// The surface registers its loaded player with the camera's checker; hidden with its target it pauses, shown again it plays on.
	[Fact]
	public void AHiddenSurfacePausesAndPlaysOnWhenShownAndAppPauseReleasesItsPlayerAndTheExperience()
	{
		MyVideoPlaybackBehavior2 v = Video(out GameObject cam);
		OnPauseChecker pc = cam.GetComponent<OnPauseChecker>();
		Step(60);
		// After 60 steps the loaded player is the only entry in the checker's list, and its
		// addition is logged.
		Assert.Equal(new[] { v.VideoPlayer }, pc.mVideoPlayers);
		Assert.Contains(EngineHost.LogLines, l => l.StartsWith("  List  added: "));
		v.gameObject.active = false;
		// The position is read right after hiding and before any step, so an equal value later
		// proves the clip did not advance while hidden.
		float at = v.VideoPlayer.GetCurrentPosition();
		Step(30);
		Assert.Equal(State.PAUSED, v.VideoPlayer.GetStatus());
		Assert.Equal(at, v.VideoPlayer.GetCurrentPosition());
		v.gameObject.active = true;
		Step(40);
		Assert.Equal(State.PLAYING, v.CurrentState);
		// Shown again, it carries on from that position, within 1.4 of it after 40 steps, rather
		// than starting over.
		Assert.InRange(v.VideoPlayer.GetCurrentPosition(), at, at + 1.4f);
		// prExp is a static slot on the checker; whatever object is put there must be destroyed by
		// the app pause.
		GameObject exp = OnPauseChecker.prExp = new GameObject("experience");
		// One app pause empties the list, leaves the player NOT_READY and destroys the experience;
		// Assert.False on a GameObject uses Unity's destroyed-object check.
		EngineHost.Pause(true);
		Step();
		Assert.Empty(pc.mVideoPlayers);
		Assert.Equal(State.NOT_READY, v.VideoPlayer.GetStatus());
		Assert.False(exp);
		Assert.True(OnPauseChecker.appHasBeenPaused && !OnPauseChecker.appHasBeenUnPaused);
		// Unpausing sets appHasBeenUnPaused at once, without a step.
		EngineHost.Pause(false);
		Assert.True(OnPauseChecker.appHasBeenUnPaused);
	}

	// full-screen stream movie
	[Fact]
	public void ClapperTapPlaysTheStreamWithTheArCameraOffMeanwhile()
	{
		GameObject cam = Cam();
		cam.AddComponent<Touch_Plane_Raycast>();
		// The text and the clapper are parented under the movie object and the clapper is tagged;
		// its collider sits 10 units in front of the camera so a tap can hit it.
		GameObject m = Make("movie", typeof(StreamMovie)), text = new GameObject("MovieText"), clap = new GameObject("clapper");
		m.GetComponent<StreamMovie>().m_DefaultURL = "http://127.0.0.1:8765/movie.mp4";
		text.AddComponent<TextMesh>();
		text.transform.parent = clap.transform.parent = m.transform;
		clap.tag = "clapper";
		clap.AddComponent<BoxCollider>();
		clap.transform.position = new Vector3(0, 0, 10);
		m.active = true;
		Step();
		Assert.Equal("Tap to Play Video", text.GetComponent<TextMesh>().text);
		// Within 7 steps of the tap the AR camera is off but nothing has played yet; 10 steps
		// later the stream has been played, the camera is back on and m_PlayingMovie is cleared.
		TapOn(clap);
		Step(7);
		Assert.False(cam.active);
		Assert.Empty(EngineHost.Movies);
		Step(10);
		Assert.Equal(new[] { "http://127.0.0.1:8765/movie.mp4" }, EngineHost.Movies);
		Assert.True(cam.active);
		Assert.False(m.GetComponent<StreamMovie>().m_PlayingMovie);
	}

	[Fact]
	public void AutoPlayStream1KeepsTheArCameraOffUntilTheAppPauses()
	{
		GameObject cam = Cam();
		GameObject m = Make("movie", typeof(StreamMovie1));
		StreamMovie1 s = m.GetComponent<StreamMovie1>();
		// With AutoPlay set, the stream plays once without a tap and the camera is still off after
		// 60 steps; only an app pause turns it back on and clears m_PlayingMovie.
		s.AutoPlay = true;
		s.m_DefaultURL = "http://127.0.0.1:8765/movie.mp4";
		m.active = true;
		Step(60);
		Assert.Single(EngineHost.Movies);
		Assert.False(cam.active);
		EngineHost.Pause(true);
		Step(2);
		Assert.True(cam.active);
		Assert.False(s.m_PlayingMovie);
	}

	// screenshot
	[Fact]
	public void ScreenshotButtonSavesAScreenPngToTheGallery()
	{
		GameObject go = Make("shot", typeof(ScreenShot));
		go.GetComponent<ScreenShot>().ButtonPosition = new Rect(0, 0, 160, 80);
		go.active = true;
		Step();
		// Only the tap at (400, 32) hits the button laid out by ButtonPosition; the one at (400,
		// 200) saves nothing.
		Tap(400, 200);
		Assert.Empty(EtceteraAndroid.SavedImages);
		Tap(400, 32);
		// The single saved file lies in persistentDataPath, is named screenshot_ plus a suffix,
		// decodes as an image 800 pixels wide, and the progress message shown while saving is
		// cleared afterwards.
		string file = Assert.Single(EtceteraAndroid.SavedImages);
		Assert.Equal(Application.persistentDataPath, Path.GetDirectoryName(file));
		Assert.StartsWith("screenshot_", Path.GetFileName(file));
		Texture2D t = new Texture2D(1, 1);
		Assert.True(t.LoadImage(File.ReadAllBytes(file)));
		Assert.Equal(800, t.width);
		Assert.Contains("[progress] Please wait: Saving Screenshot", EngineHost.LogLines);
		Assert.Null(EtceteraAndroid.ProgressMessage);
	}
}
