using UnityEngine;

/// <summary>
/// Opens a URL when tapped, in either the device browser or the GALDARIX browser.
/// </summary>
public class TouchToSite2 : MonoBehaviour {

#region public variables
    public string URL;                      //Where to send the browser
    public bool UseExternalBrowser;         //Use Mobile Browser instead of Galdarix Browser
#endregion
#region private variables
    Ray ray;
    RaycastHit hit;
    bool Touched = false;                   //prevents multiple actions on a single touch
    float TouchResetTime;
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

        if (Input.touchCount == 1 && !Touched && bQCarActive)  //only allow one touch.  No dragging allowed
        {
            ray = Camera.main.ScreenPointToRay(new Vector3(Input.GetTouch(0).position.x,Input.GetTouch(0).position.y,0));
        


            if (Physics.Raycast(ray, out hit, 1000f))
            {
                Debug.Log("Touched "+hit.transform.tag+" Name: "+hit.transform.name);
                if (hit.transform == this.gameObject.transform)
                {
                    Touched = true;     //prevent double handleing

                    if (URL == string.Empty || URL == null)
                    {
                        Debug.Log("No URL Defined");
                    }
                    else
                    {
                        // Application.OpenURL hands the link to the system browser, and
                        // GaldarixUtils.OpenURL keeps it in the GALDARIX browser.
                        if (UseExternalBrowser)
                        {
                            Application.OpenURL(URL);
                        }
                        else
                        {
                            GaldarixUtils.OpenURL(URL);
                        }
                    }
                }
            }

        }

        //reset touch on no touch            
        if (Input.touchCount == 0)
        {
            // Time without touches adds up until it reaches 0.2 seconds, and only then can the
            // next tap count; a touch starts the count over.
            TouchResetTime += Time.deltaTime;
        }
        else
        {
            TouchResetTime = 0f;
        }

        if (TouchResetTime >= 0.2f)
        {
            Touched = false;
            TouchResetTime = 0f;
        }



        
	
	}
}
