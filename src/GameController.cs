/*
 * Runs a touch-driven turret shooting round around a static gameplay state that moves between Pre,
 * Running, Pause and Post. A change that neither enters nor leaves Pause raises
 * GameplayStateChanged, which Awake binds to UpdateState to reset values and switch screens. While
 * Running, Update calls GameIsOn each frame, which reads the first touch, may spawn a drone,
 * shoots along the screen centre, updates health, records the high score and raises difficulty. In
 * every other state, Update instead hit-tests touches against the menu buttons. The high score
 * persists through PlayerPrefs.
 */
using UnityEngine;
 
public class GameController : MonoBehaviour
{
	
	private int score;
	private int highScore;
	
	public static int DroneCount;
	public GameObject turret;
	public Transform turretDroneTarget;
	public GameObject turretExplosion;
	
	public GameObject reticle;
	public Renderer reticleHighlight;
	public GameObject dronePrefab;
	
	public ParticleSystem damageParticleSystem;
	public GameObject bulletPing;
	public GameObject damageAlert;
	public AudioClip turretHit;
	public GameObject explosion;
	public AudioClip explosionSound;
	
	public Transform healthBar;
	public GameObject healthBarColorize;
	
	public GameObject orthoMenuCamera;
	
	public GameObject startScreen;
	public TextMesh startScreenHighScore;
	
	public GameObject runningScreen;
	public TextMesh runningScreenScore;
	public TextMesh runningScreenHighScore;
	
	public GameObject pauseScreen;
	public TextMesh pauseScreenScore;
	public TextMesh pauseScreenHighScore;
	
	public GameObject endScreen;
	public TextMesh endScreenScore;
	public TextMesh endScreenHighScore;
	
	public float playerShootRate = 0.2f;
	
	private Vector2 pointToFollow;
	private bool shouldShoot;
	
	private float difficultyTimer;
	
	private float shootTimer;
	private float timeLastDamaged;
	
	public float difficulty = 1.00f;
	public float difficultyRampTime = 5.00f;
	public float difficultyRampAmount = 0.10f;
	
	public int maxNumberOfDrones = 15;
	
	public float healthPercent = 100;
	
	public float warningHealthPercent = 25;
	
	public string buttonWebAddress = "http://www.arstudio.example";
	
	private Vector3 endScreenStartPos;
	
	Transform thisTransform;
	
	private readonly string playerPrefsHighScoreKey = "highScore";
	
	public Animation reticleAnimation;
	public AudioSource gameAudio;
	public AudioSource reticleAudio;
	
	private bool registerOnce;
	
	/// <summary>
	/// Static, so the state is shared through the static property and starts at Pre.
	/// </summary>
	private static GameState gameplayState = GameState.Pre;
	[HideInInspector]
	public static GameState GameplayState {
		get { return gameplayState; }
		
		// Entering Pause or leaving it skips the event, so UpdateState neither resets the round on
		// pause nor on resume; in those cases the menus are set by RaycastForButtons and OnEnable.
		protected set {
			// Do not change gameplay mode when we are going into pause. 
			// We return back to the previous state when we restart
			if (gameplayState != GameState.Pause && value != GameState.Pause)
				GameplayStateChanged(value);
			// The field is written after the event fires, so handlers still read the previous
			// state from GameplayState.
			gameplayState = value;
		}
	}
	[HideInInspector]
	public int Score {
		get { return score; }
		
		// Every write pushes the value into the running, pause and end screen labels, so those
		// TextMesh fields must be assigned before Score is set.
		protected set {
			score = value;
			runningScreenScore.text = Score.ToString();
			pauseScreenScore.text = Score.ToString();
			endScreenScore.text = Score.ToString();
		}
	}
	[HideInInspector]
	public int HighScore {
		get { return highScore; }
		
		protected set {
			// Only a larger value is kept, so GameIsOn can assign Score every frame without
			// lowering the best; each new best updates all four labels and is written to
			// PlayerPrefs under the key Awake reads.
			if (value > highScore) {
				highScore = value;
				startScreenHighScore.text = HighScore.ToString();
				runningScreenHighScore.text = HighScore.ToString();
				pauseScreenHighScore.text = HighScore.ToString();
				endScreenHighScore.text = HighScore.ToString();
				PlayerPrefs.SetInt(playerPrefsHighScoreKey, highScore);
			}
		}
	}
	
	void Awake() {
		// Going through the setter fills the labels; since highScore starts at 0, a stored value
		// of 0 leaves the labels untouched.
		HighScore = PlayerPrefs.GetInt(playerPrefsHighScoreKey, 0);
		
		// Plain assignment to the event inside its class replaces any handler bound before this
		// Awake.
		GameController.GameplayStateChanged = UpdateState;
		
		thisTransform = transform;
		reticleAnimation = reticle.animation;
		reticleAudio = reticle.audio;
		gameAudio = audio;
		
		// The starting position is saved so Restart can put the end screen back for each round.
		endScreenStartPos = endScreen.transform.position;
	}
	
	/// <summary>
	/// Pre and Post call Restart to reset health, difficulty and timers, while Running only zeroes
	/// the score, so play starts from the values the last reset left. No Pause case is needed
	/// because the setter never raises the event for Pause.
	/// </summary>
	private void UpdateState(GameState newState) {
		switch (newState) {
		case GameState.Pre:
			Restart();
			Score = 0;
			break;
		case GameState.Running:
			Score = 0;
			break;
		case GameState.Post:
			Restart();
			endScreen.animation.Play();
			shouldShoot = false;				
			if (gameAudio.isPlaying)
				gameAudio.Stop();
			break;
		}
		
		SetMenus(newState);
	}
	
	private void Restart() {
		difficulty = 1.00f;
		healthPercent = 100;
		timeLastDamaged = 0;
		shootTimer = 0;
		shouldShoot = false;
		// Zero emission plus Clear removes smoke left from the previous round; DamageUpdate raises
		// the rate again below 80% health.
		damageParticleSystem.emissionRate = 0;
		damageParticleSystem.Clear();
		endScreen.transform.position = endScreenStartPos;
	}
	
	/// <summary>
	/// Each screen is active only for its own state and the reticle only while Running; each
	/// reference is checked so unassigned objects are skipped. The damage alert is always switched
	/// off here and DamageUpdate turns it back on.
	/// </summary>
	private void SetMenus(GameState state) {
		Debug.Log("SetMenus");
		if (startScreen)
			startScreen.SetActiveRecursively(state == GameState.Pre);
		if (runningScreen)
			runningScreen.SetActiveRecursively(state == GameState.Running);
		if (reticle)
			reticle.SetActiveRecursively(state == GameState.Running);
		if (pauseScreen)
			pauseScreen.SetActiveRecursively(state == GameState.Pause);
		if (endScreen)
			endScreen.SetActiveRecursively(state == GameState.Post);
		if (turretExplosion)
			turretExplosion.active = (state == GameState.Post);
		
		if (damageAlert)
			damageAlert.active = false;
		if (damageParticleSystem)
			damageParticleSystem.active = (state == GameState.Running);
	}
	
	void OnDisable() {
		// Disabling mid-round moves to Pause, which the setter does not announce, so the round's
		// values are kept for resuming.
		if (GameplayState == GameState.Running) {
			GameplayState = GameState.Pause;
		}
	}
	
	void OnEnable () {
		Debug.Log("OnEnable");
		SetMenus(GameplayState);
	}
	
	void Update () {
		if (GameplayState == GameState.Running) {
			GameIsOn();
		}else {
			RaycastForButtons();
		}
	}
	
	void GameIsOn() {
		// audio is the same component cached as gameAudio in Awake; UpdateState stops it on Post
		// and this restarts it while Running.
		if (!audio.isPlaying)audio.Play();
		
		TouchTracker();
		RollForDrones();
		Shoot();
		DamageUpdate();
		
		HighScore = Score;
		
		Difficulty();
	}
	
	/// <summary>
	/// With the defaults, difficulty rises by 0.10 every 5 seconds of Running time, so after 20
	/// seconds it is 1.40. Restart does not reset difficultyTimer, so a partial interval carries
	/// into the next round, and any overshoot past the ramp time is dropped when the timer is
	/// zeroed.
	/// </summary>
	void Difficulty() {
		difficultyTimer += Time.deltaTime;
		if(difficultyTimer >=difficultyRampTime)
		{
			difficultyTimer = 0;
			difficulty += difficultyRampAmount;
		}
	}
	
	void RaycastForButtons() {
		if (Input.touchCount > 0) { // only raycast when there's a touch on the screen
			RaycastHit hit;
			// Buttons are hit-tested from orthoMenuCamera rather than Camera.main, using the first
			// touch only.
			Ray rayHit = orthoMenuCamera.camera.ScreenPointToRay(new Vector3(Input.GetTouch(0).position.x,Input.GetTouch(0).position.y,0));
			
			if (Physics.Raycast(rayHit, out hit, Mathf.Infinity)) {
				if (hit.collider.gameObject.tag == "PlayButton") {
					// Resuming from Pause is not announced by the setter, so the menus are
					// switched here; from Pre or Post the event fires and its handler calls
					// SetMenus.
					if (GameplayState == GameState.Pause) {
						SetMenus(GameState.Running);
					}
					GameplayState = GameState.Running;
				}else if (hit.collider.gameObject.tag == "WebButton") {
					GaldarixUtils.OpenURL(buttonWebAddress, null);
				}
			}
		}
	}
	
	void DamageUpdate() {
		timeLastDamaged += Time.deltaTime;
		
		// Healing happens only after more than 4 seconds without damage, and the timer then
		// resets, so there is one heal step per 4-second interval. The step's fraction is
		// deltaTime times the missing share: at 50% health and 0.02 s per frame it is 0.02 * 0.5 =
		// 0.01, giving 50.5.
		if (timeLastDamaged > 4 && healthPercent <100) {
			timeLastDamaged = 0;
			healthPercent = Mathf.Lerp(healthPercent, 100, Time.deltaTime * Mathf.Abs((healthPercent - 100)*.01f));  
		}
		
		// The x scale is the health value itself, 0 to 100, while y and z stay at 100.
		healthBar.localScale = new Vector3(healthPercent, 100,100);
		// The colour runs from green (0,1,0) at full health to red (1,0,0) at zero; at 25 it is
		// (0.75, 0.25, 0).
		Color healthColor = new Color(Mathf.Abs(healthPercent-100)*.01f, healthPercent/100, 0);
		healthBarColorize.renderer.material.color = healthColor;
		
		if (healthPercent < 80 && damageParticleSystem) {
			// Below 80% the emission rate equals the missing health, so 60% health gives 40; at
			// 80% or above the rate keeps its last value until Restart.
			damageParticleSystem.emissionRate = 100 - healthPercent;
		}
		
		damageAlert.active = healthPercent < warningHealthPercent;
		
		// GetDamage clamps health at 0, so this check ends the round; the Post handler's Restart
		// refills health.
		if (healthPercent <= 0) {
			GameplayState = GameState.Post;
		}
	}
	
	void TouchTracker () {
		
		if (Input.touchCount > 0) { // Only listen to the first touch
			
			Touch touch = Input.GetTouch (0);
			
			// Only Began and Ended change the flag, so a held or moving touch keeps shooting until
			// it lifts.
			if (touch.phase == TouchPhase.Began) {
				shouldShoot = true;
			}
			
			// Touch is lifted
			if (touch.phase == TouchPhase.Ended) {
				shouldShoot = false;
			}
		}
		
	} // End TouchTracker()
	
	void RollForDrones() {
		
		// Integer Random.Range excludes its maximum, so the side is 1 to 4 and the roll 0 to 15,
		// giving a 1 in 16 chance of a spawn per frame below the cap.
		if (DroneCount < maxNumberOfDrones ) {
			
			int randomLocation = Random.Range(1,5);
			int droneRoll = Random.Range(0,16);
			
			if (droneRoll == 10) {
				float randomX = 0;
				float randomZ = 0;
				
				switch(randomLocation)
        			{
            				case 1:
						randomX = Random.Range(-75, 75);
						randomZ = Random.Range(90, 110);
                			break;
					case 2:
						randomX = Random.Range(90, 110);
						randomZ = Random.Range(-120 , 120);
					break;
					case 3:
             					randomX = Random.Range(-75, 75);
						randomZ = Random.Range(-90, -110);
                			break;
					case 4:
						randomX = Random.Range(-90, -110);
		            		randomZ = Random.Range(-120 , 120);
                			break;
				}
				
				MakeDrone(randomX, randomZ);
				
			}else {
				// On frames without a spawn, the count is resynced from the live DroneBehavior
				// objects, so drones that disappear without being shot free their spawn slots.
				DroneCount = FindObjectsOfType(typeof(DroneBehavior)).Length;
			}
		}	
	}
	
	/// <summary>
	/// Resets the heal timer so healing waits another 4 seconds, and clamps health at 0.
	/// </summary>
	public void GetDamage(float damage) {
		healthPercent -= damage;
		timeLastDamaged = 0;
		if (healthPercent < 0)healthPercent = 0;
		audio.PlayOneShot(turretHit);
	}
	
	void MakeDrone(float randomX, float randomZ) {
		// Drones spawn at height 8, turned 180 degrees about y.
		Vector3 randomSpawn = new Vector3( randomX, 8, randomZ);
             	Quaternion lookFlat = Quaternion.identity;
	        lookFlat.eulerAngles = new Vector3(0,180,0);
		
		GameObject drone = Instantiate(dronePrefab, randomSpawn, lookFlat) as GameObject;
		DroneBehavior droneBehavior = drone.GetComponent<DroneBehavior>();
			if(droneBehavior != null){
				droneBehavior.SetDifficulty(difficulty);
				droneBehavior.SetTarget (turretDroneTarget);
			}
		// Parenting under runningScreen makes SetMenus switch the drones off with that screen when
		// leaving Running.
		drone.transform.parent = runningScreen.transform;
		DroneCount ++;
	}
	
	/// <summary>
	/// Only a shot drone plays the explosion, adds 100 points and decrements DroneCount. Destroy
	/// takes effect at the end of the frame, so the drone's position is still readable afterwards.
	/// </summary>
	void DestroyDrone(GameObject whichDrone, bool wasShot) {
		if (whichDrone != null) {
			Destroy(whichDrone);
			if (wasShot) {
				audio.PlayOneShot(explosionSound);
				GameObject explosionFX = Instantiate(explosion, whichDrone.transform.position, Quaternion.identity) as GameObject;
				explosionFX.transform.parent = thisTransform;
				Score += 100;
				DroneCount --;
			}
		}
	}
	
	/// <summary>
	/// Shots always aim along the screen centre through Camera.main, not at the touch. A drone hit
	/// is destroyed on any frame without waiting for the rate, while ground hits spawn a ping at
	/// most once per playerShootRate seconds, 0.2 by default.
	/// </summary>
	void Shoot() {
		shootTimer += Time.deltaTime;
		if (shouldShoot) {
			reticleHighlight.enabled = true;
			if(!reticle.audio.isPlaying)reticle.audio.Play();
			if (!reticle.animation.isPlaying)reticle.animation.Play();
			
			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width * .5f, Screen.height * .5f, 0));
			
			if (Physics.Raycast(ray,out hit, Mathf.Infinity)) {
				if (hit.collider.gameObject.tag == "Drone") {
					DestroyDrone(hit.collider.gameObject, true);
				}else if (hit.collider.gameObject.tag == "Ground" && shootTimer >= playerShootRate) {
					GameObject bullet = Instantiate(bulletPing, hit.point, Quaternion.identity) as GameObject;
					bullet.transform.parent = thisTransform;
					shootTimer = 0;
				}
			}
		}else {
			if(reticle.audio.isPlaying)reticle.audio.Stop();
			if (reticle.animation.isPlaying)reticle.animation.Stop();
			reticleHighlight.enabled = false;
		}
	}
        
	public delegate void ChangedGameplayState(GameState newState);
	// To bind to this event, use GameController.GameplayStateChanged += YourEventHandler, where YourEventHandler is a method
    	// with the same signature as this delegate
	[HideInInspector]
	public static event ChangedGameplayState GameplayStateChanged;
}
