using UnityEngine;

/// <summary>
/// Tapping this object activates EnableObjects and deactivates DisableObjects, including their
/// children.
/// </summary>
public class TouchEnableDisable : MonoBehaviour {
public GameObject[] EnableObjects;
public GameObject[] DisableObjects;
private Ray ray;
private RaycastHit hit;
private bool Touched = false;
private bool bQCarActive = false;
private GameObject objQCar;
 
// Use this for initialization
	// Create List of Enable and Disable objects
	// Detect Screen Raycast Touch
	// Toggle Lists of Enable and Disable Objects.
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
	
	// Any touch phase counts, so a finger sliding onto the object also fires. Touched limits this
	// to once per touch.
	if(Input.touchCount == 1 && Touched == false && bQCarActive == true)
        {
         ray = Camera.main.ScreenPointToRay( new Vector3(Input.GetTouch(0).position.x,Input.GetTouch(0).position.y,0) );
         
         
         if ( Physics.Raycast( ray, out hit, 1000.0f ) )
                {
				Debug.Log (" Name: "+hit.transform.name );
			
			
            if ( hit.transform== this.gameObject.transform) // You touched a gameobject        
                {
				// Touching a Toggle Switch
					Touched = true;
				// Toggle Enable and Disable Objects
				if (EnableObjects.Length>0)
					{
					foreach (GameObject obj in EnableObjects)
                        {obj.SetActiveRecursively(true);}
                    }
					
                // Disable runs after Enable, so an object in both lists ends up inactive.
                if (DisableObjects.Length>0)
					{
					foreach (GameObject obj in DisableObjects)
                        {obj.SetActiveRecursively(false);}
                    }
				
				}
			
			}
		
           }
       
	// Re-armed only when every finger has lifted.
	if (Input.touchCount == 0)
		{Touched = false;}
	}
}
