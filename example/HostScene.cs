// The host's part of the app's scenes: builds in code the objects they hold, with the public fields the scenes set.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the app's scene graph in code. Build registers the two overlay builders with EngineHost
/// under their scene names, then makes each root inactive through Root, fills the public fields its
/// components read, and activates all roots at once. Child hangs new objects under a parent and
/// does not touch their active flag, so they wake with their root. Nothing is shared between
/// builders except the registrations with EngineHost.
/// </summary>
public static class HostScene
{
	// The overlay scenes that galdarixStart loads additively.
	public const string MainMenuOverlay = "MainMenu", LogPanelOverlay = "LogPanel";

	public static void Build()
	{
		// These names must match the ones handed to galdarixStart below, or loading an overlay
		// finds no builder.
		EngineHost.RegisterScene(MainMenuOverlay, BuildMainMenu);
		EngineHost.RegisterScene(LogPanelOverlay, BuildLogPanel);

		GameObject cam = Root("ARCamera", typeof(Camera), typeof(QCARBehaviour), typeof(UICamera));
		// With this tag the AR camera is the one that Camera.mainCamera returns, which
		// MyVideoPlaybackBehavior2 searches for an OnPauseChecker.
		cam.tag = "MainCamera";
		GameObject start = Root("galdarixStart", typeof(galdarixStart));
		start.GetComponent<galdarixStart>().m_SceneOverlays = new string[] { MainMenuOverlay, LogPanelOverlay };
		GameObject sparks = Root("SparkMgr", typeof(SparkMgr));
		sparks.GetComponent<SparkMgr>().m_SparkVisualPrefabName = "Prefabs/DefaultSparkVisual";
		GameObject ar = Root("ARExperienceMgr", typeof(ARExperienceMgr));
		GameObject video = Root("VideoExperienceMgr", typeof(VideoExperienceMgr));
		GameObject vm = BuildVideoManager();
		GameObject loader = BuildLoader();
		// Every field of every root is set before this call, so no Awake or Start sees an unfilled
		// field.
		Activate(cam, start, sparks, ar, video, vm, loader);
	}

	static GameObject BuildVideoManager()
	{
		GameObject vm = Root("VideoManager", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
		GameObject border = Child(vm, "Border", typeof(MeshFilter), typeof(MeshRenderer));
		GameObject keyFrame = Child(vm, "KeyFramePlane", typeof(MeshFilter), typeof(MeshRenderer));
		GameObject menu = Child(vm, "MenuPlane", typeof(VideoControlSwitcher));
		VideoControlSwitcher sw = menu.GetComponent<VideoControlSwitcher>();
		sw.buttonPlay = VideoButton(menu, "Image Button (Play)");
		sw.buttonPause = VideoButton(menu, "Image Button (Pause)");
		sw.buttonReplay = VideoButton(menu, "Image Button (Replay)");
		sw.buttonLink = VideoButton(menu, "Image Button (Link)");
		sw.buttonEndExit = VideoButton(menu, "Image Button (Exit)");
		// Unlike the other five buttons, buttonExit hangs on the video root itself and not on
		// MenuPlane, though both carry the name "Image Button (Exit)".
		sw.buttonExit = VideoButton(vm, "Image Button (Exit)");
		sw.keyFramePlane = keyFrame.renderer;

		VideoManager v = vm.AddComponent<VideoManager>();
		v.standardMaterial = new Material(Shader.Find("Video"));
		v.chromaKeyMaterial = new Material(Shader.Find("ChromaKeyVideo"));
		// The surface starts with the same Material instance that v.standardMaterial holds.
		vm.renderer.material = v.standardMaterial;
		border.renderer.material = new Material(Shader.Find("Border"));
		keyFrame.renderer.material = new Material(Shader.Find("Keyframe"));
		v.border = border;
		v.KeyFramePlane = keyFrame;
		v.menuPlane = menu.transform;
		v.exitButton = sw.buttonExit;
		v.defaultKeyframeBytes = (TextAsset)Resources.Load("Textures/DefaultKeyframe", typeof(TextAsset));
		return vm;
	}

	// A video control: a collider that gets NGUI's OnClick, and a child whose scale is the button's width.
	static Transform VideoButton(GameObject parent, string name)
	{
		GameObject b = Child(parent, name, typeof(BoxCollider), typeof(VideoControlHandler));
		Child(b, "Background", typeof(MeshFilter), typeof(MeshRenderer));
		return b.transform;
	}

	static GameObject BuildLoader()
	{
		GameObject lo = Root("Loader", typeof(Loader));
		Loader l = lo.GetComponent<Loader>();
		l.circleGray1 = Child(lo, "CircleGray1", typeof(MeshFilter), typeof(MeshRenderer));
		l.circleGray2 = Child(lo, "CircleGray2", typeof(MeshFilter), typeof(MeshRenderer));
		// Loader reads only the TextMesh from this child, not its GameObject.
		l.percentText = Child(lo, "PercentText", typeof(TextMesh)).GetComponent<TextMesh>();
		l.scale = Vector3.one;
		lo.transform.localScale = Vector3.zero;	// hidden until a load starts
		return lo;
	}

	// The menu's UI camera sits far behind the AR camera and looks away from the AR world; at 10 units
	// it shows 48 px a unit. Button0 shows at (640, 96); the open menu's buttons at x 640, y 168, 228, 288, 348.
	public static void BuildMainMenu()
	{
		GameObject root = Root("MainMenu");
		GameObject cam = Child(root, "Camera", typeof(Camera), typeof(UICamera));
		// At 53.13 degrees the half-height at 10 units is 10 × tan(26.565°) = 5, so the view is 10
		// units tall, which is 480 px at 48 px a unit.
		cam.camera.fieldOfView = 53.13f;
		cam.camera.depth = 1f;	// over the AR camera, so a tap on the menu reaches it first
		// Turned 180 degrees about y, the camera looks toward -z, so the buttons at z -1000 are 10
		// units in front of it.
		cam.transform.position = new Vector3(5f, 0f, -990f);
		cam.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
		GameObject panel = Child(root, "Panel");
		// The buttons fold in just behind Button0, so a tap there reaches Button0 first.
		Vector3 at = new Vector3(0f, -3f, -1000f), behind = new Vector3(0f, -3f, -1000.05f);

		GameObject open = Child(panel, "Button0 (button_open_menu)", typeof(BoxCollider), typeof(UISprite),
			typeof(UIButtonScale), typeof(UIButtonOffset), typeof(UIButtonSound));
		open.transform.position = at;
		// A depth of 0.02 spans z -1000.01 to -999.99, while the folded buttons span -1000.06 to
		// -1000.04, so the boxes never overlap.
		open.GetComponent<BoxCollider>().size = new Vector3(1f, 1f, 0.02f);
		MainMenu menu = open.AddComponent<MainMenu>();
		menu.label = Child(open, "Label", typeof(UILabel)).GetComponent<UILabel>();
		menu.busySprite = Child(open, "BusySprite", typeof(UISprite));
		menu.busyRotationSpeed = 180f;
		menu.animationDuration = 0.5f;
		// Worked numbers: Button0 is 3 units below the camera axis, at y 96 px. offsetY 1.5 units
		// (72 px) puts the first open button at 168, and stepy 1.25 units (60 px) spaces the rest
		// at 228, 288 and 348.
		menu.offsetY = 1.5f;
		menu.stepy = 1.25f;
		menu.m_hideButtonTorch = false;
		menu.ParentObjectsToRotate = new List<GameObject>();
		menu.buttons = new List<GameObject>();
		string[] names = { "Button1 (button_about)", "Button2 (button_offers)", "Button3 (button_instructions)", "Button4 (button_torch)" };
		foreach (string name in names) {
			GameObject b = Child(panel, name, typeof(BoxCollider), typeof(UISprite), typeof(UIButtonScale),
				typeof(UIButtonOffset), typeof(UIButtonSound), typeof(SendBtnClickMsg), typeof(TweenPosition), typeof(TweenRotation));
			b.transform.position = behind;
			b.GetComponent<BoxCollider>().size = new Vector3(1f, 1f, 0.02f);
			// The tweens stay off so they do not play when the root activates. Only the
			// UIButtonTween that targets this button starts them.
			foreach (UITweener tw in b.GetComponents<UITweener>())
				tw.enabled = false;
			open.AddComponent<UIButtonTween>().tweenTarget = b;
			menu.buttons.Add(b);
		}
		// Indices follow the order of names: 0 about, 1 offers, 2 instructions, 3 torch.
		menu.aboutCollider = menu.buttons[0].collider;
		menu.offersCollider = menu.buttons[1].collider;
		menu.instructionsCollider = menu.buttons[2].collider;
		menu.torchCollider = menu.buttons[3].collider;
		menu.aboutSlicedSprite = menu.buttons[0].GetComponent<UISprite>();
		menu.offersSlicedSprite = menu.buttons[1].GetComponent<UISprite>();
		menu.instructionsSlicedSprite = menu.buttons[2].GetComponent<UISprite>();
		menu.torchSlicedSprite = menu.buttons[3].GetComponent<UISprite>();

		// MainMenuHandler is a root of its own, named as the object that receives OnUIButtonClick
		// from the SendBtnClickMsg buttons.
		Activate(root, Root("MainMenuHandler", typeof(MainMenuHandler)));
	}

	public static void BuildLogPanel()
	{
		GameObject root = Root("LogPanelScene", typeof(LogPanelScene));
		GameObject go = Child(root, "Camera", typeof(Camera));
		// Each name nests under the one before, so LogLabel ends up at
		// Camera/Anchor/LogicalScreen/LogPanel/SubPanel (dragable)/LogLabel.
		foreach (string name in new string[] { "Anchor", "LogicalScreen", "LogPanel", "SubPanel (dragable)" })
			go = Child(go, name);
		Child(go, "LogLabel", typeof(UILabel));
		Activate(root);
	}

	// Roots are built inactive and activated once their fields are set, so Awake sees the scene's values.
	static GameObject Root(string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		go.active = false;
		foreach (Type t in components)
			go.AddComponent(t);
		return go;
	}

	static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		// The child itself stays active, but under an inactive root it does not run until that
		// root is activated.
		go.transform.parent = parent.transform;
		foreach (Type t in components)
			go.AddComponent(t);
		return go;
	}

	/// <summary>
	/// Roots are activated in argument order, so each one's Awake runs in that order.
	/// </summary>
	static void Activate(params GameObject[] roots)
	{
		foreach (GameObject go in roots)
			go.active = true;
	}
}
