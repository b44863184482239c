/*
 * Plays a full-screen movie from m_DefaultURL when m_Touched is set, which happens on enable when
 * AutoPlay is on. Update starts PlayVideo only while no movie is running. The coroutine turns off
 * the ARCamera object around playback, turns it back on, then clears m_PlayingMovie.
 */
using UnityEngine;
using System.Collections;

public class StreamMovie : MonoBehaviour {
	
	
	public string m_KeyName;
	public string m_DefaultURL;
	
	public bool AutoPlay;
	
	[HideInInspector]
	public bool m_Touched;
	[HideInInspector]
	public bool m_PlayingMovie;	


	void Start ()
	{
		Debug.Log("Get URL from Key");
		string KeyValue = string.Empty;
		if (KeyValue != string.Empty)
		{
			Debug.Log("Set URL");
			m_DefaultURL = KeyValue;
		}
		
		if (AutoPlay == false)
		{
			// Shown only when playback waits for a tap; a missing MovieText child throws here.
			TextMesh InstructionText = transform.FindChild("MovieText").GetComponent<TextMesh>();
			InstructionText.text = "Tap to Play Video";
		}
	}
	
	// Update is called once per frame
	void Update ()
	{		
		if (m_Touched)		{
			m_Touched = false;
			
			if (m_PlayingMovie==false)			{
				m_PlayingMovie = true;
				StartCoroutine(PlayVideo());
			}
		}
		
	}
	
	void OnEnable ()	{
		// With AutoPlay, playback starts on the next Update after each enable.
		m_Touched = AutoPlay;
	}
	
	IEnumerator PlayVideo()		{
		
		m_Touched = false;
		
		yield return new WaitForSeconds(0.25f);
		
		Debug.Log("Playback started");
		
		GameObject QCar = GameObject.Find("ARCamera");
		QCar.active = false;
		
		yield return new WaitForSeconds(0.1f);
		Handheld.PlayFullScreenMovie (m_DefaultURL, Color.black, FullScreenMovieControlMode.Full);
		
		yield return new WaitForSeconds(0.1f);
		
		QCar.active = true;
		
		m_PlayingMovie = false;
	}
}
