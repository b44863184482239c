using UnityEngine;

/// <summary>
/// A press plays PressAnimation. Lifting the finger plays ReleaseAnimation and applies the lists;
/// sliding off plays ReleaseAnimation only.
/// </summary>
public class TouchAndReleaseEnableDisable : MonoBehaviour {
public GameObject[] EnableObjects;
public GameObject[] DisableObjects;
public string PressAnimation;
public string ReleaseAnimation;
private Ray ray;
private RaycastHit hit;
private bool Touched = false;
private bool bQCarActive = false;
private GameObject objQCar;
 
	// Create List of Enable and Disable objects
	// Detect Screen Raycast Touch
	// Toggle Lists of Enable and Disable Objects.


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
	
	// A ray is cast on every one-finger frame, so sliding on and off the object is tracked.
	if(Input.touchCount == 1 && bQCarActive == true)
        {
         ray = Camera.main.ScreenPointToRay( new Vector3(Input.GetTouch(0).position.x,Input.GetTouch(0).position.y,0) );
         
         
         if ( Physics.Raycast( ray, out hit, 1000.0f ) )
                {
				Debug.Log (" Name: "+hit.transform.name );
			
			
            if ( hit.transform== this.gameObject.transform) // You touched a gameobject        
                {
				// Touching a Toggle Switch
					if (Touched == false)
						{
						if (PressAnimation == string.Empty || PressAnimation == null)
							{Debug.Log("No Animation Defined");}
						else
							{
							animation.Play(PressAnimation);		
							}
						}
					
					Touched = true;
				
				}
			else // Released the toggle button
				{
				// The finger slid onto another collider: the press is cancelled without applying
				// the lists.
				if (Touched == true)
					{
						this.ReleaseButton(false);
						Touched = false;
					}
				}
			}
		   else // Released the toggle button
				{
				// The ray hit nothing: also cancelled without applying the lists.
				if (Touched == true)
					{
						ReleaseButton(false);
						Touched = false;
					}
				}
        
           }
       else // Released the toggle button
		{
			if (Touched == true)
				{
					ReleaseButton(true);
					Touched = false;
				}
		}

	
	}
	
	void ReleaseButton(bool Trigger)
		{
		if (ReleaseAnimation == string.Empty || ReleaseAnimation == null)
			{Debug.Log("No Animation Defined");}
		else
			{
			animation.Play(ReleaseAnimation);		
			}
			
		if(Trigger==true)
				{
				// Disable runs after Enable, so an object in both lists ends up inactive.
				if (EnableObjects.Length>0)
					{
					foreach (GameObject obj in EnableObjects)
		                        {obj.SetActiveRecursively(true);}
		            }
				
		        if (DisableObjects.Length>0)
					{
					foreach (GameObject obj in DisableObjects)
		                        {obj.SetActiveRecursively(false);}
		            }
				}

		}
}
