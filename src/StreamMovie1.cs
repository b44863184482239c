/*
 * Plays a full-screen movie from m_DefaultURL when m_Touched is raised, which OnEnable does on its
 * own when AutoPlay is set. Update starts the PlayVideo coroutine, and m_PlayingMovie keeps a
 * second one from starting until the first one ends. While the movie plays, the ARCamera object is
 * deactivated, and it is restored once paused turns true.
 */
using UnityEngine;
using System.Collections;

public class StreamMovie1 : MonoBehaviour {

	public string m_KeyName;
	public string m_DefaultURL;
	public bool AutoPlay=false;

	[HideInInspector]
	public bool m_Touched = false;

	[HideInInspector]
	public bool m_PlayingMovie = false;
	
	// Lifecycle Events
	private bool paused = false;
	
	// Use this for initialization
	void Start () {
		Debug.Log ("Get URL from Key");
		string m_URL = string.Empty;
		if (m_URL!= string.Empty) {
			Debug.Log ("Set URL");
			m_DefaultURL = m_URL;
			}
		
		if (!AutoPlay) {
			TextMesh myText = transform.FindChild("MovieText").GetComponent<TextMesh>();
			myText.text = "Tap to Play Video";
			}
	}
	
	// Update is called once per frame
	void Update () {
		if (m_Touched == true) {
			m_Touched = false;
			if (m_PlayingMovie == false) {
				m_PlayingMovie = true;
				StartCoroutine(PlayVideo());
				}
			}
	}
	
	void OnEnable() {
		// With AutoPlay set, every enable arms m_Touched, so playback starts on the next Update.
		m_Touched = AutoPlay;
		}		
	
	// LifeCycle events
	void OnApplicationPause() {
		paused = true;
		}
	
	IEnumerator PlayVideo()
	{
		m_Touched = false;
		yield return new WaitForSeconds(0.25F);
		
		Debug.Log ("Playback started");
		
		// Hide the AR camera and play the video
		GameObject QCar = GameObject.Find("ARCamera");
		QCar.active = false; 
		yield return new WaitForSeconds(0.1F);
		Handheld.PlayFullScreenMovie(m_DefaultURL, Color.black, FullScreenMovieControlMode.Full);
		
		// Paused is re-read each frame, so the loop ends on the first OnApplicationPause after the
		// movie starts.
		bool _paused = paused;
		while(_paused == false){ 
			_paused = paused;
			yield return null;
		}
		
		QCar.active = true;
		m_PlayingMovie = false;
		paused = false;
		}
}
