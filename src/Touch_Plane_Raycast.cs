using UnityEngine;

/// <summary>
/// A single touch handler that acts on whatever tagged object the touch ray hits, picking the
/// action by its tag.
/// </summary>
public class Touch_Plane_Raycast : MonoBehaviour {

    #region private variables
    Ray ray;
    RaycastHit hit;
    string Target;
    bool Touched = false;                   //prevents multiple actions on a single touch
    bool bQCarActive= true;                 //Active when QCar script is active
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

                // Each tag requires a matching component, on the object itself or, for "clapper",
                // on its parent; if it is missing, the call throws.
                if (hit.transform.tag == "touch")
                {
                  
                    Touched = true;     //prevent double handleing
                    // The URL comes from the hit object's Target_Info component, not from this
                    // one.
                    Target = hit.transform.GetComponent<Target_Info>().URL;

                    GaldarixUtils.OpenURL(Target);

                    Debug.Log("Touch URL "+Target);
                }
                if (hit.transform.tag == "leftarrow")
                {                  
                    Touched = true;     //prevent double handleing
                    // The arrows find the slideshow by its scene name on every tap, so it must be
                    // named "SlideShowPlane".
                    GameObject.Find("SlideShowPlane").GetComponent<SlideShow>().MoveVal = -1f;
                }
                if (hit.transform.tag == "rightarrow")
                {                    
                    Touched = true;     //prevent double handleing
                    GameObject.Find("SlideShowPlane").GetComponent<SlideShow>().MoveVal = 1f;
                }

                if (hit.transform.tag == "ColorCube")
                {
                    Touched = true;     //prevent double handleing

                    // Only sets a flag, and the CubeTexture and StreamMovie components respond to
                    // it themselves.
                    hit.transform.GetComponent<CubeTexture>().Touched = true;

                    

                }

                if (hit.transform.tag == "clapper")
                {
                    Touched = true;     //prevent double handleing

                    hit.transform.parent.GetComponent<StreamMovie>().m_Touched = true;

                }

                


            }

        }



        //reset touch on no touch            
        if (Input.touchCount == 0)
        {
            Touched = false;
        }

	}
    void OnEnable()
    {

    }

}
