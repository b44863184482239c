using UnityEngine;

/// <summary>
/// Plays a local video when tapped, or once while AutoPlay is set and the AR camera is on.
/// </summary>
public class TouchToPlayFullscreenVideo : MonoBehaviour {

#region public variables
    public string VideoFile;                    //Video to play
    public bool HideControls;                   //Hide the video player controls
    public bool AutoPlay;                       //Automatically Play Video when QCAR Initialized
#endregion
#region private variables
    Ray ray;
    RaycastHit hit;
    bool Touched = false;                   //prevents multiple actions on a single touch
    float TouchResetTime;
    bool bQCarActive = true;                //Active when QCar script is active
    GameObject objQCar;                         //QCar in scene
#endregion 

   

	// Use this for initialization
	void Start () {
		
		// Names starting with "#" are turned into a full path once at start; other values are used
		// as given.
		if(!string.IsNullOrEmpty(VideoFile) && VideoFile.StartsWith("#")) {
			VideoFile = SparkMgr.ARVideoPath(VideoFile);
		}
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
        // Runs without any touch check, once: AutoPlay is cleared when the video is asked for.
        if (AutoPlay && bQCarActive && !string.IsNullOrEmpty(VideoFile)) //autplay breaks if put into the first touch check
        {
            AutoPlay = false;
			GaldarixUtils.PlayLocalVideo(VideoFile, HideControls);
        }

        if (Input.touchCount == 1 && !Touched && bQCarActive)  //only allow one touch.  No dragging allowed
        {
            ray = Camera.main.ScreenPointToRay(new Vector3(Input.GetTouch(0).position.x,Input.GetTouch(0).position.y,0));
        


            if (Physics.Raycast(ray, out hit, 1000f))
            {
                Debug.Log("Touched "+hit.transform.tag+" Name: "+hit.transform.name);
                if (hit.transform == this.gameObject.transform)
                {
                    Touched = true;     //prevent double handleing

                    if (VideoFile == string.Empty || VideoFile == null)
                    {
                        Debug.Log("No URL Defined");
                    }
                    else
                    {
						GaldarixUtils.PlayLocalVideo(VideoFile, HideControls);
                    }
                }
            }

        }


        //reset touch on no touch to prevent double touch      
        if (Input.touchCount == 0)
        {
            // The reset needs the screen to be free of touches for 0.2 seconds in a row, which
            // filters out brief lifts during one tap.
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
