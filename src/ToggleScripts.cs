/*
 * Makes the tapped object the one active choice among all ToggleScripts objects. Start collects
 * the other ToggleScripts, TouchRotate and TouchTween components in the scene. A touch that begins
 * on this object's collider calls ToggleAllScripts. That call disables the others' TouchRotate and
 * calls TweenMove(false) on them, then enables this object's own TouchRotate and calls
 * TweenMove(true) on it.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToggleScripts : MonoBehaviour {
	[HideInInspector]
	public bool allowFunction = false;
	public bool startOn = true;
	/// <summary>
	/// ToggleAllScripts walks all three lists with one shared index, so touchRotates and
	/// touchTweens need at least as many entries as otherToggles.
	/// </summary>
	private List<ToggleScripts> otherToggles = new List<ToggleScripts>();	
	private List<TouchRotate> touchRotates = new List<TouchRotate>();
	private List<TouchTween> touchTweens = new List<TouchTween>();

	private Ray ray;
	private RaycastHit hit;
	private bool Touched = false;
	private bool bQCarActive = false;
	private GameObject objQCar;
	
	TouchRotate myTouchRotate;
	TouchTween myTouchTween;
	// Use this for initialization
	void Awake () {
	
	}

	void Start () {
		myTouchRotate = this.GetComponent<TouchRotate>();
		myTouchTween = this.GetComponent<TouchTween>();
		ToggleScripts[] ts = (ToggleScripts[])FindObjectsOfType(typeof(ToggleScripts));
		TouchRotate[] tsRotate = (TouchRotate[])FindObjectsOfType(typeof(TouchRotate));
		TouchTween[] tsTween = (TouchTween[])FindObjectsOfType(typeof(TouchTween));
		
		// The loop runs over the ToggleScripts count and uses the same i for the TouchRotate and
		// TouchTween arrays, so the scene needs at least as many of each.
		for( int i = 0; i < ts.Length; i ++ ) {
			if( ts[i] != this ) {
				otherToggles.Add( ts[i] );
			}
			if( tsTween[i] != myTouchTween ) {
				touchTweens.Add ( tsTween[i] );
			}
			if(tsRotate [i] != myTouchRotate )  {
				touchRotates.Add ( tsRotate[i] );
			}
		}
		Debug.Log(" List: " +  otherToggles.Count + touchTweens.Count + touchRotates.Count);
	}

	public void ToggleAllScripts(bool on) {
		for( int i = 0; i < otherToggles.Count; i ++ ) {
			Debug.Log("Toggle Scripts on Object: " + otherToggles[i].name);
			otherToggles[i].allowFunction = false;
			touchRotates[i].enabled = false;
			touchTweens[i].TweenMove(false);
			}
		// This object's own components are set after the loop, so it ends with its TouchRotate
		// enabled.
		myTouchRotate.enabled = true;
		myTouchTween.TweenMove(true);
		}
	
	// Update is called once per frame
	void Update () {

	// Check if QCAR is active
	if (objQCar == null)
		{
		// The camera is looked up by name until it is found, and that frame still counts as
		// inactive, so touches take effect one frame later.
		objQCar = GameObject.Find("ARCamera");
		bQCarActive = false;
		}
	else
		{
		bQCarActive = objQCar.active;
		}
	
	// Touched blocks repeats while a finger stays down, and the Began check means a held finger
	// never fires again.
	if(Input.touchCount == 1 && Touched == false && bQCarActive == true)
        {
		 // If just beginning to touch, initiate hit function/
		 if(Input.GetTouch(0).phase == TouchPhase.Began  )
			{
         	 ray = Camera.main.ScreenPointToRay( new Vector3(Input.GetTouch(0).position.x,Input.GetTouch(0).position.y,0) );
		         
		         if ( Physics.Raycast( ray, out hit, 1000.0f ) )
		                {
						Debug.Log (" Name: "+hit.transform.name );
					
		            if ( hit.transform== this.gameObject.transform) // You touched a gameobject        
		                {
						// Touching a Toggle Switch
							Touched = true;
						// With no other toggles, a tap changes nothing, not even this object's own
						// components.
						if (otherToggles.Count > 0)
							{
							ToggleAllScripts(true);
							}
						
						}
					}
                
	           }
          
         }
		   
		// Reset the Touched when the touch is released
		if (Input.touchCount==0)
			{
			Touched = false;
			}
		   
	}
}
