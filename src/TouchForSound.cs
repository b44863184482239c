using UnityEngine;

/// <summary>
/// Tapping this object plays its AudioSource, once per touch. The attribute guarantees audio is
/// present.
/// </summary>
[RequireComponent (typeof (AudioSource))]

public class TouchForSound : MonoBehaviour {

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
	
	// Touched blocks repeats while the finger stays down.
	if(Input.touchCount == 1 && Touched == false && bQCarActive == true)
        {
         ray = Camera.main.ScreenPointToRay( new Vector3(Input.GetTouch(0).position.x,Input.GetTouch(0).position.y,0) );
         
         
         if ( Physics.Raycast( ray, out hit, 1000.0f ) )
                {
				Debug.Log ("Touched " + hit.transform.tag + " Name: "+hit.transform.name );
				
				
            if ( hit.transform== this.gameObject.transform) // You touched a gameobject        
                {
					Touched = true;
				// Playing an already playing source restarts it from the beginning.
				audio.Play();		
				}
			
			}
		
           }
	// Lifting every finger re-arms the next tap.
	if (Input.touchCount == 0)
		{Touched = false;}
	}
}
