/*
 * Plays this object's AudioSource when a single touch ray hits its collider while ARCamera is
 * active. If StopOtherSounds is set, it first stops every AudioSource in the scene. Each touch
 * plays once, and Touched re-arms only after all fingers lift.
 */
using UnityEngine;

[RequireComponent (typeof (AudioSource))]

public class TouchForSound2 : MonoBehaviour {

private Ray ray;
private RaycastHit hit;
private bool Touched = false;
private bool bQCarActive = false;
private GameObject objQCar;
public bool StopOtherSounds = true;
 
// Use this for initialization
	// Detect Screen Raycast Touch
	void Start () {
		}

// Update is called once per frame
	void Update () {
	
	// Check if QCAR is active
	if (objQCar == null)
		{
		objQCar = GameObject.Find("ARCamera");
		bQCarActive = false;
		}
	else
		{
		bQCarActive = objQCar.active;
		}
	
	if(Input.touchCount == 1 && Touched == false && bQCarActive == true)
        {
         ray = Camera.main.ScreenPointToRay( new Vector3(Input.GetTouch(0).position.x,Input.GetTouch(0).position.y,0) );
         
         
         if ( Physics.Raycast( ray, out hit, 1000.0f ) )
                {
				Debug.Log ("Touched " + hit.transform.tag + " Name: "+hit.transform.name );
				
				
            if ( hit.transform== this.gameObject.transform) // You touched a gameobject        
                {
					Touched = true;
				if (StopOtherSounds == true)
					{
					// Stopping runs before audio.Play, so this object's own source is stopped too
					// and then started again from the beginning.
					this.StopAllSounds();
					}
					
				audio.Play();		
				}
			
			}
		
           }
	if (Input.touchCount == 0)
		{Touched = false;}
	}
	
	void StopAllSounds()
		{
		// FindObjectsOfType returns only active objects, so sources on inactive objects are left
		// playing or stopped as they are.
		AudioSource[] allAudioSources = (AudioSource[]) UnityEngine.Object.FindObjectsOfType(typeof(AudioSource));
			 foreach(AudioSource audioS in allAudioSources)
			 	{audioS.Stop();}
		}
}
