using UnityEngine;

/// <summary>
/// Tapping this object plays AnimationName on its own Animation, once per touch.
/// </summary>
public class TouchForAnimation : MonoBehaviour {
public string AnimationName;
private Ray ray;
private RaycastHit hit;
private bool Touched = false;
private bool bQCarActive = false;
private GameObject objQCar;
 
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
	
	// Touched blocks repeats until all fingers have lifted.
	if(Input.touchCount == 1 && Touched == false && bQCarActive == true)
        {
         ray = Camera.main.ScreenPointToRay( new Vector3(Input.GetTouch(0).position.x,Input.GetTouch(0).position.y,0) );
         
         
         if ( Physics.Raycast( ray, out hit, 1000.0f ) )
                {
				Debug.Log ("Touched " + hit.transform.tag + " Name: "+hit.transform.name );
			
			
            if ( hit.transform== this.gameObject.transform) // You touched a gameobject        
                {
				// Touching a Toggle Switch
					Touched = true;
							
				// Both null and empty names only log.
				if (AnimationName == string.Empty || AnimationName == null)
							{Debug.Log("No Animation Defined");}
						else
							{
							// This object needs an Animation component holding that clip.
							animation.Play(AnimationName);		
							}
				
				}
			
			}
		
           }
	if (Input.touchCount == 0)
		{Touched = false;}
	}
}
