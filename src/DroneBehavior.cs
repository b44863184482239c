using UnityEngine;

/// <summary>
/// Flies at a target and shoots on a timer. Whenever it destroys itself (too far away, or the game
/// goes to Pre or Post) it decrements GameController.DroneCount, keeping that count in step.
/// </summary>
public class DroneBehavior : MonoBehaviour
{
	public GameObject droneBullet;
	public float maxDistanceFromTarget = 175f;
	public float speed = 40f;
	public float shootInterval = 2f;

	float difficulty = 1f;
	float shootTimer = 0f;
	Rigidbody thisRigidbody;
	Transform droneTargetPoint;
	GameObject thisGameObject;
	bool registerOnce = false;

	void Start()
	{
		thisRigidbody = rigidbody;
		thisGameObject = gameObject;
		
		if(!registerOnce)
		{
			GameController.GameplayStateChanged += GameStateChanged;
			registerOnce = true;
		}
	}
	
	void GameStateChanged(GameState newState)
	{
		if(newState == GameState.Pre || newState == GameState.Post)
		{
			GameController.DroneCount--;
			if(thisGameObject != null)
				Destroy(thisGameObject);
		}
	}

	void Update()
	{	
		// Don't run when the game is paused.
		if(GameController.GameplayState != GameState.Pause)
		{
			if(droneTargetPoint != null)
				Move();

			Shoot();
		}
	}
	
	void OnDestroy()
	{
		GameController.GameplayStateChanged -= GameStateChanged;
	}
	
	// Identify the thing that will be attacked. Example: The player's controlled object
	public void SetTarget(Transform target)
	{
		droneTargetPoint = target;
	}
	
	// Defines the 'difficulty' of the drone, which is essentially speed and how often it shoots
	public void SetDifficulty(float newDifficulty)
	{
		difficulty = newDifficulty;
		
		// Scales the current values, so repeated calls compound. Difficulty 2 applied twice gives
		// speed 160 and interval 0.5. Difficulty 0 makes the interval infinite, so the drone never
		// shoots.
		speed *= difficulty;
		shootInterval /= difficulty;
	}

	void Move()
	{
		// Always look at the target
		transform.LookAt(droneTargetPoint.position);
		
		// Get the distance between the drone and the target
		float distance = Vector3.Distance(droneTargetPoint.position, transform.position);
		
		// Keep drone moving towards target until the drone is within shooting range
		if(distance > 28)
			transform.Translate(Vector3.forward * Time.deltaTime * speed);
		
		// The drone will eventually slow to a stop. This is just time + drag (see physics in inspector)
		float velocityX = 0f;
		float velocityZ = 0f;
		if(thisRigidbody.velocity.x != 0)
			velocityX = Mathf.Lerp(thisRigidbody.velocity.x, 0f, Time.deltaTime);
		if(thisRigidbody.velocity.z != 0)
			velocityZ = Mathf.Lerp(thisRigidbody.velocity.z, 0f, Time.deltaTime);
		// Vertical velocity is always zeroed. Each frame, x and z lose a deltaTime fraction, e.g.
		// 2% at 0.02 s.
		gameObject.rigidbody.velocity = new Vector3(velocityX, 0f, velocityZ);
		
		// the drone is useless if it can't reach the players target
		if(distance > maxDistanceFromTarget && thisGameObject != null)
		{
			GameController.DroneCount--;
			Destroy(thisGameObject);
		}
	}
	
	void Shoot()
	{
		// Spawn the drone bullets every shootInterval
		shootTimer += Time.deltaTime;
		if(shootTimer >= shootInterval)
		{
			shootTimer = 0f;
			// The bullet gets the drone's difficulty, so its speed and damage scale too.
			GameObject newDroneBullet = Instantiate(droneBullet, transform.position, transform.rotation) as GameObject;
			DroneBulletBehavior behavior = newDroneBullet.GetComponent<DroneBulletBehavior>();
			if(behavior != null)
				behavior.SetDifficulty(difficulty);
			// Parented to the drone's parent, not the drone, so it outlives the drone.
			newDroneBullet.transform.parent = transform.parent;
		}		
	}
	
}
