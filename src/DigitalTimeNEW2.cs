/*
 * Writes TimeManager's time to up to two text meshes every frame while enabled: 14:05:09 shows as
 * "14:05:09" and as "2:05:09", a 12-hour form with no AM or PM.
 */
using UnityEngine;
using System;
using System.Collections;

public class DigitalTimeNEW2 : MonoBehaviour {

	public TextMesh                         textMesh;
	public TextMesh                         textMesh2;

	private DateTime myTime;
	
	void OnEnable() {
		StartCoroutine(MyUpdate());
	}
	
	void OnDisable() {
		StopAllCoroutines();
	}
	
	IEnumerator MyUpdate() {
		while (true) {
			//using my timemanager
			myTime                          = TimeManager.time;
			
			//write it only, no changing else it'll flicker
			if(textMesh) {textMesh.text = myTime.ToString("HH:mm:ss");}
			if(textMesh2) {textMesh2.text = myTime.ToString("h:mm:ss");}
			
			yield return 0;
		}
	}
}
