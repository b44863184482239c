/*
 * Turns three hand transforms about their local z axis to show TimeManager's time, on enable and
 * every frame. Update compares the seconds hand's angle with the one stored at the last tick,
 * plays tickSound when they differ, then moves the hands.
 */
using UnityEngine;
using System;

public class ClockHands2 : MonoBehaviour {
	
	public Transform              secondsHand;
	public Transform              minutesHand;
	public Transform              hoursHand;
	
	public AudioClip              tickSound;

	private float                 hoursToDegrees;
	private float                 minutesToDegrees;	
	private float                 secondsToDegrees;

	private float                 secondsStorage;
	private float                 secondsChecker;
	
	private DateTime              myTime;
	private TimeSpan              myTimespan;

	void Start() {
		// Integer division gives exact factors of 30 and 6 degrees.
		hoursToDegrees          = 360/12;                            //360 degrees, 12 hours
		minutesToDegrees        = 360/60;                            //360 degrees, 60 minutes
		secondsToDegrees        = 360/60;                            //360 degrees, 60 seconds
	}
	
	void OnEnable() {
		PositionHands();
		ResetSecondsStorage();
	}
	
	void Update () {
		secondsChecker                  = secondsHand.localRotation.eulerAngles.z;
		if(secondsChecker != secondsStorage) {
			audio.PlayOneShot(tickSound);
			ResetSecondsStorage();
		}

		PositionHands();
	}

	public void PositionHands() {
		myTime                          = TimeManager.time;
		myTimespan                      = TimeManager.timespan;
		
		// Whole seconds make this hand step once a second, giving Update one tick per change.
		secondsHand.localRotation       = Quaternion.Euler(0,0,myTime.Second * secondsToDegrees);
		
		// Fractional totals move these hands smoothly: 3 h 15 m gives 3.25 × 30 = 97.5 degrees,
		// and 195 minutes × 6 = 1170, which wraps to 90.
		hoursHand.localRotation         = Quaternion.Euler(0,0,(float)(myTimespan.TotalHours * hoursToDegrees));

		minutesHand.localRotation       = Quaternion.Euler(0,0,(float)(myTimespan.TotalMinutes * minutesToDegrees));
		
	}

	public void ResetSecondsStorage() {
		if(secondsHand != null) {secondsStorage           = secondsHand.localRotation.eulerAngles.z;}
	}
	
	
}
