/*
 * Builds the drone game, the clock switcher, the athlete viewer and the product explorer scenes in
 * code, then drives each one frame by frame with taps and injected touches. Each scene helper
 * creates inactive objects through Make, wires the component fields, and activates the object
 * last. It then returns the component under test. Tests advance with Step, Tap or StepUntil and
 * check which objects are active, the text, the transforms, the shared game state and the URLs the
 * app opened. Between tests the base class resets static state such as
 * GameController.GameplayState and TimeManager.time.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ExperienceTests : EngineTest
{
	/// <summary>
	/// Unlike Make, the object stays active, so each component is live as soon as it is added; used
	/// for scene parts that the component under test only references or finds by tag.
	/// </summary>
	static GameObject Obj(string name, params Type[] types)
	{
		GameObject go = new GameObject(name);
		foreach (Type t in types) go.AddComponent(t);
		return go;
	}

	static GameObject Spawn(GameObject prefab, float x, float y, float z) => (GameObject)UnityEngine.Object.Instantiate(prefab, new Vector3(x, y, z), Quaternion.identity);

	/// <summary>
	/// The menu camera sits at y -1000 with the play button 5 units in front of it along z, so a
	/// tap at the screen centre (400, 240 on the 800x480 screen) through that camera lands on the
	/// button.
	/// </summary>
	static GameController Game(int max)
	{
		GameObject ui = Obj("MenuCamera", typeof(Camera));
		ui.transform.position = new Vector3(0, -1000, 0);
		GameObject play = Obj("Play", typeof(BoxCollider));
		play.tag = "PlayButton";
		play.transform.position = new Vector3(0, -1000, 5);
		Obj("MainCamera", typeof(Camera)).tag = "MainCamera";
		GameObject prefabs = Make("Prefabs");
		GameObject bullet = Child(prefabs, "Bullet", typeof(BoxCollider), typeof(DroneBulletBehavior));
		// The bullet's collider is a trigger, so a bullet moved onto the turret in
		// BulletsOnTheTurretDamageItAndEndTheGame is detected without a physics push.
		bullet.collider.isTrigger = true;
		GameObject drone = Child(prefabs, "Drone", typeof(Rigidbody), typeof(BoxCollider), typeof(DroneBehavior));
		drone.tag = "Drone";
		drone.GetComponent<DroneBehavior>().droneBullet = bullet;
		GameObject go = Make("Game", typeof(AudioSource), typeof(GameController));
		GameController g = go.GetComponent<GameController>();
		g.maxNumberOfDrones = max;
		g.orthoMenuCamera = ui;
		g.dronePrefab = drone;
		g.bulletPing = Child(prefabs, "Ping");
		g.explosion = Child(prefabs, "Boom");
		g.reticle = Obj("Reticle", typeof(Animation), typeof(AudioSource));
		g.reticleHighlight = Obj("Highlight", typeof(MeshRenderer)).renderer;
		g.damageParticleSystem = Obj("Smoke", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		g.damageAlert = Obj("Alert");
		g.healthBar = Obj("Bar").transform;
		g.healthBarColorize = Obj("BarColour", typeof(MeshRenderer));
		g.startScreen = Obj("Start");
		g.runningScreen = Obj("Running");
		g.pauseScreen = Obj("Paused");
		g.endScreen = Obj("End", typeof(Animation));
		// Every public TextMesh field of GameController gets its own object named after the field,
		// so texts such as runningScreenScore and endScreenHighScore exist without naming each one
		// here.
		foreach (var f in typeof(GameController).GetFields().Where(f => f.FieldType == typeof(TextMesh)))
			f.SetValue(g, Obj(f.Name, typeof(TextMesh)).GetComponent<TextMesh>());
		// Activated only after every field is set, as a loaded scene would be.
		go.active = true;
		return g;
	}

	// drone game
	[Fact]
	public void PlayStartsTheGameAndDronesStopAtTheMaximum()
	{
		GameController g = Game(2);
		Step();
		Assert.True(g.startScreen.activeInHierarchy);
		Assert.False(g.runningScreen.activeInHierarchy);
		Tap(400, 240);
		Assert.Equal(GameState.Running, GameController.GameplayState);
		Assert.False(g.startScreen.activeInHierarchy);
		Assert.True(g.runningScreen.activeInHierarchy && g.reticle.activeInHierarchy);
		// 900 frames give the spawner time to reach the maximum of 2; both the live DroneBehavior
		// count and the static DroneCount must stop there.
		Step(900);
		Assert.Equal(2, UnityEngine.Object.FindObjectsOfType(typeof(DroneBehavior)).Length);
		Assert.Equal(2, GameController.DroneCount);
	}

	[Fact]
	public void AShotDroneScoresAndPauseThenPlayKeepsTheScore()
	{
		// A maximum of 0 keeps the spawner idle, so the only drone is the one placed by hand at
		// (0, 0, 10) in front of the main camera.
		GameController g = Game(0);
		Tap(400, 240);
		Step();
		GameObject drone = Spawn(g.dronePrefab, 0, 0, 10);
		EngineHost.Touches.Add(new Touch { phase = TouchPhase.Began, position = new Vector2(100, 100) });
		Step();
		// Unity's bool conversion of a destroyed object is false, so this checks that the shot
		// destroyed the drone.
		Assert.False(drone);
		Assert.True(g.reticleHighlight.enabled);
		// One kill is worth 100, and the same value appears in the running score, the end screen
		// high score and the "highScore" pref.
		Assert.Equal("100", g.runningScreenScore.text);
		Assert.Equal("100", g.endScreenHighScore.text);
		Assert.Equal(100, PlayerPrefs.GetInt("highScore"));
		EngineHost.Touches.Clear();
		// Disabling the controller is what moves the state to Pause; re-enabling it shows the
		// pause screen until a tap on play resumes with the score kept.
		g.enabled = false;
		Assert.Equal(GameState.Pause, GameController.GameplayState);
		g.enabled = true;
		Assert.True(g.pauseScreen.activeInHierarchy);
		Tap(400, 240);
		Assert.Equal(GameState.Running, GameController.GameplayState);
		Assert.Equal("100", g.runningScreenScore.text);
		Assert.True(g.runningScreen.activeInHierarchy);
		Assert.False(g.pauseScreen.activeInHierarchy);
	}

	[Fact]
	public void BulletsOnTheTurretDamageItAndEndTheGame()
	{
		GameController g = Game(0);
		// The turret is found through its "DroneTargetPoint" tag; at y 50 it lies between the
		// drone at 100 and the spawned bullets at 300.
		GameObject turret = Obj("Turret", typeof(BoxCollider));
		turret.tag = "DroneTargetPoint";
		turret.transform.position = new Vector3(0, 50, 0);
		Tap(400, 240);
		GameObject bulletPrefab = g.dronePrefab.GetComponent<DroneBehavior>().droneBullet;
		GameObject drone = Spawn(g.dronePrefab, 0, 100, 0), stray = Spawn(bulletPrefab, 0, 200, 0);
		// Spawns an 80-damage bullet and lets one frame pass. It then teleports the bullet onto
		// the turret so the trigger fires on the next frame, and returns the bullet so the caller
		// can check it was destroyed.
		GameObject Hit()
		{
			GameObject b = Spawn(bulletPrefab, 0, 300, 0);
			b.GetComponent<DroneBulletBehavior>().damage = 80;
			Step();
			b.transform.position = turret.transform.position;
			Step();
			return b;
		}
		Assert.False(Hit());
		// After one 80-damage hit the expected readings are healthPercent 20, a health bar x scale
		// of 20, a red channel of 0.8 and an emission rate of 80.
		Assert.Equal(20, g.healthPercent, 3);
		Assert.True(g.damageAlert.activeInHierarchy);
		Assert.Equal(20, g.healthBar.localScale.x, 3);
		Assert.Equal(0.8f, g.healthBarColorize.renderer.material.color.r, 3);
		Assert.Equal(80, g.damageParticleSystem.emissionRate, 3);
		// A second 80-damage hit ends the game. The Post state shows the end screen and clears
		// both the drone and the stray bullet that was never fired at anything.
		Hit();
		Assert.Equal(GameState.Post, GameController.GameplayState);
		Assert.True(g.endScreen.activeInHierarchy);
		Assert.False(g.runningScreen.activeInHierarchy);
		Assert.Equal(100, g.healthPercent);
		Assert.False(drone);
		Assert.False(stray);
	}

	/// <summary>
	/// The four clocks start with whichClock set to first. The button sits 5 units in front of the
	/// main camera at the origin, so a centre tap hits it; the extra Step lets the components start
	/// before the test looks at them.
	/// </summary>
	static ClockManager2 Clock(int first = 0)
	{
		Obj("Camera", typeof(Camera)).tag = "MainCamera";
		GameObject fx = Obj("Transition", typeof(MeshRenderer), typeof(AudioSource), typeof(TransitionScript2));
		GameObject go = Make("Clocks", typeof(ClockManager2));
		ClockManager2 m = go.GetComponent<ClockManager2>();
		m.Transition = fx.GetComponent<TransitionScript2>();
		m.effectsLightsParent = Make("Lights");
		m.clockArray = Enumerable.Range(0, 4).Select(i => new GameObject("Clock" + i)).ToArray();
		m.whichClock = first;
		go.active = true;
		GameObject button = Make("Button", typeof(BoxCollider), typeof(ButtonChangeClock2));
		button.transform.position = new Vector3(0, 0, 5);
		button.GetComponent<ButtonChangeClock2>().pointerToClockManager = m;
		button.active = true;
		Step();
		return m;
	}

	/// <summary>
	/// Gives one character per clock, "1" when active; for example "0100" means only the second
	/// clock is showing.
	/// </summary>
	static string Shown(ClockManager2 m) => string.Concat(m.clockArray.Select(c => c.activeInHierarchy ? "1" : "0"));

	// clock
	[Fact]
	public void TappingTheButtonSwitchesTheClockBehindTheTransition()
	{
		ClockManager2 m = Clock();
		Renderer fx = m.Transition.renderer;
		Assert.Equal("1000", Shown(m));
		Assert.False(fx.enabled);
		// The tap turns on the transition's renderer and the effect lights. For the first 15
		// frames the old clock stays visible; by frame 30 the new one shows, so the switch happens
		// while the transition covers it.
		Tap(400, 240);
		Assert.True(fx.enabled);
		Assert.True(m.effectsLightsParent.activeInHierarchy);
		Step(15);
		Assert.Equal("1000", Shown(m));
		Assert.False(fx.enabled);
		Assert.Equal(Vector3.one, fx.transform.localScale);
		Step(15);
		Assert.Equal("0100", Shown(m));
		// A touch that begins on the button and moves for 20 frames before release still advances,
		// this time to the third clock.
		EngineHost.Touches.Add(new Touch { position = new Vector2(400, 240), phase = TouchPhase.Began });
		Step();
		EngineHost.Touches[0] = new Touch { position = new Vector2(400, 240), phase = TouchPhase.Moved };
		Step(20);
		EngineHost.Touches.Clear();
		Step(30);
		Assert.Equal("0010", Shown(m));
	}

	[Fact]
	public void ClockSelectionStartsInRangeAndWrapsAfterTheLast()
	{
		// A start index of 7 is past the four clocks, yet the first clock shows. Four taps then
		// step through the rest and wrap back to "1000".
		ClockManager2 m = Clock(7);
		Assert.Equal("1000", Shown(m));
		foreach (string shown in new[] { "0100", "0010", "0001", "1000" })
		{
			Tap(400, 240);
			Step(30);
			Assert.Equal(shown, Shown(m));
		}
	}

	[Fact]
	public void HandsAndDigitalTimeFollowTheTimeManager()
	{
		GameObject manager = Obj("Time", typeof(TimeManager));
		GameObject digital = Make("Digital", typeof(DigitalTimeNEW2));
		DigitalTimeNEW2 d = digital.GetComponent<DigitalTimeNEW2>();
		d.textMesh = Obj("24h", typeof(TextMesh)).GetComponent<TextMesh>();
		d.textMesh2 = Obj("12h", typeof(TextMesh)).GetComponent<TextMesh>();
		digital.active = true;
		DateTime before = DateTime.Now;
		Step();
		Assert.InRange(TimeManager.time, before, DateTime.Now);
		Assert.Equal(TimeManager.time.ToString("HH:mm:ss"), d.textMesh.text);
		// Deactivating the TimeManager stops it overwriting TimeManager.time, so the fixed time
		// 15:30:15 set next stays in place.
		manager.active = false;
		TimeManager.time = new DateTime(2020, 1, 1, 15, 30, 15);
		TimeManager.timespan = TimeManager.time.TimeOfDay;
		GameObject hands = Make("Hands", typeof(AudioSource), typeof(ClockHands2));
		ClockHands2 h = hands.GetComponent<ClockHands2>();
		h.secondsHand = new GameObject("s").transform;
		h.minutesHand = new GameObject("m").transform;
		h.hoursHand = new GameObject("h").transform;
		hands.active = true;
		Step(3);
		// The tick sound is stopped by hand; while the time stays the same it must not restart,
		// and one added second (seconds hand 90 → 96) plays it again.
		hands.audio.Stop();
		Step(2);
		Assert.Equal("15:30:15", d.textMesh.text);
		Assert.Equal("3:30:15", d.textMesh2.text);
		// Angles follow from 15:30:15. Seconds: 15 × 6 = 90. Minutes: 30 × 6 + 15 × 0.1 = 181.5.
		// Hours: 3 × 30 + 30 × 0.5 + 15 / 120 = 105.125.
		Assert.Equal(90, h.secondsHand.localRotation.eulerAngles.z, 2);
		Assert.Equal(181.5f, h.minutesHand.localRotation.eulerAngles.z, 2);
		Assert.Equal(105.125f, h.hoursHand.localRotation.eulerAngles.z, 2);
		Assert.False(hands.audio.isPlaying);
		TimeManager.time = TimeManager.time.AddSeconds(1);
		Step(2);
		Assert.Equal(96, h.secondsHand.localRotation.eulerAngles.z, 2);
		Assert.True(hands.audio.isPlaying);
	}

	/// <summary>
	/// The camera at y 20 is rotated 90 degrees about x to look straight down on five athletes at x
	/// -20 to 20, so Athlete3 at the origin is under the screen centre. The link list loads over
	/// later frames, so StepUntil waits up to wait frames for urls, then five more frames let the
	/// aim logic run.
	/// </summary>
	static ELBENEXMain Athletes(string links, int wait = 3000)
	{
		GameObject cam = Obj("Camera", typeof(Camera));
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 20, 0);
		cam.transform.rotation = Quaternion.Euler(90, 0, 0);
		for (int i = 1; i <= 5; i++)
		{
			GameObject a = Obj("Athlete" + i);
			Child(a, "Halo");
			Child(a, "RingCollider", typeof(BoxCollider), typeof(MeshRenderer));
			a.transform.position = new Vector3(10 * (i - 3), 0, 0);
		}
		GameObject go = Make("Athletes", typeof(ELBENEXMain));
		ELBENEXMain m = go.GetComponent<ELBENEXMain>();
		m.LINKS = links;
		m.HitTarget = "HitTarget";
		m.Players = new GameObject[5];
		go.active = true;
		StepUntil(() => m.urls != null, wait);
		Step(5);
		return m;
	}

	static string Links()
	{
		string file = Path.Combine(EngineHost.PersistentDataPath, "links.txt");
		Directory.CreateDirectory(EngineHost.PersistentDataPath);
		File.WriteAllText(file, string.Join("\r\n", Enumerable.Range(1, 5).Select(i => "http://127.0.0.1/athlete" + i)));
		return "file://" + file;
	}

	// athletes
	[Fact]
	public void AimingAtAnAthleteHighlightsItAndATapOpensItsLink()
	{
		Athletes(Links());
		GameObject ring = GameObject.Find("Athlete3/RingCollider");
		// The aimed athlete's ring is shown and lifted to y 8 and its Halo child removed, while
		// Athlete1 keeps its hidden ring and its halo.
		Assert.True(ring.renderer.enabled);
		Assert.Equal(8, ring.transform.position.y, 3);
		Assert.Null(GameObject.Find("Athlete3/Halo"));
		Assert.False(GameObject.Find("Athlete1/RingCollider").renderer.enabled);
		Assert.NotNull(GameObject.Find("Athlete1/Halo"));
		Tap(400, 240);
		Assert.Equal(new[] { "http://127.0.0.1/athlete3" }, EngineHost.OpenedURLs);
	}

	[Fact]
	public void AimingAwayTurnsTheAthleteOffAndATapOpensNothing()
	{
		Athletes(Links());
		// Turning the camera to look straight up takes the aim off every athlete, so the ring is
		// hidden again at y 0 and the halo returns.
		Camera.main.transform.rotation = Quaternion.Euler(-90, 0, 0);
		Step(2);
		GameObject ring = GameObject.Find("Athlete3/RingCollider");
		Assert.False(ring.renderer.enabled);
		Assert.Equal(0, ring.transform.position.y, 3);
		Assert.NotNull(GameObject.Find("Athlete3/Halo"));
		Tap(400, 240);
		Assert.Empty(EngineHost.OpenedURLs);
		// With nothing aimed at, the tap asks to open an empty URL, which is logged as a warning
		// instead of opened.
		Assert.Contains("WARNING: Could not open URL: url is empty", EngineHost.LogLines);
	}

	[Fact]
	public void AMissingLinkListLeavesTheAthletesAlone()
	{
		// With no link file, urls never arrives, so a 300-frame wait keeps the test short; no
		// athlete gets an ELBENEX2nd component and taps open nothing.
		Athletes("file://" + Path.Combine(EngineHost.PersistentDataPath, "none.txt"), 300);
		Assert.Null(GameObject.Find("Athlete3").GetComponent<ELBENEX2nd>());
		Tap(400, 240);
		Assert.Empty(EngineHost.OpenedURLs);
	}

	static GameObject Explorer()
	{
		// Three items (sack with three bags, shoe with two shoes, gift card), three slot markers
		// at x -1, 0 and 1, and an instruction text, all under one root.
		GameObject root = Make("EvteRo", typeof(EvteRoBehavior));
		GameObject sack = Child(root, "CF_Sack", typeof(SackToggle));
		for (int i = 0; i < 3; i++) Child(sack, "Bag" + i);
		GameObject shoe = Child(root, "CF_Shoe", typeof(ShoeToggle));
		Child(shoe, "Shoe0"); Child(shoe, "Shoe1");
		Child(root, "CF_GiftCard");
		Child(root, "Pos_Left").transform.localPosition = new Vector3(-1, 0, 0);
		Child(root, "Pos_Center");
		Child(root, "Pos_Right").transform.localPosition = new Vector3(1, 0, 0);
		Child(root, "InstText");
		root.active = true;
		Step();
		return root;
	}

	/// <summary>
	/// Each delta becomes a moved touch whose fingerId is its index, held for frames. All touches
	/// are then lifted and one more frame runs so the release is seen.
	/// </summary>
	static void Touches(int frames, params Vector2[] deltas)
	{
		EngineHost.Touches.AddRange(deltas.Select((d, i) => new Touch { fingerId = i, deltaPosition = d, phase = TouchPhase.Moved }));
		Step(frames);
		EngineHost.Touches.Clear();
		Step();
	}

	static bool On(GameObject root, string path) => root.transform.Find(path).gameObject.activeInHierarchy;
	static float X(GameObject root, string item) => root.transform.Find(item).localPosition.x;

	// product explorer
	[Fact]
	public void AHeldTapCyclesTheSackBagsAndHidesTheInstructions()
	{
		GameObject root = Explorer();
		Assert.True(On(root, "CF_Sack/Bag0") && !On(root, "CF_Sack/Bag1"));
		// A zero-delta touch held for 3 frames counts as a tap. It hides the instructions and
		// advances Bag0 to Bag1, while a 2-frame hold changes nothing, and the bags wrap from Bag2
		// back to Bag0.
		Touches(3, Vector2.zero);
		Assert.False(On(root, "InstText"));
		Assert.True(On(root, "CF_Sack/Bag1") && !On(root, "CF_Sack/Bag0") && !On(root, "CF_Sack/Bag2"));
		Touches(2, Vector2.zero);
		Assert.True(On(root, "CF_Sack/Bag1"));
		Touches(3, Vector2.zero);
		Assert.True(On(root, "CF_Sack/Bag2"));
		Touches(3, Vector2.zero);
		Assert.True(On(root, "CF_Sack/Bag0") && !On(root, "CF_Sack/Bag2"));
	}

	[Fact]
	public void TwoFingerSwipesOfTheSecondFingerMoveBetweenItemsAndTapsActOnTheCentredOne()
	{
		GameObject root = Explorer();
		Vector2 right = new Vector2(10, 0), down = new Vector2(0, -10);
		// The second finger's delta decides the move: with the first finger going down and the
		// second going right, the row shifts by one. The sack goes to x 1 and the shoe to the
		// centre; 45 frames let the items settle.
		Touches(1, down, right);
		Step(45);
		Assert.Equal(new[] { 1f, 0f, -1f }, new[] { X(root, "CF_Sack"), X(root, "CF_Shoe"), X(root, "CF_GiftCard") });
		Touches(3, Vector2.zero);
		Assert.True(On(root, "CF_Shoe/Shoe1") && !On(root, "CF_Shoe/Shoe0"));
		Touches(1, right, right);
		Step(45);
		Assert.Equal(new[] { 1f, 1f, 0f }, new[] { X(root, "CF_Sack"), X(root, "CF_Shoe"), X(root, "CF_GiftCard") });
		Touches(3, Vector2.zero);
		// A tap on the centred gift card opens its store link.
		Assert.Equal(new[] { "http://www.shoestore.example/store/default/Collection-Show" }, EngineHost.OpenedURLs);
		Touches(1, right, right);
		// At the last item a further right swipe leaves the gift card centred.
		Assert.Equal(0f, X(root, "CF_GiftCard"));
		// Two downward fingers move back one item, so the shoe is centred again.
		Touches(1, down, down);
		Step(45);
		Assert.Equal(new[] { 1f, 0f, -1f }, new[] { X(root, "CF_Sack"), X(root, "CF_Shoe"), X(root, "CF_GiftCard") });
	}

	[Fact]
	public void ShoeLoadGivesEachPartItsTexture()
	{
		GameObject shoe = Make("Shoe", typeof(ShoeLoad));
		string[] parts = { "heel", "ankle", "laces", "liner", "toes" };
		foreach (string p in parts)
		{
			Child(shoe, p, typeof(MeshRenderer));
			// Each part name maps by reflection to a field such as HeelTexture, filled with a 1x1
			// texture named after the part, so the assertions can tell which texture each renderer
			// received.
			typeof(ShoeLoad).GetField(char.ToUpper(p[0]) + p.Substring(1) + "Texture").SetValue(shoe.GetComponent<ShoeLoad>(), new Texture2D(1, 1) { name = p });
		}
		shoe.active = true;
		Step();
		foreach (string p in parts)
			Assert.Equal(p, shoe.transform.Find(p).renderer.material.mainTexture.name);
	}
}
