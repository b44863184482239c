using UnityEngine;

/// <summary>
/// A one-finger drag anywhere on screen rotates this object. No raycast is made. Each flag maps
/// horizontal or vertical motion onto a rotation axis.
/// </summary>
public class TouchRotate : MonoBehaviour {

public bool XforX = false;
public bool XforY = false;
public bool XforZ = false;

public bool YforX = false;
public bool YforY = false;
public bool YforZ = false;

public bool InvertX = false;
public bool InvertY = false;

public bool UseWorldCoord = false;

private float SpinX = 0;
private float SpinY = 0;
private float SpinZ = 0;

private float Scale = 0;

private float TouchX = 0;
private float TouchY = 0;

private bool bQCarActive = false;
private GameObject objQCar;

// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	// Set Scale to sense finger movement math
		float resMin = Mathf.Min(Screen.width,Screen.height);
		
		// Normalises to a 768-pixel short side: 1536 gives 0.5, 384 gives 2.
		Scale = (768/ resMin);
	
	// Check if QCAR is active
	if (objQCar == null)
		{
		objQCar = GameObject.Find("ARCamera");
		bQCarActive = false;
		}
	else
		{
		bQCarActive = objQCar.active;
		}
	
	if (Input.touchCount == 1 && bQCarActive == true )
		{
		Touch myTouch = Input.GetTouch(0);
		
		// Check for Move
		  if (myTouch.phase == TouchPhase.Moved)
      		{
			
			// Assigns New Movement Value
			if (InvertX)
				{TouchX = -myTouch.deltaPosition.x * Scale;}
			else
				{TouchX = myTouch.deltaPosition.x * Scale;}
			
			if (InvertY)
				{TouchY = -myTouch.deltaPosition.y * Scale;}
			else
				{TouchY = myTouch.deltaPosition.y * Scale;}
			
			// Assigns Movement Relationships
			
			SpinX = 0;
			SpinY = 0;
			SpinZ = 0;
			
			if (XforX)
				{SpinX = TouchX * Time.deltaTime*7;}
			if (XforY)
				{SpinY = TouchX * Time.deltaTime*7;}
			if (XforZ)
				{SpinZ = TouchX * Time.deltaTime*7;}
			
			// Vertical mappings are assigned after horizontal ones, so when both target an axis,
			// vertical motion wins.
			if (YforX)
				{SpinX = TouchY * Time.deltaTime*7;}
			if (YforY)
				{SpinY = TouchY * Time.deltaTime*7;}
			if (YforZ)
				{SpinZ = TouchY * Time.deltaTime*7;}
			
			// Rotates based on world coordinates or local
			if (UseWorldCoord == true)
				{transform.Rotate(SpinX,SpinY,SpinZ,Space.World);}
			else
				{transform.Rotate(SpinX,SpinY,SpinZ,Space.Self);}
			}
		
		}

	}
}
