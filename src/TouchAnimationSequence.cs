/*
 * Plays one animation per tap on this object, moving through the parallel AnimateObject and
 * AnimationName arrays together via AnimPointer. After the last entry, the pointer wraps to zero
 * if RepeatCycle is set. Otherwise StopCycle ignores taps until the component is re-enabled, which
 * restarts the sequence. Each touch counts once, because Touched stays set until every finger
 * lifts.
 */
using UnityEngine;

public class TouchAnimationSequence : MonoBehaviour {
public GameObject[] AnimateObject;
public string[] AnimationName;
public bool RepeatCycle = false;
public PlayMode StopAnimations;
private Ray ray;
private RaycastHit hit;
private int AnimPointer = 0;
private bool Touched = false;
private bool bQCarActive = false;
private bool StopCycle = false;
private GameObject objQCar;
 
// Use this for initialization
	// Detect Screen Raycast Touch
	void Start () {
		}

	void OnEnable()
        {
        // Only a finished, non-repeating cycle is reset, so a sequence stopped midway resumes at
        // its current AnimPointer.
        if (StopCycle == true)
			{
			StopCycle = false;
			AnimPointer = 0;
			}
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
	
	if(Input.touchCount == 1 && Touched == false && bQCarActive == true && AnimateObject!=null )
        {
         ray = Camera.main.ScreenPointToRay( new Vector3(Input.GetTouch(0).position.x,Input.GetTouch(0).position.y,0) );
         
         
         if ( Physics.Raycast( ray, out hit, 1000.0f ) )
                {
				Debug.Log ("Touched " + hit.transform.tag + " Name: "+hit.transform.name );
			
			
            if ( hit.transform== this.gameObject.transform && StopCycle==false) // You touched a gameobject        
                {
				// Touching a Toggle Switch
					Touched = true;
				// An empty name logs a message and leaves AnimPointer unchanged, so the next tap
				// retries the same step. AnimationName needs at least as many entries as
				// AnimateObject.
				if (AnimationName[AnimPointer] == string.Empty || AnimationName == null)
							{Debug.Log("No Animation Defined");}
						else
							{
							if (StopAnimations == PlayMode.StopAll)
								{
								AnimateObject[AnimPointer].animation.Play(AnimationName[AnimPointer],PlayMode.StopAll);
								}
							else
								{
								AnimateObject[AnimPointer].animation.Play(AnimationName[AnimPointer]);		
								}
							AnimPointer++;
							// With three objects the pointer goes 0, 1, 2, then reaches 3, which
							// equals the length, and either wraps to 0 or stops the cycle.
							if (AnimPointer>=AnimateObject.Length)
								{
								if (RepeatCycle==true)
									{
									AnimPointer = 0;
									}
								else
									{
									StopCycle = true;
									}
								}
							}
					}
				
			}
		
           }

	// Reset the Touched variable if no touch
	if (Input.touchCount == 0)
		{
		Touched = false;
		}
	
	}
}
