using UnityEngine;
using System;

public class TimeManager : MonoBehaviour {
	
	public static DateTime time;
	public static TimeSpan timespan;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		time = System.DateTime.Now;
		timespan = System.DateTime.Now.TimeOfDay;
	
	}
}
