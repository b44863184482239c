using UnityEngine;

/// <summary>
/// Swaps textures on a list of objects when this object's own collider is tapped while the AR
/// camera is active.
/// </summary>
public class TouchToChangeMaterial : MonoBehaviour {

#region public variables
    public GameObject[] MaterialObjects;    //array of objects to change material
    public Texture[] NewTextures;           //textures to use when replacing the materials
#endregion
#region private variables
    Ray ray;
    RaycastHit hit;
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
        // The first frame that finds the camera still counts as inactive; activity is read from
        // the next frame on.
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

        // Touched stays set until every finger lifts, so one press fires at most once however long
        // it is held.
        if (Input.touchCount == 1 && !Touched && bQCarActive)  //only allow one touch.  No dragging allowed
        {
            ray = Camera.main.ScreenPointToRay(new Vector3(Input.GetTouch(0).position.x,Input.GetTouch(0).position.y,0));

            if (Physics.Raycast(ray, out hit, 1000f))
            {

              Debug.Log("Touched "+hit.transform.tag+" Name: "+hit.transform.name);
              
               if (hit.transform == this.gameObject.transform)
                {
                  Debug.Log ("Touch Matched");
                    Touched = true;
                    
                    // NewTextures is indexed in step with MaterialObjects, so it needs at least as
                    // many entries or the loop throws.
                    int i = 0;
                    foreach(GameObject g in MaterialObjects){
                     Debug.Log ("SettingMaterial "+i);
                        g.transform.renderer.material.mainTexture = NewTextures[i];
                        i++;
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
