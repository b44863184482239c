using UnityEngine;

/// <summary>
/// Opens a fixed URL in the GALDARIX browser when this object is tapped.
/// </summary>
public class TouchToSite : MonoBehaviour {

#region public variables
    public string URL;                      //Where to send the browser
    
#endregion
#region private variables
    Ray ray;
    RaycastHit hit;
    bool Touched = false;                   //prevents multiple actions on a single touch
    bool bQCarActive = true;                //Active when QCar script is active
    GameObject objQCar;                     //QCar in scene
    #endregion 
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

#region Acquire QCar Script
        if (objQCar == null)
        {
            objQCar = GameObject.Find("ARCamera");  //Need to find QCarController Script GameObject
            bQCarActive = false;
        }
        else
        {
            bQCarActive = objQCar.active;
        }
#endregion

        // A single held touch fires only once; Touched clears only when no fingers are down.
        if (Input.touchCount == 1 && !Touched && bQCarActive)  //only allow one touch.  No dragging allowed
        {
            ray = Camera.main.ScreenPointToRay(new Vector3(Input.GetTouch(0).position.x,Input.GetTouch(0).position.y,0));
        


            if (Physics.Raycast(ray, out hit, 1000f))
            {
                Debug.Log("Touched "+hit.transform.tag+" Name: "+hit.transform.name);
                if (hit.transform == this.gameObject.transform)
                {
                    Touched = true;     //prevent double handleing

                    // A null or empty URL only writes a log entry, and the tap is still taken.
                    if (URL == string.Empty || URL == null)
                    {
                        Debug.Log("No URL Defined");
                    }
                    else
                    {
                        GaldarixUtils.OpenURL(URL);
                    }
                }
            }

        }

        //reset touch on no touch            
        if (Input.touchCount == 0)
        {
            Touched = false;
        }


        
	
	}
}
