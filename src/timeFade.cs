/*
 * Deactivates its object and children TimeDelay seconds after each enable; OnEnable restarts the
 * count.
 */
using UnityEngine;

public class TimeFade : MonoBehaviour {

	[HideInInspector]
	public float ElapsedTime;

	public float TimeDelay = 4.0f;

	// Use this for initialization
	void Start () 
	{
	
	}
	

	void Update () 	{
	
		ElapsedTime = ElapsedTime + Time.deltaTime;
	
		if (ElapsedTime>TimeDelay) {
			gameObject.SetActiveRecursively(false);
		}
	}


	void OnEnable()	{
		ElapsedTime = 0;
	}
}
