/*
 * Fades this object's material with iTween and drives the video behaviour beside it. Each enable
 * starts a fade, and iTween's InitPlay callback then plays the video unless the last pause came
 * from lost tracking. PlayVideo, PauseVideo and StopVideo set the state flags and material colour.
 * Stopping or disabling halts every coroutine and tween on the object.
 */
using UnityEngine;
using System.Collections;


public class FadeBehavior2 : MonoBehaviour {

	GameObject myGO;
	public MyVideoPlaybackController2 vidPlaybackController;
	public MyVideoPlaybackBehavior2 vidPlaybackBehavior;
	public float fadeTime=1.0f;
	
	/// <summary>
	/// Never changed in this class, so every Fade targets alpha 1.
	/// </summary>
	bool fadeUp = true;
	
	Material myMaterial;
	bool firstFadeDone = false;
	private Vector2 screen;
	int maxScrnSize;
	
	bool initDone=false;
	
	Color origColor = new Color(1,1,1,1);
	Color pauseColor = new Color(0.5f,0.5f,0.5f,1);
	Color transpColor = new Color(1,1,1,0);
	bool paused=false;
	bool pausedFromLostTrack = false;
	
	bool playing=false;
	
	void Awake()
	{
				
		myGO = gameObject;
		vidPlaybackController = Camera.mainCamera.GetComponent<MyVideoPlaybackController2>();
		vidPlaybackBehavior = GetComponent<MyVideoPlaybackBehavior2>();
		// The coroutine runs to its yield break at once, so myMaterial is set before OnEnable uses
		// it.
		StartCoroutine(InitForDevice());
		
		
	}
	
	void Start()
	{
		iTween.Init(myGO);
	}
	
	IEnumerator InitForDevice()
	{
		
		myMaterial = myGO.renderer.material;
		myMaterial.color = transpColor;
		yield break;
	}
	
	void OnEnable()
	{
		HandleAREHtrackingStatus(true);
	}
	
	void OnDisable()
	{
		DisabledBehavior();
	}
	
    private void HandleAREHtrackingStatus(bool trackFound)
	{
		if(trackFound)
		{
            Debug.Log("track found    FadeBehavior");
			
			if(!paused)
				myMaterial.color = transpColor;
			else 
			 	myMaterial.color = pauseColor;
			
			StartCoroutine( Fade (fadeUp,fadeTime));

		}
	}
	
	void DisabledBehavior()
	{
		 StopAllCoroutines();
		iTween.Stop(myGO);
		Debug.Log ("   ~~~     FAdeBehavior:  DisabledBehavior called, ran thru entire method");
		
	}
	
	public void PlayVideo(bool fromPaused)
	{
		pausedFromLostTrack = false;
		playing = true;
		paused = false;
		
		if(!fromPaused)
		{
			myMaterial.color = origColor;
			StartCoroutine (Fade (fadeUp,fadeTime));
		}
		else
		{
			myMaterial.color = origColor;
			// Resuming from a pause uses a zero-length fade, so InitPlay fires almost at once.
			StartCoroutine (Fade(fadeUp,0f));
		}
	}
	
	public void PauseVideo(bool fromLostTrack)
	{
		pausedFromLostTrack = fromLostTrack;
		playing = false;
		paused = true;
		
		if(pausedFromLostTrack)
		{
			// A pause from lost tracking also stops any running tween, so its InitPlay callback
			// cannot restart playback.
			StopAllCoroutines();
			iTween.Stop (myGO);
		}
		vidPlaybackBehavior.PauseVideo();
		myMaterial.color = pauseColor;
	}
	
	public void StopVideo()
	{
		pausedFromLostTrack = false;
		playing = false;
		paused = false;
		
		StopAllCoroutines();
		iTween.Stop(myGO);
		myMaterial.color = transpColor;
		NGUITools.SetActive(myGO, false);
		
	}
	
	/// <summary>
	/// If the video is already playing or stopped, the fade starts from full colour and takes half
	/// the time; a fadeTime of 1.0 becomes a 0.5 second tween.
	/// </summary>
	IEnumerator Fade(bool fadeup, float time)
	{
		Debug.Log ("   Fade up called on FadeBehavior ");
		if(vidPlaybackBehavior.CurrentState == VideoPlayerHelper.MediaState.PLAYING || vidPlaybackBehavior.CurrentState == VideoPlayerHelper.MediaState.STOPPED)
		{
			myMaterial.color = origColor;
			time = time*0.5f;
		}
		
		if(fadeup)
		{
			// oncomplete names InitPlay, which iTween calls on this object when the tween ends.
			iTween.FadeTo(myGO, iTween.Hash("alpha",1.0f,"time",time, "oncomplete","InitPlay"));
		}
		else
		{ 
			iTween.FadeTo(myGO, iTween.Hash("alpha",0.0f,"time",time, "oncomplete","InitPlay"));
		}
		Debug.Log ("Game object name: "+gameObject.name +" Fade after alpha = "+myMaterial.color.a+" useTime: "+time);
		yield break;
	}
	
	
	void InitPlay()
	{
		if(!pausedFromLostTrack)
			StartCoroutine(PlayVid());
	}
	
	IEnumerator PlayVid()
	{
		Debug.Log (" FadeBehavior:  PlayVid should be calling PlayVideo on vpbehavior");
		myMaterial.color = origColor;
		vidPlaybackBehavior.PlayVideo();
		yield break;
	}
}
