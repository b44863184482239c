using UnityEngine;

/// <summary>
/// On tap, moves objToMove with iTween; TweenMove sends it to the target or back home.
/// </summary>
public class TouchTween : MonoBehaviour {

    #region public variables
    public GameObject objToMove;
    public Vector3 posMoveTo;
    public float _time;
    public bool touchToMove=true;
    #endregion
    #region private variables
    GameObject _goToMove; 
    Vector3 startPos;
    Vector3 _goToPos;
    bool bQCarActive = true;                    //Active when QCar script is active
    GameObject objQCar;                         //QCar in scene

    Ray ray;
    RaycastHit hit;
    bool Touched = false;                   //prevents multiple actions on a single touch

    bool otherMoversExist;
#endregion 
	// Use this for initialization
	void Start () {
        otherMoversExist = false;
        // startPos is this object's position, not objToMove's, so returning goes to where this
        // object began.
        startPos = transform.position;
        _goToMove = objToMove;;
        // The target is the start position minus posMoveTo, so the offset points opposite its
        // sign; for example, a start of (0,0,0) with (0,1,0) goes to (0,-1,0).
        _goToPos = startPos - posMoveTo;
	}
	
	// Update is called once per frame
	void Update () {
        // With touchToMove off, taps are ignored, but TweenMove can still be called from outside.
        if (!touchToMove)
        {
            return;
        }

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
            ray = Camera.main.ScreenPointToRay(new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0));

            if (Physics.Raycast(ray, out hit, 1000f))
            {
                Debug.Log("" + " Name: " + hit.transform.name);
                if (hit.transform == this.gameObject.transform)
                {
                    Touched = true;     //prevent double handleing

                    iTween.MoveTo(_goToMove, _goToPos, _time);

                }
            }
        }

        //reset touch on no touch
        if (Input.touchCount == 0)
        {
            Touched = false;
        }
	}

    public void TweenMove(bool forward)
    {
        Debug.Log("TweenMove called on "+name+"  forward? : "+forward);
        if (forward == true)
        {
            iTween.MoveTo(_goToMove, _goToPos, _time);
        }
        else
        {
            iTween.MoveTo(_goToMove, startPos, _time);
        }
    
    }
}
