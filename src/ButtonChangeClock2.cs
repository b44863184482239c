using UnityEngine;

public class ButtonChangeClock2 : MonoBehaviour {

	public ClockManager2      pointerToClockManager;
	
	void Update () {
		
		// Casts a ray up to 1000 units from every touch as it begins, so a held finger counts once.
		// The break limits this to one increment per frame. ClockManager2 ignores presses made
		// during a transition.
		if(Input.touchCount > 0) {
			foreach(Touch touch in Input.touches) {		
				Ray ray = Camera.main.ScreenPointToRay(touch.position);
				RaycastHit hit;
				if(touch.phase == TouchPhase.Began && Physics.Raycast(ray, out hit, 1000)) {
					if(hit.transform == gameObject.transform) {
						
						Debug.Log("button hit");
						//call the on screen button!
						pointerToClockManager.IncrementClockSelection();
						break;
					}
				}
			}
		}		
	}
}
