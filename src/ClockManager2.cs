/*
 * Keeps one GameObject of clockArray active and advances to the next on request, wrapping to the
 * first after the last. A press starts TransitionScript2, raises clockSwitched and, after a delay,
 * swaps the active clock; Update times a short lock during which IncrementClockSelection ignores
 * presses.
 */
using UnityEngine;
using System.Collections;

public class ClockManager2 : MonoBehaviour {
	public delegate void ClockSwitched(float animSpeed, bool finished);
	public static event ClockSwitched clockSwitched;
	
	public TransitionScript2      Transition;
	private bool startClockHasBeenSelected;
	
	public GameObject             clockParent;
	public GameObject[]           clockArray;
	private int                   clockRenderersLength;
	
	public GameObject             effectsLightsParent;
		
	[HideInInspector]
	public int                    whichClock;
	[HideInInspector]
	public static bool            clocksReady;
	
	private bool                   trackFound = false; 
	public float transCubeAnimSpeed                                   = 0.25f; //speed of particle animation
	
	private bool transitioning;
	private float transitionTime;
	
	
	/// <summary>
	/// Shows only the selected clock, hiding the rest along with their children.
	/// </summary>
	void OnEnable() {
		
		//if the chosen clock (c#) is less than 0 OR greater than the total clockArrray (3) - reset to 0
		if(whichClock < 0 || whichClock >= clockArray.Length) {whichClock = 0;}
		
		for (int i = 0; i < clockArray.Length; i++) {
			clockArray[i].SetActiveRecursively(i == whichClock);
		}
		
		
	}
	
	void Update() {
		if(transitioning) {
			transitionTime += Time.deltaTime;
			if(transitionTime > transCubeAnimSpeed) {transitioning = false;}
		}
	}
	
	/// <summary>
	/// With 3 clocks, whichClock goes 2 → 3, which wraps to 0. The lock lasts transCubeAnimSpeed,
	/// 0.25 s by default, which is shorter than the swap delay.
	/// </summary>
	public void IncrementClockSelection() {
		
		if(!transitioning) {
			
			transitionTime = 0;
			transitioning = true;
			Transition.PlayTransition();
			
			++whichClock;

			//if the chosen clock (c#) is greater than the total clockArrray (3) - reset to 0
			if(whichClock < 0 || whichClock >= clockArray.Length) {whichClock = 0;}

			StartCoroutine(SelectClock(whichClock));
			
		}
	}
	
	IEnumerator SelectClock(int clockID) {
		
		effectsLightsParent.SetActiveRecursively(true);
		
		if(clockSwitched!=null) {
			clockSwitched(transCubeAnimSpeed, false);
		}
		
		// The swap waits 3.5 times the speed, 0.875 s by default, after the event fires with
		// finished set to false.
		yield return new WaitForSeconds(transCubeAnimSpeed*3.5f);
		
		for(int i=0; i<clockArray.Length; ++i) {
			clockArray[i].SetActiveRecursively(i==clockID);
		}
	}
	
}
