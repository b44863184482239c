using UnityEngine;

/// <summary>
/// Once the AR camera has been active for ActivateTime seconds since enable, activates
/// EnableObjects and deactivates DisableObjects.
/// </summary>
public class TimeEnableDisable : MonoBehaviour {
public GameObject[] EnableObjects;
public GameObject[] DisableObjects;
public float ActivateTime=0;
private bool bQCarActive = false;
private bool firstrun=false;
private GameObject objQCar;
 
private float LiveTime = 0; // Time while the AR camera is active

// Use this for initialization
	// Create List of Enable and Disable objects
	// Toggle Lists of Enable and Disable Objects.
void Start () {
	}

/// <summary>
/// Re-arms the timer each time this object is enabled.
/// </summary>
void OnEnable()
    {
    LiveTime = 0;
    firstrun = false;
    }


// Update is called once per frame
	void Update () {
	
	// Check if QCAR is on
	
	if (objQCar == null)
		{
		// Looked up every frame until found. A frame without it counts as inactive.
		objQCar = GameObject.Find("ARCamera");
		bQCarActive = false;
		}
	else
		{
		bQCarActive = objQCar.active;
		}


	if (bQCarActive) // If QCAR is Active, Accumulate time
		{
		// After firing, time stops accumulating and firstrun holds the lists back, so they are
		// applied once per enable, also with ActivateTime 0.
		if (firstrun == false)
			{
			LiveTime = LiveTime + Time.deltaTime;
			}
		}
	
	if (LiveTime >= ActivateTime && bQCarActive && firstrun == false)
		{
		// Toggle Enable and Disable Objects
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
		
		LiveTime = 0; // Reset LiveTime
		firstrun = true;
		}
	}
}
