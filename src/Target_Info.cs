using UnityEngine;

/// <summary>
/// Holds only a URL and offer text for a target.
/// </summary>
public class Target_Info : MonoBehaviour {

	public string URL;
	public string OfferText;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
