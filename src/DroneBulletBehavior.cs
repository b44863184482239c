using UnityEngine;

public class DroneBulletBehavior : MonoBehaviour
{
	public float speed = 50f;
	public float damage = 1f;
	public float maxLifetime = 10f;
	
	float lifetimeTimer = 0f;
	GameObject thisGameObject;
	bool registerOnce = false;

	// Use this for initialization
	void Start ()
	{
		if(!registerOnce)
		{
			GameController.GameplayStateChanged += GameStateChanged;
			registerOnce = true;
		}
		
		thisGameObject = gameObject;
	}
	
	// change the drone bullets damage and speed based on the difficulty defined by drone 
	public void SetDifficulty(float difficulty)
	{
		// Both values scale by the same factor: difficulty 2 gives speed 100 and damage 2.
		speed *= difficulty;
		damage *= difficulty;
	}
	
	// if the game is in a garbage state, get rid of all the bullets before they collide with anything
	// fix swap seat NREs
	void GameStateChanged(GameState newState)
	{
		// Any state other than Running or Pause removes the bullet.
		if(newState != GameState.Running && newState != GameState.Pause)
		{
			if(thisGameObject != null)
				Destroy(gameObject);
		}
	}
	
	void OnDestroy()
	{
		GameController.GameplayStateChanged -= GameStateChanged;
	}
	
	void Update ()
	{
		// Don't run this if the game is paused
		if(GameController.GameplayState != GameState.Pause)
		{
			//Don't go forever - destroy after maxLifetime
			transform.Translate(Vector3.forward * Time.deltaTime * speed);	
			// Lifetime counts only unpaused time.
			lifetimeTimer += Time.deltaTime;
			if(lifetimeTimer >= maxLifetime)
				Destroy (gameObject);
		}
	}
	
	void OnTriggerEnter(Collider hit)
	{
		// if the player gets hit, do damage to the player
		if(hit.gameObject.tag == "DroneTargetPoint")
		{
			GameController thisGameController = GameObject.FindObjectOfType(typeof(GameController)) as GameController;
			thisGameController.GetDamage(damage);
			if(thisGameObject != null)
				Destroy(thisGameObject);
		}
	}
}
