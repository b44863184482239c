using UnityEngine;

/// <summary>
/// Tapping this object sets the slide direction on the SlideShow2 of the linked slideshow object.
/// </summary>
public class TouchToChangeSlide : MonoBehaviour {

#region public variables
    public bool Reverse;                        //If true, change direction of the slide
    public GameObject SlideShowObject;      //Which slide to change
#endregion
#region private variables
    Ray ray;
    RaycastHit hit;
    bool Touched = false;                   //prevents multiple actions on a single touch
    bool bQCarActive = true;                //Active when QCar script is active
    GameObject objQCar;                         //QCar in scene
    float IncrementVal;
#endregion 

	// Use this for initialization
	void Start () {
        // Reverse is read once in Start, so changing it at runtime has no effect on the direction.
        if (Reverse){
            IncrementVal = -1f;
        }else{
            IncrementVal = 1f;
        }
	}
	
	// Update is called once per frame
	void Update () {

#region Acquire QCar Script
        // Camera lookup by name; the frame that first finds it still treats touches as inactive.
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

                    // Only the direction value is written here, as -1 or 1.
                    SlideShowObject.GetComponent<SlideShow2>().MoveVal = IncrementVal;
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
