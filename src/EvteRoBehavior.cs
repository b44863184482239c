/*
 * Cycles three child props through three slots with two-finger swipes, and forwards single taps to
 * the prop the current state puts in front. Start sorts named children into ExpObjects (props) and
 * PosObjects (slots). Update reads touches, moves ExpState within 0..2, and eases each prop
 * between slots over SwapTime seconds using LerpTime. Touched latches after any action and clears
 * only once all fingers lift, so each gesture acts once. A tap cycles the sack, toggles the shoe
 * or opens a web page, depending on the state.
 */
using UnityEngine;

public class EvteRoBehavior : MonoBehaviour {
	/// <summary>
	/// Seconds a swap takes: LerpTime grows by deltaTime/SwapTime each frame, so 1.5 is about 90
	/// frames at 60 fps.
	/// </summary>
	public float SwapTime = 1.5f;

	/// <summary>
	/// Current arrangement, clamped to StateMin..StateMax in Update; it also picks what a single
	/// tap does.
	/// </summary>
	private int ExpState;
	private int StateMin = 0;
	private int StateMax = 2;
	/// <summary>
	/// State before the last swipe; state 1 uses it to choose which direction the props slide from.
	/// </summary>
	private int PrevState;

	GameObject[] PosObjects;
	GameObject[] ExpObjects;

	/// <summary>
	/// Progress of the current swap from 0 to 1; starting at 1 puts props at their end slots on the
	/// first frame.
	/// </summary>
	private float LerpTime = 1.0f;
	private float TapDelay = 0.05f;

	bool Touched;

	float TapTime;
	int ShowBag;

	GameObject InstText;

	void Start ()
	{
		Debug.Log("Set array Lenghts");
		// Index order is set by the name checks below: slots 0 left, 1 center, 2 right; props 0
		// sack, 1 shoe, 2 gift card.
		PosObjects = new GameObject[3];
		ExpObjects = new GameObject[3];

		foreach (Transform child in transform)
		{
			Debug.Log("EvteRo - Found: " + child.name);
			if (child.name == "CF_GiftCard")	{
				ExpObjects[2] = child.gameObject;
			}	else if (child.name == "CF_Sack")	{
				ExpObjects[0] = child.gameObject;
			}	else if (child.name == "CF_Shoe")	{
				ExpObjects[1] = child.gameObject;
			}	else if (child.name == "Pos_Center")	{
				PosObjects[1] = child.gameObject;
			}	else if (child.name == "Pos_Left")	{
				PosObjects[0] = child.gameObject;
			}	else if (child.name == "Pos_Right")	{
				PosObjects[2] = child.gameObject;
			}	else if (child.name == "InstText")	{
				//store a reference to the instructional text so we can hide it when the user swipes to explore properly
				InstText = child.gameObject;
			}


		}

	}

	void OnEnable ()
	{
		// Starting latched means a touch already down when the object turns on is ignored until
		// every finger lifts.
		Touched = true;
	}


	void Update ()
	{
		//detect two finger swipe to explore the prop
		if (Input.touchCount == 2 && Touched==false) {
			if (InstText.active==true)	{
				//turn off the instructions if we're exploring
				InstText.SetActiveRecursively(false);
			}
		
			Touch touchOne = Input.GetTouch(1);

			//explore prop immediately upon swipe
			if (touchOne.deltaPosition.x > 0)	{
				Touched = true;
				PrevState = ExpState;
				ExpState++;
				// Restarting at 0 animates from the old slots to the new ones.
				LerpTime = 0;
				Debug.Log("ExpState = " + ExpState);

			//swipe down to go back
			} else if (touchOne.deltaPosition.y < 0) {
				Touched = true;
				PrevState = ExpState;
				ExpState = ExpState - 1;
				LerpTime = 0;
				Debug.Log("ExpState = " + ExpState);
			}
		}



		// A two-finger gesture starts with one finger down, so waiting TapDelay seconds keeps the
		// start of a swipe from counting as a tap.
		if (Input.touchCount == 1 && Touched==false && TapTime>=TapDelay) {
			if (InstText.active==true)	{
				//turn off the instructions if we're exploring
				InstText.SetActiveRecursively(false);
			}

			if (ExpState == 0)	{
				Debug.Log("State 0 Touch Detected");
				Touched = true;
				// SackToggle wraps values above 2 back to 0, so repeated taps cycle 0, 1, 2, 0.
				ExpObjects[0].GetComponent<SackToggle>().ShowBag = ExpObjects[0].GetComponent<SackToggle>().ShowBag + 1;
			} else if (ExpState == 1) {
				Touched = true;
				Debug.Log("State 1 Touch Detected");
				ExpObjects[1].GetComponent<ShoeToggle>().SecondShow = !ExpObjects[1].GetComponent<ShoeToggle>().SecondShow;
			} else if (ExpState == 2) {
				Touched = true;
				Debug.Log("State 2 Touch Detected");
				string Marketing = "http://www.shoestore.example/store/default/Collection-Show";
				Application.OpenURL(Marketing);
			}
		}

		// Accumulates only while exactly one finger is down; lifting all fingers resets it below.
		if (Input.touchCount == 1)	{
			TapTime = TapTime + Time.deltaTime;
			Debug.Log("TapTime = " + TapTime);
		}

		if (Input.touchCount == 0) {
			Touched = false; 
			TapTime = 0;
		}

		// Clamping also sets LerpTime to 1, so a swipe past either end holds still instead of
		// replaying the last swap. Example: at state 2 a right swipe makes 3, which clamps to 2
		// with LerpTime 1.
		if (ExpState<StateMin) {ExpState=StateMin; LerpTime = 1.0f;}
		if (ExpState>StateMax) {ExpState=StateMax; LerpTime = 1.0f;}

		LerpTime = LerpTime + ( Time.deltaTime / SwapTime );
		if (LerpTime > 1.0f) {LerpTime = 1.0f;}



		switch (ExpState)
		{
		case (0): 
			// Each line eases one prop from its previous slot to its slot in this state; the gift
			// card stays at the left slot.
			ExpObjects[0].transform.localPosition = Vector3.Lerp(PosObjects[2].transform.localPosition, PosObjects[1].transform.localPosition, LerpTime);
			ExpObjects[1].transform.localPosition = Vector3.Lerp(PosObjects[1].transform.localPosition, PosObjects[0].transform.localPosition, LerpTime);
			ExpObjects[2].transform.localPosition = Vector3.Lerp(PosObjects[0].transform.localPosition, PosObjects[0].transform.localPosition, LerpTime);
			break;

		case (1): 
			// From state 0 the sack moves center to right and the shoe left to center; from state
			// 2 the shoe moves right to center and the gift card center to left.
			if (PrevState==0)	{
				ExpObjects[0].transform.localPosition = Vector3.Lerp(PosObjects[1].transform.localPosition, PosObjects[2].transform.localPosition, LerpTime);
				ExpObjects[1].transform.localPosition = Vector3.Lerp(PosObjects[0].transform.localPosition, PosObjects[1].transform.localPosition, LerpTime);
				ExpObjects[2].transform.localPosition = Vector3.Lerp(PosObjects[0].transform.localPosition, PosObjects[0].transform.localPosition, LerpTime);
			}	else	{
				ExpObjects[0].transform.localPosition = Vector3.Lerp(PosObjects[2].transform.localPosition, PosObjects[2].transform.localPosition, LerpTime);
				ExpObjects[1].transform.localPosition = Vector3.Lerp(PosObjects[2].transform.localPosition, PosObjects[1].transform.localPosition, LerpTime);
				ExpObjects[2].transform.localPosition = Vector3.Lerp(PosObjects[1].transform.localPosition, PosObjects[0].transform.localPosition, LerpTime);
			}
			break;

		case (2): 
			ExpObjects[0].transform.localPosition = Vector3.Lerp(PosObjects[2].transform.localPosition, PosObjects[2].transform.localPosition, LerpTime);
			ExpObjects[1].transform.localPosition = Vector3.Lerp(PosObjects[1].transform.localPosition, PosObjects[2].transform.localPosition, LerpTime);
			ExpObjects[2].transform.localPosition = Vector3.Lerp(PosObjects[0].transform.localPosition, PosObjects[1].transform.localPosition, LerpTime);
			break;
		}



	}
}
