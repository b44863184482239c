/*
 * Turns a button click into a video action by matching this object's name. Replay and link go to
 * VideoManager; exit resets the spark video experience and hides this object.
 */
using UnityEngine;

public class VideoControlHandler : MonoBehaviour
{
 	private void OnClick() {
     	Debug.Log("OnClick: " + gameObject.name);
      	
      	// A name that matches no case is only logged.
      	switch(gameObject.name){
      	case "Image Button (Replay)":   OnReplay();   break;            
    	case "Image Button (Link)":     OnLink();     break;    
    	case "Image Button (Exit)":     OnExit();     break;               		
      	}
 	}
	
	private void OnReplay() {
    	VideoManager.Instance.Replay();
	}
    
	private void OnLink() {
	    VideoManager.Instance.OpenWebLinkUrl();
	}   	

	private void OnExit() {

		SparkMgr.ResetVideoExperience();
		gameObject.SetActiveRecursively(false);
	}
}
