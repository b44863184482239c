/*
 * Scales the light's range by how far it now is from ScaleTarget, compared with the distance at
 * Start.
 */
using UnityEngine;

[RequireComponent (typeof(Light))]
public class LightRangeScale : MonoBehaviour {

	public GameObject ScaleTarget;
	private float ScaleValue;
	private float RuntimeDistValue;
	private float OrigDistValue;
	
	private float CurrentLightRange;
	
	// Use this for initialization
	void Start () 
	{
		if(ScaleTarget!=null)	{
			OrigDistValue = Vector3.Distance(transform.position, ScaleTarget.transform.position);
			CurrentLightRange = light.range;
		}	else	{
			Debug.Log("No light scale target defined");
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(ScaleTarget!=null)	{
			RuntimeDistValue = Vector3.Distance(transform.position, ScaleTarget.transform.position);
			// Example: start distance 2, now 3, ratio 1.5, so a range of 10 becomes 15.
			// CurrentLightRange keeps the Start value, so scaling never compounds.
			ScaleValue = RuntimeDistValue/OrigDistValue;

			light.range = (CurrentLightRange * ScaleValue);
		}
	}
}
