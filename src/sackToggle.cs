/*
 * Shows one of the first three children, chosen by ShowBag, which other code sets. Start fills
 * Bags in hierarchy order. A ShowBag outside 0..2 resets to 0, and that bag appears on the next
 * frame.
 */
using UnityEngine;

public class SackToggle : MonoBehaviour {

	[HideInInspector]
	public int ShowBag;

	GameObject[] Bags;
	int BagIndex;

	// Use this for initialization
	void Start () 
	{
		Bags = new GameObject[transform.childCount];

		foreach (Transform child in transform)
		{
			Bags[BagIndex] = child.gameObject;
			BagIndex = BagIndex + 1;
		}

	}



	// Update is called once per frame
	void Update () 
	{
		switch (ShowBag)
		{
		case (0):
			Bags[0].SetActiveRecursively(true);
			Bags[1].SetActiveRecursively(false);
			Bags[2].SetActiveRecursively(false);
			break;
			
		case (1):
			Bags[0].SetActiveRecursively(false);
			Bags[1].SetActiveRecursively(true);
			Bags[2].SetActiveRecursively(false);
			break;
					
		case (2):
			Bags[0].SetActiveRecursively(false);
			Bags[1].SetActiveRecursively(false);
			Bags[2].SetActiveRecursively(true);
			break;

		default: ShowBag = 0; break;
		}
	
	}
}
