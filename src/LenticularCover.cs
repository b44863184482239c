/*
 * Sets the material's _Progress from where the first touch hits this object's collider, as a
 * fraction across its width.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
[RequireComponent(typeof(Collider))]

public class LenticularCover : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		if(Input.touchCount>0)
		{
			RaycastHit Hit;
			Ray Touch = Camera.main.ScreenPointToRay(Input.GetTouch(0).position);
			
			if(Physics.Raycast(Touch, out Hit))
			{
				if(Hit.collider == transform.collider)
				{
					// Measured from the right edge, with the pivot at the collider's center: width
					// 2, center x 0, hit x 0.5 gives (0 + 1 - 0.5) / 2 = 0.25.
					float TouchProgress = (collider.transform.position.x + collider.bounds.extents.x - Hit.point.x) / collider.bounds.size.x;
					
					renderer.material.SetFloat("_Progress", TouchProgress);
				}
			}
		}
	
	}
}
