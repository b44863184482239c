using UnityEngine;

/// <summary>
/// Tapping this object flips the enabled flag of the component named NameComponent on
/// ObjWithComponent.
/// </summary>
public class ToggleComponent : MonoBehaviour {
	public GameObject ObjWithComponent;
	public string NameComponent;
	public float DebounceTime = 0;
	private Ray ray;
	private RaycastHit hit;
	private float ElapsedTime = 0;
	private bool Touched = false;
	private bool bQCarActive = false;
	private GameObject objQCar;
	 
	// Use this for initialization
	// Detect Screen Raycast Touch
	void Start () {
	}

	
	void OnEnable()
        {
        ElapsedTime = 0;               
        }
    
	// Update is called once per frame
	void Update () {
	
	
	// The debounce timer runs only after a toggle has happened.
	if (Touched && ElapsedTime < DebounceTime)
		{
		ElapsedTime = ElapsedTime  + Time.deltaTime;
		}
	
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
	
	// There is no touch-phase check. Touched is what stops a held finger from toggling again on
	// every frame.
	if(Input.touchCount == 1 && Touched == false && bQCarActive == true)
        {
         ray = Camera.main.ScreenPointToRay( new Vector3(Input.GetTouch(0).position.x,Input.GetTouch(0).position.y,0) );
         
         
         if ( Physics.Raycast( ray, out hit, 1000.0f ) )
                {
				Debug.Log (" Name: "+hit.transform.name );
			
			
            if ( hit.transform== this.gameObject.transform) // You touched a gameobject        
                {
				// Touching a Toggle Switch
					Touched = true;
					ElapsedTime = 0;
				
				if (ObjWithComponent != null)
					{
					// NameComponent must name a Behaviour on ObjWithComponent, since the lookup is
					// by type name string and the result is cast.
					bool CurrState = ((Behaviour)ObjWithComponent.GetComponent(NameComponent)).enabled;
					Debug.Log("Current State = " + CurrState);
					((Behaviour)ObjWithComponent.GetComponent(NameComponent)).enabled = !CurrState;
					}
				
				}
			}
        
           }
		   
		// Reset the Touched after the debounce time
		if (Input.touchCount==0 && ElapsedTime >= DebounceTime)
			{
			// Re-arming needs both all fingers lifted and DebounceTime passed. With 0.5, a tap
			// less than half a second after a toggle is ignored.
			Touched = false;
			}
		   
	}
}
