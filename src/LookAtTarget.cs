using UnityEngine;

public class LookAtTarget : MonoBehaviour {
		
	public GameObject Target;
		
	// Update is called once per frame
	void Update () 
	{
			// Target must be assigned, otherwise this throws every frame.
			gameObject.transform.LookAt(Target.transform);
	
	}
}
