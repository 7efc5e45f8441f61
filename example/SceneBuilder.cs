/*
 * Builds in code the object trees the game expects: the platform object with its managers and
 * hidden popups, and the game with its manager, gameplay root, separate view root and the prefabs
 * it loads. Each root is made inactive, gets its components and has their fields wired. The
 * children that must start hidden are then deactivated and the root activated, so components are
 * activated with their fields already filled. BuildPlatform runs before BuildGame in the host.
 * Prefab, Child and Button are the shared helpers, and Prefab also registers each prefab as a
 * resource.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the scene the engine would load: each object with its components and their fields set, then
/// activated, as the engine's scene loading does. Art is blank.
/// </summary>
public static class SceneBuilder
{
	/// <summary>
	/// The platform object, HyperCuberGO, with the canvas, its popups (hidden) and their buttons.
	/// </summary>
	public static GameObject BuildPlatform()
	{
		var root = new GameObject("HyperCuberGO");
		// Inactive while components are added and fields set; it is activated only at the end.
		root.SetActive(false);
		root.AddComponent<HyperCubePlatform>();
		root.AddComponent<AdsMediationManager>();
		root.AddComponent<AchievementsManager>();
		root.AddComponent<CallbackInvoker>();
		root.AddComponent<AndroidNativeProxy>();
		// The canvas fields are filled one by one below; each popup button calls a canvas method.
		var canvas = root.AddComponent<HyperCubeCanvas>();

		canvas.BlackScreen = Child(root, "BlackScreen");
		canvas.BlackScreen.AddComponent<Image>().color = Color.black;

		canvas.MessagePopup = Child(root, "MessagePopup");
		canvas.MessageText = Child(canvas.MessagePopup, "MessageText").AddComponent<Text>();
		GameObject messageButton = Button(canvas.MessagePopup, "MessageButton", canvas.OnMessagePopupButtonClicked);
		canvas.MessageButtonText = Child(messageButton, "Text").AddComponent<Text>();

		canvas.RatingPopup = Child(root, "RatingPopup").AddComponent<RatingPopup>();
		Button(canvas.RatingPopup.gameObject, "RateButton", canvas.OnRatingPopupRateClicked);
		Button(canvas.RatingPopup.gameObject, "RatingCloseButton", canvas.OnRatingPopupCloseClicked);

		canvas.RequestNotifsPopup = Child(root, "RequestNotifsPopup").AddComponent<RequestNotifsPopup>();
		Button(canvas.RequestNotifsPopup.gameObject, "NotifsYesButton", canvas.AcceptRequestNotifications);
		Button(canvas.RequestNotifsPopup.gameObject, "NotifsNoButton", canvas.CloseRequestNotifications);

		canvas.CrossPromoPopup = Child(root, "CrossPromoPopup");
		Button(canvas.CrossPromoPopup, "CrossPromoOpenButton", canvas.OnCrossPromoOpenClicked);
		Button(canvas.CrossPromoPopup, "CrossPromoCloseButton", canvas.OnCrossPromoCloseClicked);

		// Hidden before the root is activated, so the popups start hidden.
		foreach (GameObject hidden in new[] { canvas.BlackScreen, canvas.MessagePopup, canvas.RatingPopup.gameObject, canvas.RequestNotifsPopup.gameObject, canvas.CrossPromoPopup })
		{
			hidden.SetActive(false);
		}
		root.SetActive(true);
		return root;
	}

	/// <summary>Sounds GamePlayScript plays, each an AudioSource under the sounds root.</summary>
	static readonly string[] SoundNames =
	{
		"Pause", "BoulderFalls", "Tuto", "Turn", "Jump", "WalkIce", "WalkSwamp", "Land", "CatchFire", "Spikes", "Squashed",
		"Saw", "Cactus", "FireballHit", "Coin", "BlockFalls", "Continue", "FireBall", "Scream"
	};

	/// <summary>The tutorial's time warps (x, z, going right, for the double jump): its corners and traps, up to
	/// the last stretch, so that time runs at its pace again when the tutorial completes.</summary>
	static readonly float[,] TimeWarps =
	{
		{ 13.6f, 17f, 0, 0 }, { 13.6f, 37.4f, 1, 0 }, { 20.5f, 37.4f, 0, 0 }, { 34f, 37.4f, 0, 0 }, { 34f, 57.8f, 1, 0 },
		{ 41f, 57.8f, 0, 0 }, { 44.5f, 57.8f, 0, 1 }, { 54.4f, 57.8f, 0, 0 }, { 54.4f, 71.4f, 1, 0 }, { 68f, 71.4f, 0, 0 },
		{ 68f, 78.2f, 1, 0 }, { 68f, 88.4f, 1, 0 }, { 75.5f, 88.4f, 0, 0 }, { 78.5f, 88.4f, 0, 1 }, { 88.4f, 88.4f, 0, 0 }
	};

	/// <summary>
	/// The game: GameManager, the GamePlayScript root with its camera rig, light, particles, materials,
	/// sounds, fireball, backgrounds and time warps, the GameView UI, and the resources the game loads.
	/// Built inactive with every field set, then activated in the engine's order.
	/// </summary>
	public static GamePlayScript BuildGame()
	{
		// One shader shared by the built materials; Prefab makes its own shader per renderer.
		var shader = new Shader();
		var tile = new Material(shader) { name = "Tile" };
		// Character also goes through Prefab, so the character is registered under both "Indy" and
		// "Prefabs/Indy"; likewise the boulder below.
		EngineHost.AddResource("Indy", Character());
		EngineHost.AddResource("Boulder_Default", Prefab("Boulder_Default", 1f, withRenderer: true));
		GameObject bodyFire = Prefab("BodyFire", 1f);
		bodyFire.AddComponent<ParticleSystem>();
		EngineHost.AddResource("BodyFire", bodyFire);

		var managerObject = new GameObject("GameManager");
		managerObject.SetActive(false);
		var manager = managerObject.AddComponent<GameManager>();

		var root = new GameObject("GamePlay");
		root.SetActive(false);
		var game = root.AddComponent<GamePlayScript>();
		game.PlayerSpeed = 10f;
		game.Gravity = 45f;
		game.JumpSpeed = 15f;
		game.DoubleJumpSpeed = 15f;
		game.FireBallSpeed = 10f;

		game.CameraTransform = Child(root, "CameraTransform").transform;
		game.CameraShakeRoot = Child(game.CameraTransform.gameObject, "CameraShakeRoot").transform;
		// Cam and Camera refer to the same component.
		game.Cam = game.Camera = Child(game.CameraShakeRoot.gameObject, "Camera").AddComponent<Camera>();
		game.DirectionalLight = Child(root, "DirectionalLight").AddComponent<Light>();
		game.SnowParticles = Child(root, "SnowParticles").AddComponent<ParticleSystem>();
		game.FireParticles = Child(root, "FireParticles").AddComponent<ParticleSystem>();
		game.FogMaterial = new Material(shader) { name = "Fog" };
		game.LavaMaterial = new Material(shader) { name = "Lava" };
		game.LavaPalettes = new Texture[] { new Texture2D(4, 1), new Texture2D(4, 1) };
		game.InactiveTileMat = tile;
		game.ActiveTileMat = new Material(shader) { name = "ActiveTile", color = new Color(1f, 0.8f, 0.2f) };

		game.SoundsRoot = Child(root, "Sounds").transform;
		// One AudioSource per sound, each on a child named after the sound.
		foreach (string sound in SoundNames)
		{
			Child(game.SoundsRoot.gameObject, sound).AddComponent<AudioSource>();
		}
		GameObject music = Child(root, "Music");
		music.AddComponent<AudioSource>();
		game.MusicHighPass = music.AddComponent<AudioHighPassFilter>();

		game.FireBall = Child(root, "FireBall").transform;
		// The fireball starts hidden.
		game.FireBall.gameObject.SetActive(false);
		game.MainCharacter = Child(root, "Character").transform;
		// Same height, -0.06, as the time warps placed below.
		game.MainCharacter.localPosition = new Vector3(0, -0.06f, 0);
		game.CharacterAnimator = game.MainCharacter.gameObject.AddComponent<Animator>();
		game.BoulderTransform = Child(root, "Boulder").transform;
		// The boulder starts 8 units behind the character on z and 1.61 up.
		game.BoulderTransform.localPosition = new Vector3(0, 1.61f, -8f);

		// Each template is built inactive and registered as "Prefabs/" plus its name.
		game.FireBallWarningTemplate = Prefab("FireBallWarning", 1f);
		game.BlockRailTemplate = Prefab("BlockRail", 2f);
		game.StairsRailTemplate = Prefab("StairsRail", 2f);
		game.CactusTemplate = Prefab("Cactus", 1f, withRenderer: true);
		game.SawTemplate = Prefab("Saw", 1f, withRenderer: true);
		game.CoinTemplate = Prefab("Coin", 1f, withRenderer: true);
		game.CoinTemplate.AddComponent<Animator>();
		game.BGTemplates = Backgrounds(root, tile);

		// One TimeWarpScript per table row. Row 6, { 44.5, 57.8, 0, 1 }, gives TimeWarp6 at (44.5,
		// -0.06, 57.8), not going right, for the double jump.
		game.TimeWarps = new TimeWarpScript[TimeWarps.GetLength(0)];
		for (int i = 0; i < game.TimeWarps.Length; i++)
		{
			game.TimeWarps[i] = Child(root, "TimeWarp" + i).AddComponent<TimeWarpScript>();
			game.TimeWarps[i].transform.localPosition = new Vector3(TimeWarps[i, 0], -0.06f, TimeWarps[i, 1]);
			game.TimeWarps[i].GoingRight = TimeWarps[i, 2] > 0;
			game.TimeWarps[i].ForDoubleJump = TimeWarps[i, 3] > 0;
		}

		GameViewScript view = BuildGameView(game);
		// Game, manager and view are wired both ways before any of them is activated.
		game.GameView = view;
		manager.GamePlay = game;
		manager.GameView = view;

		// Activated in this order: manager, gameplay root, then the view, which is its own root,
		// not a child of GamePlay.
		managerObject.SetActive(true);
		root.SetActive(true);
		view.gameObject.SetActive(true);
		return game;
	}

	/// <summary>
	/// Returns four backgrounds sharing the same block, turn block, slow, spikes and stairs
	/// objects; only the entrance, pillar, peak, torch and colours differ by index.
	/// </summary>
	static BGTemplate[] Backgrounds(GameObject root, Material tile)
	{
		// Scale 2.1 rather than 2: the 1.65 wide boxes AddSegment sets then meet, with no gap between blocks.
		// A block's top is 3.33 above its origin; stairs and spikes tops are 1.1 lower.
		GameObject block = Prefab("Block", 2.1f, new Vector3(0, 0.7929f, 0), new Vector3(1.65f, 1.5857f, 1.65f));
		// The box centre 0.7929 is half its height 1.5857, so the box sits on the origin; 1.5857 ×
		// 2.1 gives the 3.33 top.
		GameObject turnBlock = Prefab("TurnBlock", 2.1f, new Vector3(0, 0.7929f, 0), new Vector3(1.65f, 1.5857f, 1.65f));
		GameObject slow = Prefab("Slow", 2.1f, new Vector3(0, 0.7929f, 0), new Vector3(1.65f, 1.5857f, 1.65f));
		GameObject spikes = Prefab("Spikes", 2.1f, new Vector3(0, 0.531f, 0), new Vector3(1.65f, 1.0619f, 1.65f));
		spikes.AddComponent<Animator>();
		foreach (GameObject withQuad in new[] { block, turnBlock })
		{
			// Only plain and turn blocks get a Quad child with the shared tile material.
			Child(withQuad, "Quad").AddComponent<MeshRenderer>().sharedMaterial = tile;
		}
		// Stairs: the box is on a child whose scale makes the 3.85 wide box a block wide.
		GameObject stairs = Prefab("Stairs", 2.1f);
		GameObject stairsBox = Child(stairs, "Collider");
		// 3.85 × 3/7 = 1.65, the plain block's width. The box height 2.478 × 3/7 ≈ 1.062 matches
		// the spikes, and its centre 1.239, half of 2.478, keeps it on the origin.
		stairsBox.transform.localScale = Vector3.one * (3f / 7f);
		stairsBox.AddComponent<BoxCollider>().center = new Vector3(0, 1.239f, 0);
		stairsBox.GetComponent<BoxCollider>().size = new Vector3(3.85f, 2.478f, 3.85f);
		// Here BlockScript sits on the child, not on the stairs root.
		stairsBox.AddComponent<BlockScript>();

		// One colour per background. The second ambience is the colour darkened to 0.6 and lit at
		// 0.8, with a character boost of 0.3.
		var colours = new[] { new Color(0.55f, 0.75f, 0.95f), new Color(0.85f, 0.9f, 1f), new Color(0.35f, 0.1f, 0.05f), new Color(0.95f, 0.8f, 0.5f) };
		var templates = new BGTemplate[4];
		for (int i = 0; i < templates.Length; i++)
		{
			// Each entrance is a hidden child of the gameplay root.
			GameObject entrance = Child(root, "Entrance" + i);
			entrance.SetActive(false);
			templates[i] = new BGTemplate
			{
				Entrance = entrance,
				BlockTemplates = new[] { block },
				PillarsTemplate = new[] { Prefab("Pillar" + i, 2f) },
				PeaksTemplate = new[] { Prefab("Peak" + i, 2f) },
				StairsTemplate = stairs,
				SpikeTemplate = spikes,
				SlowTemplate = slow,
				TurnBlockTemplate = turnBlock,
				Torches = new[] { Prefab("Torch" + i, 1f) },
				Ambiences = new[]
				{
					new BGAmbience { BGColor = colours[i], LightColor = Color.white, LightIntensity = 1f, AmbientColor = colours[i] * 0.5f },
					new BGAmbience { BGColor = colours[i] * 0.6f, LightColor = new Color(1f, 0.9f, 0.8f), LightIntensity = 0.8f, AmbientColor = colours[i] * 0.3f, CharacterBoost = 0.3f }
				}
			};
		}
		return templates;
	}

	/// <summary>
	/// Builds the UI on its own inactive root; BuildGame activates it last.
	/// </summary>
	static GameViewScript BuildGameView(GamePlayScript game)
	{
		var root = new GameObject("GameView");
		root.SetActive(false);
		var view = root.AddComponent<GameViewScript>();
		view.GamePlay = game;
		view.TitlePanel = Child(root, "TitlePanel");
		Child(view.TitlePanel, "TapToPlay").AddComponent<Text>().text = "Tap to play";
		view.TutoPanel = Child(root, "TutoPanel");
		view.TutoText = Child(view.TutoPanel, "TutoText").AddComponent<Text>();
		view.TutoHand = Child(view.TutoPanel, "TutoHand");
		view.MatrixHand = Child(root, "MatrixHand");
		// The pause button is not in the hidden list, so it shows from the start, like the title
		// panel.
		Button(root, "PauseButton", view.Pause);
		view.PausePanel = Child(root, "PausePanel");
		Button(view.PausePanel, "ResumeButton", view.Resume);
		view.ContinuePopup = Child(root, "ContinuePopup");
		Button(view.ContinuePopup, "ContinueButton", view.Continue);
		Button(view.ContinuePopup, "NoThanksButton", view.EndGame);
		view.GameOverPanel = Child(root, "GameOverPanel");
		view.GameOverScoreText = Child(view.GameOverPanel, "GameOverScore").AddComponent<Text>();
		Button(view.GameOverPanel, "ReplayButton", view.Replay);
		foreach (GameObject hidden in new[] { view.TutoPanel, view.MatrixHand, view.PausePanel, view.ContinuePopup, view.GameOverPanel })
		{
			hidden.SetActive(false);
		}

		// These UI elements live under the view but are fields of the game.
		game.fpsText = Child(root, "Fps").AddComponent<Text>();
		game.ScoreText = Child(root, "Score").AddComponent<BitmapDigitDisplay>();
		// Ten sprites, indexed by digit value: BitmapDigitDisplay picks DigitSprites[digit - '0'].
		game.ScoreText.DigitSprites = new Sprite[10];
		for (int d = 0; d < 10; d++)
		{
			game.ScoreText.DigitSprites[d] = Sprite.Create(new Texture2D(8, 8) { name = "digit_" + d }, new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
		}
		// Four images, filled from the left, so up to four digits show.
		game.ScoreText.DigitImages = new Image[4];
		for (int i = 0; i < 4; i++)
		{
			game.ScoreText.DigitImages[i] = Child(game.ScoreText.gameObject, "Digit" + i).AddComponent<Image>();
		}
		return view;
	}

	/// <summary>The character resource: Animator, CharacterScript, a body and its outline.</summary>
	static GameObject Character()
	{
		GameObject indy = Prefab("Indy", 1f, withRenderer: true);
		indy.AddComponent<Animator>();
		indy.AddComponent<CharacterScript>();
		// The outline is a child object handed to OutlineMesh.
		indy.AddComponent<OutlineMesh>().Outline = Child(indy, "Outline");
		return indy;
	}

	/// <summary>A blank placeholder prefab, built inactive and registered as an asset; with a box, it is a
	/// block: BoxCollider and BlockScript on its root.</summary>
	static GameObject Prefab(string name, float scale, Vector3? boxCenter = null, Vector3? boxSize = null, bool withRenderer = false)
	{
		var go = new GameObject(name);
		// Inactive so a registered prefab never runs until it is instantiated.
		go.SetActive(false);
		go.transform.localScale = Vector3.one * scale;
		if (boxCenter.HasValue)
		{
			var box = go.AddComponent<BoxCollider>();
			box.center = boxCenter.Value;
			// boxSize must be given whenever boxCenter is, or Value throws.
			box.size = boxSize.Value;
			go.AddComponent<BlockScript>();
		}
		if (withRenderer)
		{
			// Each renderer gets its own material named after the prefab.
			Child(go, "Mesh").AddComponent<MeshRenderer>().sharedMaterial = new Material(new Shader()) { name = name };
		}
		// Every prefab is registered under "Prefabs/" plus its name, so names must differ.
		EngineHost.AddResource("Prefabs/" + name, go);
		return go;
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		// Passing false keeps the child's local position and scale unchanged under the parent.
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	static GameObject Button(GameObject parent, string name, UnityAction onClick)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<Button>().onClick.AddListener(onClick);
		return go;
	}
}
