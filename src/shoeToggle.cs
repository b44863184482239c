/*
 * Shows the second child when SecondShow is true and the first otherwise, reapplied every frame.
 * Start collects the children in hierarchy order.
 */
using UnityEngine;

public class ShoeToggle : MonoBehaviour {

	[HideInInspector]
	public bool SecondShow;


	GameObject[] Shoes;
	int ShoeIndex;

	// Use this for initialization
	void Start () 
	{
		Shoes = new GameObject[transform.childCount];

		foreach (Transform child in transform)
		{
			Shoes[ShoeIndex] = child.gameObject;
			ShoeIndex = ShoeIndex + 1;
		}

	}
	

	// Update is called once per frame
	void Update () 
	{
		if (SecondShow==true)	{
			Shoes[1].SetActiveRecursively(true);
			Shoes[0].SetActiveRecursively(false);
		}	else	{
			Shoes[1].SetActiveRecursively(false);
			Shoes[0].SetActiveRecursively(true);
		}
	
	}
}
