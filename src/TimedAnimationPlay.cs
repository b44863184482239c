using UnityEngine;

/// <summary>
/// Plays AnimationName on AnimateObject once the AR camera has been active for ActivateTime seconds
/// since enable.
/// </summary>
public class TimedAnimationPlay : MonoBehaviour {
	public GameObject AnimateObject;
	public string AnimationName;
	public float ActivateTime=0;
	private bool bQCarActive = false;
	private bool firstrun=false;
	private GameObject objQCar;
	 
	private float LiveTime = 0; // Time while the AR camera is active
	
	// Use this for initialization
	void Start () {
		}
		
	/// <summary>
	/// Enabling again restarts the wait.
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
			objQCar = GameObject.Find("ARCamera");
			bQCarActive = false;
			}
		else
			{
			bQCarActive = objQCar.active;
			}

	
		if (bQCarActive) // If QCAR is Active, Accumulate time
			{
			if (firstrun == false)
				{
				LiveTime = LiveTime + Time.deltaTime;
				}
			}
		
		// Plays once per enable: firstrun holds it back after firing, also with ActivateTime 0.
		if (LiveTime >= ActivateTime && bQCarActive && firstrun == false)
			{
			// Play the animation
			
			if (AnimationName == string.Empty || AnimationName == null)
				{Debug.Log("No Animation Defined");}
			else
				{
				// AnimateObject must be set and carry an Animation.
				AnimateObject.animation.Play(AnimationName);		
				}
				
		
			
			LiveTime = 0; // Reset LiveTime
			firstrun = true;
			}
		}
}
