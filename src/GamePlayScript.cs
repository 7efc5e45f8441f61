/*
 * Builds and runs an endless zig-zag runner: it lays out a track of pooled block objects ahead of
 * the player, moves the character each frame with gravity and a downward ground raycast, and sends
 * a boulder hopping along the track behind them. AddSegment turns a LevelSegment's block list into
 * scene objects at a moving build cursor; ExtendPath keeps enough blocks ahead, and
 * RemoveFirstSegment recycles the oldest segment and increments _segmentOffset, so a global
 * segment number is always the list index plus _segmentOffset. Update reads taps for turns and
 * jumps, resolves landings and hazards, scores turns, and moves the camera along an eased path
 * prepared by UpdateCamObjective. Start creates the pools and pattern table before the first
 * BuildLevel, and BuildLevel must run before StartPlay starts the run. A death goes through
 * GameIsOver to a tutorial revive, a continue prompt or the end of the game, and
 * RestorePlayerOnTrack with Resume puts the player back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class GamePlayScript : MonoBehaviour
{
    /// <summary>
    /// Distance between consecutive block centres along the path; the build cursor advances by it
    /// per block, and UpdateBoulder divides block counts times this by PlayerSpeed to get hop
    /// durations.
    /// </summary>
    private const float BlockSize = 3.4f;

    /// <summary>
    /// When set, BuildLevel and ExtendPath keep CurrentBG and CurrentAmbience as assigned instead
    /// of choosing random ones.
    /// </summary>
    public bool ManualBGMode;
    /// <summary>
    /// Index into BGTemplates and BGPools; AddSegment stamps it into every new LevelBlock.BG. The
    /// code treats 1 as the snow/ice background (snow particles, ice sounds) and 2 as the fire
    /// background (fire particles, spikes set the player on fire).
    /// </summary>
    public int CurrentBG;
    public int CurrentAmbience;
    public BGTemplate[] BGTemplates;

    /// <summary>
    /// One set of pools per BGTemplates entry, at the same index; filled in Start and read by
    /// AllocateBlock, AddSegment and the decoration code.
    /// </summary>
    BGPool[]                        BGPools;

    /// <summary>
    /// In tutorial mode ComputeTutorialSlowDown takes the smallest ratio reported by these as
    /// Time.timeScale.
    /// </summary>
    public TimeWarpScript[]         TimeWarps;

    /// <summary>
    /// Position at the last takeoff or landing; on landing the distance from it decides whether the
    /// jump counts as a long jump (more than 10 units).
    /// </summary>
    Vector3                         _jumpStartPos;

    public GameObject FireBallWarningTemplate,
        BlockRailTemplate,
        StairsRailTemplate,
        CactusTemplate,
        SawTemplate,
        CoinTemplate;

    /// <summary>
    /// Pools shared by every background; created in Start. Objects taken from them are recorded in
    /// a segment's Elements, Saws or Coins lists and returned through ObjectPool.Release when the
    /// segment is removed.
    /// </summary>
    public ObjectPool
        FireBallWarningPool,
        BlockRailPool,
        CactusPool,
        StairsRailPool,
        SawPool,
        CoinPool;

    /// <summary>
    /// Parent that carries camera shakes; most shakes first reset it to zero so each starts from
    /// the rest position.
    /// </summary>
    public Transform CameraShakeRoot;
    /// <summary>
    /// Entrance object of the background chosen at build time; BuildLevel shows it and
    /// RemoveFirstSegment hides it once the first segment goes.
    /// </summary>
    GameObject      _entrance;

    public GameViewScript GameView;
    #region GAMEPLAY
    /// <summary>
    /// The single fireball, reused: TriggerFireBall places and shows it, Update moves it and hides
    /// it once it leaves the screen.
    /// </summary>
    public Transform        FireBall;
    public Transform        CameraTransform;
    public Camera           Cam;
    public Material         FogMaterial;
    public Color            BGColor;
    public Light            DirectionalLight;
    /// <summary>
    /// The running lighting fade; SetBGLight and FadeBGLight kill it before starting, so two fades
    /// never drive the same values at once.
    /// </summary>
    Sequence                LightSequence;
    public ParticleSystem   SnowParticles;
    public ParticleSystem   FireParticles;
    public Material         LavaMaterial;
    public Texture[]        LavaPalettes;
    public Material         InactiveTileMat;
    public Material         ActiveTileMat;
    public Transform        SoundsRoot;
    public AudioHighPassFilter MusicHighPass;
    Tween                   _musicFilterTween;
    /// <summary>
    /// Pattern table built in Start; SelectRandomPattern only offers an entry once its AppearAt is
    /// at most _segmentsCount.
    /// </summary>
    List<PatternDef>        _patterns;
    /// <summary>
    /// Segment index of the last torch; a new torch needs a gap of more than 5 segments, and a
    /// decorative peak is placed instead when the gap is more than 1.
    /// </summary>
    int _lastTorchSegment;
    int _lastPeakSegment;
    /// <summary>
    /// Build cursor: local position of the next block AddSegment places. It moves by BlockSize
    /// along z while the level goes right and along x otherwise, drops 1.1 per stairs-like block,
    /// and is reset to (0, -3.39, 0) by BuildLevel.
    /// </summary>
    float posY = -3.39f, posX = 0f, posZ = 0f;
    /// <summary>
    /// Flipped after every segment, so the track alternates between running along +z and along +x.
    /// </summary>
    bool  _levelGoingRight = true;
    /// <summary>
    /// Set when the ground ray finds nothing; it blocks landing until the ray again finds floor at
    /// least 0.1 below the feet, so a player who dropped past an edge is not snapped up onto a
    /// block top they are already below.
    /// </summary>
    bool  _playerWasOut;
    /// <summary>
    /// The player's heading; a turn is only accepted while it differs from the heading of the
    /// segment under the player.
    /// </summary>
    bool _playerGoingRight = true;
    bool _playerHasDoubleJumped;
    bool _playerTouchGround = true;
    /// <summary>
    /// Vertical speed: reduced by Gravity each second, set by jumps and kills, and zeroed on
    /// landing.
    /// </summary>
    float _playerVSpeed;
    /// <summary>
    /// Falling-type blocks not yet triggered; TriggerFallingBlocks drops and removes those that
    /// come within range of the player.
    /// </summary>
    List<LevelBlock> _fallingBlocks = new List<LevelBlock>();
    /// <summary>
    /// Global segment number (list index plus _segmentOffset) of the segment the player is on.
    /// </summary>
    int _playerCurrentSegment;
    bool _playerIsDead;
    bool _playerIsSquashed;
    bool _playerQuickSand;
    /// <summary>
    /// Index of the last segment allowed to keep its fireball; AddSegment removes fireballs that
    /// would come less than 2 segments after it.
    /// </summary>
    int _lastFireBallSegment;
    /// <summary>
    /// Global number of the segment the player last walked onto; used to place a respawn, to choose
    /// which segment gets lateral collision and coin checks, and to refuse a continue before
    /// segment 3.
    /// </summary>
    int _lastWalkedSegment;
    /// <summary>
    /// Set by RestorePlayerOnTrack; a second death after a continue ends the game.
    /// </summary>
    bool _hasContinued;
    /// <summary>
    /// _isPaused stops Update right after the background and fps work; _isTutorialPaused still lets
    /// input through but stops movement.
    /// </summary>
    bool _isPaused;
    bool _isTutorialPaused;
    /// <summary>
    /// Live segments, oldest first; index 0 is the next one RemoveFirstSegment recycles.
    /// </summary>
    List<LevelSegment>      LevelSegments   = new List<LevelSegment>();

    /// <summary>
    /// Segments added since the last BuildLevel; it drives difficulty: pattern eligibility, the
    /// pattern versus random-segment odds, moving block speed, coin spacing, end-block rules and
    /// the background change every 25 segments.
    /// </summary>
    int                     _segmentsCount;
    /// <summary>
    /// Number of segments removed from the front; subtracting it from a global segment number gives
    /// the index in LevelSegments.
    /// </summary>
    public int _segmentOffset;
    public float PlayerSpeed = 1f; // in units per second when on flat surface
    public float Gravity = 0.5f; // in units per second squared
    public float JumpSpeed = 10f; // in units per second when jumping
    public float DoubleJumpSpeed = 10f; // in units per second when double jumping
    public float FireBallSpeed = 10f; 
    /// <summary>
    /// Unit vectors along (1,0,1) and (-1,0,1), set in Start. The camera follows the player's
    /// projection on _camYAxis exactly and eases its projection on _camXAxis and its height.
    /// </summary>
    Vector3 _camYAxis, _camXAxis;
    float _camY;
    /// <summary>
    /// Interpolation bounds written by UpdateCamObjective and read by UpdateCameraPos: start and
    /// end positions along _camXAxis and _camYAxis, start and end height (the Z pair holds y), and
    /// start and end orthographic size.
    /// </summary>
    float _camInterpStartX, _camInterpEndX,
        _camInterpStartY, _camInterpEndY,
        _camInterpStartZ, _camInterpEndZ,
        _camStartSize, _camEndSize;

    /// <summary>
    /// _gameOver stops input and movement in Update; _gameStarted stays false from BuildLevel until
    /// StartPlay, and BuildLevel refuses to run again while it is false unless ForceRebuild is set.
    /// </summary>
    bool _gameOver = false;
    bool _gameStarted = true;
    public Camera           Camera;
    #endregion

    #region TWEENS
    /// <summary>
    /// The boulder's current hop; each hop ends by calling UpdateBoulder, which builds the next
    /// one, so killing this stops the chase.
    /// </summary>
    Sequence BoulderTween;
    Sequence squashSeq;
    /// <summary>
    /// Rotation tween for turns and death spins; it is killed before a new one starts so two
    /// rotations never overlap.
    /// </summary>
    Tweener _turnTween;
    #endregion

    #region CAMERA
    #endregion
    
    #region MAIN CHARACTER
    /// <summary>
    /// Local start positions captured in Awake; BuildLevel and SwapCharacter put the character,
    /// boulder and camera back to them.
    /// </summary>
    Vector3     _playerStartPos,
        _boulderStartPos,
        _cameraStartPos

        ;
    /// <summary>
    /// True from a takeoff until the next landing; a double jump and the landing squash and sounds
    /// both require it, so walking off an edge gives no air jump.
    /// </summary>
    bool _inJump;
    float _jumpRise, _jumpExtent;
    public float jumpLength = 3.6f;
    public float jumpHeight = 3f;
    public float jumpRiseSpeed = 0.5f;
    /// <summary>
    /// Scale captured in Awake; Squash scales relative to it, so back-to-back squashes do not
    /// compound.
    /// </summary>
    Vector3         _characterOriginalScale;
    /// <summary>
    /// Block the ground ray hit last; null while the ray finds nothing, such as over a gap.
    /// </summary>
    LevelBlock      _currentBlock;
    #endregion

    #region UI ELEMENTS
    public BitmapDigitDisplay ScoreText;
    public Text fpsText;
    #endregion

    /// <summary>
    /// Lets BuildLevel run even when its guard would skip it; BuildLevel clears it once the build
    /// goes ahead.
    /// </summary>
    public bool ForceRebuild;

    #region REFERENCES
    public Transform        MainCharacter;
    public Animator         CharacterAnimator;
    public Transform        BoulderTransform;
    #endregion

    /// <summary>
    /// Resources path of the character currently spawned; being static, it is shared by all
    /// instances, and SwapCharacter rebuilds the character only when the saved selection differs
    /// from it.
    /// </summary>
    static string _instanciatedCharacter;

    #region META-Gameplay
    /// <summary>
    /// Fire effect parented to the character; while it is active the player counts as burning for
    /// missions and achievements.
    /// </summary>
    GameObject      _fireParticles;
    #endregion

    #region INPUT
    bool _prevMouseDown;
    bool inDrag;
    Vector2 tapPos;
    List<KeyValuePair<int, int>> touchesBuffer = new List<KeyValuePair<int, int>>();
    #endregion

    /// <summary>
    /// Frame counter shown updateRate times per second: with 4, the display updates every 0.25 s
    /// and shows frames counted times 4.
    /// </summary>
    int frameCount;
    float nextUpdate;
    float updateRate = 4f;
    /// <summary>
    /// Height of the feet above the surface the ground ray hit (negative when below it); a turn is
    /// also accepted while it is between 0 and 1, just after leaving the ground.
    /// </summary>
    float _floorDist;
    /// <summary>
    /// Object under the player last frame and its position then; while standing on the same object,
    /// the player is moved by its displacement, which carries them on moving blocks.
    /// </summary>
    Vector3 _lastBlockPos;
    GameObject _lastBlockHit;

    /// <summary>
    /// Exposes the high-pass cutoff as a property so DOTween can tween it.
    /// </summary>
    public float MusicFrequencyHighPass
    {
        get { return MusicHighPass.cutoffFrequency; }
        set { MusicHighPass.cutoffFrequency = value; }
    }

    /// <summary>
    /// Tweens the music high-pass cutoff to 0 (no filtering) for play, or to 600 Hz, which removes
    /// the low end, for pause and death screens. Any previous filter tween is killed first so only
    /// one drives the cutoff.
    /// </summary>
    public void FadeMusicFrequency(bool inGame, float duration = 0.5f)
    {
        if (_musicFilterTween != null)
        {
            _musicFilterTween.Kill();
            _musicFilterTween = null;
        }

        _musicFilterTween = DOTween.To(() => MusicFrequencyHighPass, v => MusicFrequencyHighPass = v, inGame ? 0f : 600f, duration);
    }

    #region TUTORIAL

    bool _tutorialMode = false;
    int _tutorialStep = 0;

    /// <summary>
    /// Does nothing outside tutorial mode. Otherwise logs and reports the step with a two-digit
    /// prefix, so step 3 named TapToJump becomes "03_TapToJump", stores it and shows its UI. Update
    /// reads _tutorialStep to decide which taps are allowed and where to pause next.
    /// </summary>
    void SetTutorialStep(int val, string prettyName)
    {
        if (!_tutorialMode)
            return;

        Debug.Log("<color=red>Track Tuto Step : " +
                  string.Format("{0:00}_{1}", val, prettyName) +
                  "</color>");

        AnalyticsManager.Instance.TrackDesign("TuotorialStep", null, new Dictionary<string, object> { { "step", string.Format("{0:00}_{1}", val, prettyName) } });
        
        _tutorialStep = val;
        GameView.ShowTutoStep(val);
    }

    #endregion

    #region UNITY


    /// <summary>
    /// Captures the start transforms before any character swap, so every later reset uses the
    /// layout set in the scene.
    /// </summary>
    public void Awake()
    {
        _playerStartPos = MainCharacter.localPosition;
        _boulderStartPos = BoulderTransform.localPosition;
        _cameraStartPos = CameraTransform.localPosition;
        _characterOriginalScale = MainCharacter.localScale;
    }
    /// <summary>
    /// With refresh set, SwapCharacter does nothing until a character has been spawned once;
    /// afterwards it respawns only if the selection changed while disabled. The lighting is then
    /// reapplied with particles.
    /// </summary>
    public void OnEnable()
    {
        SwapCharacter(true);
        SetBGLight(CurrentBG, CurrentAmbience, true);
    }

    /// <summary>
    /// Reapplies the current ambience immediately without touching the snow and fire particles.
    /// </summary>
    public void RefreeshBGLight()
    {
        SetBGLight(CurrentBG, CurrentAmbience, false);
    }

    /// <summary>
    /// Applies an ambience at once, cancelling any fade in progress. With particles enabled,
    /// background 1 turns snow on and background 2 fire; Simulate advances the effect 10 s or 5 s
    /// so it appears already filled, and the other effect is cleared.
    /// </summary>
    public void SetBGLight(int bgIdx, int ambienceIdx, bool updateParticules = true)
    {
        if (LightSequence != null)
        {
            LightSequence.Kill();
            LightSequence = null;
        }

        var ambience = BGTemplates[bgIdx].Ambiences[ambienceIdx];

        BGColor = ambience.BGColor;
        DirectionalLight.color = ambience.LightColor;
        DirectionalLight.intensity = ambience.LightIntensity;
        RenderSettings.ambientLight = ambience.AmbientColor;
        Cam.backgroundColor = BGColor;
        FogMaterial.color = BGColor;
        BoostCharacterLight = ambience.CharacterBoost;

        if (updateParticules)
        {
            bool doSnow = bgIdx == 1;
            bool doFire = bgIdx == 2;
            var em = SnowParticles.emission; em.enabled = doSnow;
            if (doSnow) { SnowParticles.Simulate(10f, false, true); SnowParticles.Play(); }
            else { SnowParticles.Clear(); }
            em = FireParticles.emission; em.enabled = doFire;
            if (doFire) { FireParticles.Simulate(5f, false, true); FireParticles.Play(); }
            else { FireParticles.Clear(); }
        }
    }

    /// <summary>
    /// Fades to a new ambience: every lighting tween is inserted at 4 s and lasts 5 s, so the
    /// change completes 9 s after the call. Fire emission switches at 3.5 s on background 2 and at
    /// 1.5 s otherwise, while snow emission switches immediately. The delayed call ignores time
    /// scale.
    /// </summary>
    public void FadeBGLight(int bgIdx, int ambienceIdx)
    {
        if (LightSequence != null)
        {
            LightSequence.Kill();
            LightSequence = null;
        }

        var ambience = BGTemplates[bgIdx].Ambiences[ambienceIdx];

        LightSequence = DOTween.Sequence();
        LightSequence.Insert(4, DOTween.To(() => BGColor, value => BGColor = value, ambience.BGColor, 5));
        LightSequence.Insert(4, DirectionalLight.DOColor(ambience.LightColor, 5));
        LightSequence.Insert(4, DirectionalLight.DOIntensity(ambience.LightIntensity, 5));
        LightSequence.Insert(4, DOTween.To(() => RenderSettings.ambientLight, value => RenderSettings.ambientLight = value, ambience.AmbientColor, 5));
        LightSequence.Insert(4, DOTween.To(() => BoostCharacterLight, value => BoostCharacterLight = value, ambience.CharacterBoost, 5));
        float delayTime = bgIdx == 2 ? 3.5f : 1.5f;
        LightSequence.Insert(0, DOVirtual.DelayedCall(delayTime, () => 
        {
            var em = FireParticles.emission; em.enabled = bgIdx == 2;
        }, true));
        LightSequence.Play();

        var em2 = SnowParticles.emission; em2.enabled = bgIdx == 1;
    }

    public void UpdateScores()
    {
        ScoreText.Value = GameManager.Instance.CurrentGameScore;
    }

    /// <summary>
    /// Ignored in tutorial mode. It starts the filter fade, then DOTween.PauseAll pauses every
    /// tween including that new fade, so the fade is played again explicitly to let it finish while
    /// everything else stays paused.
    /// </summary>
    public void PauseGameplay()
    {
        if (_tutorialMode)
            return;

        if (!_isPaused)
        {
            FadeMusicFrequency(false, 0.5f);
            PlaySound("Pause", 0.5f);
            _isPaused = true;
            CharacterAnimator.speed = 0;
            DOTween.PauseAll();            
            _musicFilterTween.Play();
        }
    }

    /// <summary>
    /// Ignored in tutorial mode; restores the music filter, the animator speed and every paused
    /// tween.
    /// </summary>
    public void ResumeGameplay()
    {
        if (_tutorialMode)
            return;

        if (_isPaused)
        {
            FadeMusicFrequency(true);
            _isPaused = false;
            CharacterAnimator.speed = 1;
            DOTween.PlayAll();
        }
    }


    /// <summary>
    /// Freezes the animator and all tweens for a tutorial prompt; Update keeps reading input and
    /// calls TutorialResume when the awaited tap arrives.
    /// </summary>
    public void TutorialPause()
    {
        if (!_isTutorialPaused)
        {
            _isTutorialPaused = true;
            CharacterAnimator.speed = 0;
            DOTween.PauseAll();
        }
    }

    public void TutorialResume()
    {
        if (_isTutorialPaused)
        {
            _isTutorialPaused = false;
            CharacterAnimator.speed = 1;
            DOTween.PlayAll();
        }
    }

    #endregion

    /// <summary>
    /// Tears down the current track and builds a new one. It skips the work when a built level is
    /// waiting for StartPlay, or when a tutorial build is asked for outside tutorial mode, unless
    /// ForceRebuild is set. It picks the background, resets all run state, lays the opening
    /// segments, extends the track to 45 blocks and puts the character, boulder and camera in their
    /// intro pose.
    /// </summary>
    public void BuildLevel(bool tutorialMode = false)
    {

        // Prevent from building level in this situation.
        if (!_gameStarted || (tutorialMode && !_tutorialMode))
        {
            if (!ForceRebuild)
                return;
        }
        ForceRebuild = false;
        _tutorialMode = tutorialMode;
        SetTutorialStep(0, "start");
        
        // backgrounds : random or normal (depends on _segmentsCount) ?
        if (!ManualBGMode)
        {
            // The tutorial always uses background 0 with ambience 0; a normal run picks one of the
            // unlocked backgrounds from the save and a random ambience of it.
            if (tutorialMode)
            {
                CurrentBG = 0;
                CurrentAmbience = 0;
            }
            else
            {
                var gameSave = HyperCubeSaveManager.Instance.GameSaveContainer.GameSave;
                if (gameSave.UnlockedBGs.Count== 0) gameSave.AddBG(0); // Fallback bug. Should not happen.
                List<int> unlockedSections = new List<int>(); unlockedSections.AddRange(gameSave.UnlockedBGs);
                CurrentBG = unlockedSections[UnityEngine.Random.Range(0, unlockedSections.Count)];
                CurrentAmbience = UnityEngine.Random.Range(0, BGTemplates[CurrentBG].Ambiences.Length);
            }
        }

        // Without refresh this always compares the saved selection and spawns the selected
        // character if it differs.
        SwapCharacter();


        // Each removal releases the segment's pooled objects and increments _segmentOffset, which
        // is reset below.
        while(LevelSegments.Count>0)
        {
            RemoveFirstSegment();
        }
        
        // RemoveFirstSegment above also hides the entrance when segments existed, so this only
        // matters for a track with no segments.
        if (_entrance != null)
        {
            _entrance.SetActive(false);
            _entrance = null;
        }
        _entrance = BGTemplates[CurrentBG].Entrance;
        _entrance.SetActive(true);

        _fallingBlocks.Clear();
        // Resets every per-run value; _gameStarted goes false, so StartPlay must be called before
        // BuildLevel will run again without ForceRebuild.
        _segmentsCount = 0;
        _camInterpStartX = 0;
        _camInterpEndX = 0;
        _camInterpStartY = 0;
        _camInterpEndY = 0;
        _camInterpStartZ = 0;
        _camInterpEndZ = 0;
        _camStartSize = 17f;
        _camEndSize = 17f;
        _playerCurrentSegment = 0;
        _playerTouchGround = true;
        _playerVSpeed = 0;
        _playerIsDead = false;
        _playerIsSquashed = false;
        _playerWasOut = false;
        _lastFireBallSegment = 0;
        _playerGoingRight = true;
        _segmentOffset = 0;
        _camY = 0;
        _currentBlock = null;
        _lastTorchSegment = 0;
        _lastPeakSegment = 0;
        _hasContinued = false;
        _lastWalkedSegment = 0;
        _gameStarted = false;

        // The fire effect belongs to the character and would otherwise stay lit from the previous
        // run.
        _fireParticles.SetActive(false);
        
        GameManager.Instance.CurrentGameScore = 0;

        // The cursor restarts at the origin and the first segment runs along +z.
        posX = 0f; posY = -3.39f; posZ = 0f;
        _levelGoingRight = true;

        // Fixed tutorial track of straight and hand-made segments. Update's tutorial checks use
        // segment numbers 2 to 6 and 12 and z marks 17, 24, 41.1 and 45.6 that depend on this
        // layout, so changing it moves where those prompts fire.
        if (_tutorialMode)
        {
            AddSegment(LevelSegment.GenerateStraight(5));
            AddSegment(LevelSegment.GenerateStraight(4));


            PatternDef pattern1 = new PatternDef(0, new BlockType[] { BlockType.block, BlockType.empty, BlockType.block, BlockType.block }, false);
            PatternDef pattern2 = new PatternDef(0, new BlockType[] { BlockType.block, BlockType.spikes, BlockType.block, BlockType.block }, false);
            PatternDef pattern3 = new PatternDef(0, new BlockType[] { BlockType.empty, BlockType.empty, BlockType.block, BlockType.block }, false);
            PatternDef pattern4 = new PatternDef(0, new BlockType[] { BlockType.block, BlockType.spikes, BlockType.spikes, BlockType.block }, false);
            AddSegment(LevelSegment.GenerateNew(pattern1, false, true));
            AddSegment(LevelSegment.GenerateNew(pattern2, false, true));
            AddSegment(LevelSegment.GenerateNew(pattern3, false, true));
            AddSegment(LevelSegment.GenerateNew(pattern4, false, true));

            AddSegment(LevelSegment.GenerateStraight(4));
            AddSegment(LevelSegment.GenerateStraight(4));
            PatternDef pattern5 = new PatternDef(0, new BlockType[] { BlockType.block, BlockType.empty, BlockType.block }, false);
            PatternDef pattern6 = new PatternDef(0, new BlockType[] { BlockType.block, BlockType.spikes, BlockType.spikes, BlockType.block }, false);
            AddSegment(LevelSegment.GenerateNew(pattern5, false, true));
            AddSegment(LevelSegment.GenerateNew(pattern6, false, true));

            AddSegment(LevelSegment.GenerateStraight(3));
            AddSegment(LevelSegment.GenerateStraight(5));
        }
        else
        {
            // A normal run opens with two straight segments before the first generated one, with
            // the arguments 3 and 5.
            AddSegment(LevelSegment.GenerateStraight(5));
            AddSegment(LevelSegment.GenerateStraight(4));
            AddSegment(LevelSegment.GenerateNew(3, 5, true));
        }

        // Adds generated segments until the live segments hold at least 45 blocks in total.
        ExtendPath(45, 3,5);
        
        // Tweens from the previous run would otherwise keep moving the transforms reset below.
        if(BoulderTween!=null)
            BoulderTween.Kill();

        if (_turnTween != null)
            _turnTween.Kill();

        BoulderTransform.localPosition = _boulderStartPos;
        MainCharacter.localPosition = _playerStartPos;
        _jumpStartPos = _playerStartPos;

        MainCharacter.localRotation = Quaternion.identity;
        BoulderTransform.localRotation = Quaternion.identity;
        BoulderTransform.gameObject.SetActive(false);

        CameraTransform.localPosition = new Vector3(-5.3f, -8.9f, 5.38f); // Base position for all following updates during the game
        // Seeds the camera interpolation from the base position above so the first frame of play
        // starts from a defined state.
        UpdateCamObjective();
        UpdateCameraPos(_playerStartPos);

        // Intro camera pose; StartPlay tweens it to the play pose (14.7, 14, 14.7), rotation (30,
        // -135, 0) and size 17.
        Cam.transform.localPosition = new Vector3(9f, 21.47f, 8.2f);
        Cam.transform.localEulerAngles = new Vector3(30f, -154.5f, 0);
        Cam.orthographicSize = 20f;

        SetBGLight(CurrentBG, CurrentAmbience, true);
    }

    /// <summary>
    /// True only during a normal run in progress that is not paused and has no dead or finished
    /// player.
    /// </summary>
    public bool CanAutoPauseGame()
    {
        return !this._tutorialMode && !this._isPaused && this._gameStarted && !this._playerIsDead && !this._gameOver;
    }


    /// <summary>
    /// Respawns the character when the saved selection differs from the one spawned: destroys the
    /// old character and boulder, loads the prefab named by the selection from Resources, and uses
    /// the character's alternate boulder or the default one. The body fire effect is recreated as a
    /// child of the new character, positions are restored, and the boulder is hidden until play.
    /// </summary>
    void SwapCharacter( bool refresh = false )
    {
        if (refresh && _instanciatedCharacter == null) return;
        var p = HyperCubeSaveManager.Instance.GameSaveContainer.GameSave;
        if (p.SelectedCharacter != _instanciatedCharacter)
        {
            _instanciatedCharacter = p.SelectedCharacter;
            
            if (MainCharacter != null)
            {
                GameObject.Destroy(MainCharacter.gameObject);
                GameObject.Destroy(BoulderTransform.gameObject);
                BoulderTransform = null;
                MainCharacter = null;
                CharacterAnimator = null;
            }

            
            var cp = Resources.Load(_instanciatedCharacter) as GameObject;
            var cg = Instantiate(cp);
            MainCharacter = cg.transform;
            MainCharacter.SetParent(this.transform, false);
            CharacterAnimator = cg.GetComponent<Animator>();
            var characterScript = cg.GetComponent<CharacterScript>();
            GameObject boulderPrefab = null;
            if (characterScript != null && characterScript.AlternateBoulderPrefab != null)
            {
                boulderPrefab = characterScript.AlternateBoulderPrefab;
            }
            else
            {
                boulderPrefab = Resources.Load("Boulder_Default") as GameObject;
            }
            GameObject bouldercp = Instantiate(boulderPrefab);
            BoulderTransform = bouldercp.transform;
            BoulderTransform.transform.parent = this.gameObject.transform;

            _fireParticles = Instantiate(Resources.Load<GameObject>("BodyFire"), MainCharacter) as GameObject;
            _fireParticles.transform.localScale = Vector3.one;
            _fireParticles.transform.localPosition = new Vector3(0, 0.5f, 0);
            _fireParticles.SetActive(false);
            BoulderTransform.localPosition = _boulderStartPos;
            MainCharacter.localPosition = _playerStartPos;
            MainCharacter.localRotation = Quaternion.identity;
            BoulderTransform.localRotation = Quaternion.identity;
            bouldercp.SetActive(false);

            var ambience = BGTemplates[CurrentBG].Ambiences[CurrentAmbience];
            // The new instance has its own CharacterScript, so the ambience's light boost is
            // pushed to it again.
            BoostCharacterLight = ambience.CharacterBoost;
        }
    }

    /// <summary>
    /// Reports the death with the step it happened at, then rolls _tutorialStep back without
    /// SetTutorialStep, so no step event or UI is sent. After respawning, Resume runs after
    /// resumeDelay in real time, which matters because the tutorial changes Time.timeScale.
    /// </summary>
    internal void RevivePlayerTuto(int restoreSegment, int tutoStep, float resumeDelay = 1.0f)
    {

        Debug.Log("<color=red>Track TutorialDie step" + this._tutorialStep.ToString("00") + "</color>");
        AnalyticsManager.Instance.TrackDesign("TutorialDie",null,new Dictionary<string, object> {{"step",this._tutorialStep.ToString("00")}});

        
        _tutorialStep = tutoStep;

        if (BoulderTween != null)
            BoulderTween.Kill();
        BoulderTransform.gameObject.SetActive(false);

        RestorePlayerOnTrack(restoreSegment);

        DOVirtual.DelayedCall(resumeDelay, Resume, true);
    }

    /// <summary>
    /// Respawns the player above a segment: restoreSegment, or the last walked segment when
    /// negative, is turned from a global number into a list index. An index out of range falls back
    /// to the middle of the list, so with offset 10 and last walked 8 the index -2 becomes Count /
    /// 2. Outside the tutorial that segment and the next are made easy first.
    /// </summary>
    internal void RestorePlayerOnTrack(int restoreSegment = -1)
    {
        FadeMusicFrequency(true,4f);
        if(_tutorialMode)
            GameView.ResumeTutorial();

        if (_fireParticles.activeSelf)
        {
            HyperCubePlatform.Instance.ReportAchievementSignal("continueOnFire", 1);
        }

        int segment;
        if (restoreSegment >= 0)
        {
            segment = restoreSegment - _segmentOffset;
        }
        else
        {
            segment = _lastWalkedSegment - _segmentOffset;
        }

        if (segment < 0 || segment >= LevelSegments.Count)
            segment = LevelSegments.Count / 2;

        var seg = LevelSegments[segment];

        _playerGoingRight = seg.GoingRight;

        if (!_tutorialMode)
        {
            MakeSegmentEasy(seg);

            if (segment + 1 < LevelSegments.Count)
                MakeSegmentEasy(LevelSegments[segment + 1]);
        }

        if (this._turnTween != null)
            this._turnTween.Kill();

        // The player starts 3.5 units above the segment start and falls onto it, since touch
        // ground is cleared below.
        MainCharacter.localPosition = seg.StartPosition + new Vector3(0, 3.5f, 0);
        MainCharacter.localEulerAngles = new Vector3(0, _playerGoingRight ? 0 : 90, 0);

        // A point 40% of the way from the segment start to its end, used as the camera base so the
        // camera interpolation restarts near the player.
        Vector3 fakeEndPosition = seg.StartPosition * 0.6f + seg.EndPosition * 0.4f;
        CameraTransform.localPosition = fakeEndPosition;

        UpdateCamObjective();
        UpdateCameraPos(MainCharacter.localPosition);

        // Converted back to a global number, which Update compares against when entering new
        // segments.
        _playerCurrentSegment = segment + _segmentOffset;
        _playerTouchGround = false;
        _playerVSpeed = 0;
        _playerIsDead = false;
        _playerIsSquashed = false;
        _playerWasOut = false;
        _hasContinued = true;
        CharacterAnimator.SetBool("IsSquashed", false);
        CharacterAnimator.SetBool("TouchGround", false);
        CharacterAnimator.SetFloat("YVel", 0);
        CharacterAnimator.SetBool("IsDead", false);
        CharacterAnimator.Play("Indy_Respawn", 0);
    }

    /// <summary>
    /// Replaces every hazard in a segment with walkable ground: stairs-like hazards become stairs
    /// and any other type not in the kept list becomes a plain block, each with a fresh pooled
    /// object. Saws and cacti are removed and the fireball flag is cleared. blockPosition retraces
    /// AddSegment's cursor so the new objects land where the old ones were.
    /// </summary>
    void MakeSegmentEasy(LevelSegment seg)
    {
        Vector3 blockPosition = seg.StartPosition;
        // Morph all deadly blocks
        foreach (LevelBlock block in seg.Blocks)
        {
            // Removing it from the pending list means TriggerFallingBlocks will not drop it later.
            if (block.IsFalling)
            {
                _fallingBlocks.Remove(block);
            }
            if (block.Type == BlockType.stairs || block.Type == BlockType.block || block.Type == BlockType.sawStairs 
                || block.Type == BlockType.sawBlock || block.Type == BlockType.empty)
            {
                // Never touch stairs without 3d model.
            }
            else
            {
                if (block.AssociatedBlock != null)
                {
                    // The old object is released only while its BlockScript still refers to this
                    // block, so an object now bound to another block is left alone; DOKill first
                    // stops any movement tween on it.
                    var bs = block.AssociatedBlock.GetComponentInChildren<BlockScript>();
                    if (bs.Block == block)
                    {
                        var go = block.AssociatedBlock.gameObject;
                        go.transform.DOKill();
                        ObjectPool.Release(go);   
                    }
                }

                GameObject newObject = null;
                if (block.Type == BlockType.emptyStairs || block.Type == BlockType.fallingStairs)
                {
                    block.Type = BlockType.stairs;
                    newObject = AllocateBlock(BlockType.stairs, seg.GoingRight, block.BG);
                }
                else
                {
                    block.Type = BlockType.block;
                    newObject = AllocateBlock(BlockType.block, seg.GoingRight, block.BG);
                }
                if (block.Type == BlockType.slow)
                {
                    newObject.transform.localEulerAngles = new Vector3(0, 0, 0);
                }
                else
                {
                    newObject.transform.localEulerAngles = new Vector3(0, seg.GoingRight ? -90 : 0, 0);
                }
                var newScript = newObject.GetComponentInChildren<BlockScript>();
                newScript.Block = block;
                newObject.transform.localPosition = blockPosition;
                newObject.SetActive(true);
                block.AssociatedBlock = newObject;
            }

            // Stairs-like blocks drop the cursor by 1.1, matching AddSegment, so later blocks keep
            // their original height.
            if (block.Type == BlockType.stairs || block.Type == BlockType.emptyStairs || block.Type == BlockType.sawStairs || block.Type == BlockType.fallingStairs)
                blockPosition.y -= 1.1f;

            if (seg.GoingRight)
                blockPosition.z += BlockSize;
            else
                blockPosition.x += BlockSize;
        }
        foreach (GameObject saw in seg.Saws)
        {
            saw.transform.DOKill();
            ObjectPool.Release(saw);
        }
        seg.Saws.Clear();
        // Cacti are also removed from Elements, so RemoveFirstSegment does not release them a
        // second time.
        foreach (GameObject cactus in seg.Cactus)
        {
            seg.Elements.Remove(cactus);
            ObjectPool.Release(cactus);
        }
        seg.Cactus.Clear();
        seg.HasFireBall = false;
    }
    /// <summary>
    /// Clears the game-over state so Update runs again, then drops the boulder from 30 units above
    /// the current segment's start to 4 above it in 1 s, straightening its rotation on the way. The
    /// drop's OnComplete restarts the hopping chase, and at 0.98 s, just before impact, a camera
    /// shake and sound play outside the tutorial.
    /// </summary>
    internal void Resume()
    {
        _gameOver = false;
        if (BoulderTween != null)
            BoulderTween.Kill();

        LevelSegment seg = LevelSegments[_playerCurrentSegment - _segmentOffset];
        BoulderTransform.localPosition = seg.StartPosition + Vector3.up * 30;
        BoulderTransform.localEulerAngles = new Vector3(UnityEngine.Random.Range(-20f, 20f), UnityEngine.Random.Range(-20f, 20f), UnityEngine.Random.Range(-20f, 20f));
        BoulderTransform.gameObject.SetActive(true);
        BoulderTween = DOTween.Sequence();
        BoulderTween.Append(BoulderTransform.DOLocalMoveY(seg.StartPosition.y + 4f, 1f).SetEase(Ease.InQuad).OnComplete(UpdateBoulder));
        BoulderTween.Insert(0, BoulderTransform.DOLocalRotate(Vector3.zero, 1f));
        BoulderTween.Insert(0, DOVirtual.DelayedCall(0.98f, () =>
        {
            if (!_tutorialMode)
            {
                CameraShakeRoot.localPosition = Vector3.zero;
                CameraShakeRoot.DOShakePosition(0.3f, 0.25f, 20);
                PlaySound("BoulderFalls", 1f); 
            }
        }, true));
        CharacterAnimator.Play("Indy_Run", 0);
    }


    /// <summary>
    /// Starts the run: clears both pause flags and restarts every tween from the beginning,
    /// including moving blocks and saws built during BuildLevel. The boulder begins hopping after 1
    /// s from its start position, the music opens up over 4 s and the camera tweens from the intro
    /// pose to the play pose.
    /// </summary>
    public void StartPlay()
    {
        _isPaused = false;
        _isTutorialPaused = false;
        CharacterAnimator.speed = 1;
        DOTween.RestartAll(true);
        BoulderTween = DOTween.Sequence();
        BoulderTween.Append(DOVirtual.DelayedCall(1f, UpdateBoulder, true));
        _gameOver = false;
        _gameStarted = true;

        FadeMusicFrequency(true, 4f);
        UpdateScores();
        Cam.transform.DOLocalMove(new Vector3(14.7f, 14, 14.7f), 1f).SetEase(Ease.OutQuad);
        Cam.transform.DOLocalRotate(new Vector3(30, -135, 0), 1f).SetEase(Ease.OutQuad);
        Cam.DOOrthoSize(17f, 1.5f).SetEase(Ease.OutQuad);
    }

    void Start()
    {
        // Pattern table: each entry gives a block sequence and a flag to PatternDef, and its
        // AppearAt value gates when SelectRandomPattern may choose it, so entries listed with 0
        // are available from the first segment.
        _patterns = new List<PatternDef>();
        _patterns.Add(new PatternDef(25, new BlockType[] { BlockType.movingBlock, BlockType.empty }, false));
        _patterns.Add(new PatternDef(25, new BlockType[] { BlockType.movingBlock, BlockType.empty, BlockType.empty }, false));
        _patterns.Add(new PatternDef(25, new BlockType[] { BlockType.movingBlock, BlockType.movingBlock, BlockType.empty, BlockType.empty }, false));
        _patterns.Add(new PatternDef(70, new BlockType[] { BlockType.movingBlock, BlockType.movingBlock, BlockType.empty, BlockType.empty, BlockType.empty }, false));
        _patterns.Add(new PatternDef(100, new BlockType[] { BlockType.movingBlock, BlockType.empty, BlockType.empty, BlockType.empty, BlockType.empty }, false));
        _patterns.Add(new PatternDef(100, new BlockType[] { BlockType.sawBlock, BlockType.sawBlock, BlockType.movingBlock, BlockType.empty }, false));
        _patterns.Add(new PatternDef(100, new BlockType[] { BlockType.movingBlock, BlockType.empty, BlockType.sawBlock, BlockType.sawBlock }, false));
        _patterns.Add(new PatternDef(140, new BlockType[] { BlockType.movingBlock, BlockType.empty, BlockType.movingBlock, BlockType.empty }, false));
        _patterns.Add(new PatternDef(140, new BlockType[] { BlockType.movingBlock, BlockType.empty, BlockType.movingBlock, BlockType.empty, BlockType.empty }, false));
        _patterns.Add(new PatternDef(140, new BlockType[] { BlockType.movingBlock, BlockType.empty, BlockType.empty, BlockType.movingBlock, BlockType.empty }, false));
        _patterns.Add(new PatternDef(50, new BlockType[] { BlockType.fallingBlock, BlockType.fallingBlock }, false));
        _patterns.Add(new PatternDef(50, new BlockType[] { BlockType.fallingBlock, BlockType.fallingBlock, BlockType.fallingBlock }, false));
        _patterns.Add(new PatternDef(50, new BlockType[] { BlockType.fallingBlock, BlockType.fallingBlock, BlockType.spikes }, false));
        _patterns.Add(new PatternDef(50, new BlockType[] { BlockType.spikes, BlockType.fallingBlock, BlockType.fallingBlock }, false));
        _patterns.Add(new PatternDef(50, new BlockType[] { BlockType.slow, BlockType.fallingBlock, BlockType.fallingBlock }, false));
        _patterns.Add(new PatternDef(50, new BlockType[] { BlockType.block, BlockType.fallingBlock, BlockType.block }, true));
        _patterns.Add(new PatternDef(70, new BlockType[] { BlockType.fallingBlock, BlockType.fallingBlock, BlockType.block, BlockType.fallingBlock, BlockType.fallingBlock }, false));
        _patterns.Add(new PatternDef(70, new BlockType[] { BlockType.fallingBlock, BlockType.block, BlockType.fallingBlock, BlockType.fallingBlock, BlockType.fallingBlock }, false));
        _patterns.Add(new PatternDef(70, new BlockType[] { BlockType.fallingBlock, BlockType.fallingBlock, BlockType.fallingBlock, BlockType.block, BlockType.fallingBlock }, false));
        _patterns.Add(new PatternDef(70, new BlockType[] { BlockType.fallingBlock }, false));
        _patterns.Add(new PatternDef(70, new BlockType[] { BlockType.block, BlockType.fallingBlock, BlockType.fallingBlock }, true));
        _patterns.Add(new PatternDef(30, new BlockType[] { BlockType.block }, true));
        _patterns.Add(new PatternDef(30, new BlockType[] { BlockType.block, BlockType.block }, true));
        _patterns.Add(new PatternDef(30, new BlockType[] { BlockType.block, BlockType.block, BlockType.block }, true));
        _patterns.Add(new PatternDef(30, new BlockType[] { BlockType.block, BlockType.spikes }, true));
        _patterns.Add(new PatternDef(30, new BlockType[] { BlockType.block, BlockType.spikes, BlockType.block }, true));
        _patterns.Add(new PatternDef(30, new BlockType[] { BlockType.slow, BlockType.slow, BlockType.block }, true));
        _patterns.Add(new PatternDef(30, new BlockType[] { BlockType.block, BlockType.slow, BlockType.block }, true));
        _patterns.Add(new PatternDef(30, new BlockType[] { BlockType.empty, BlockType.empty, BlockType.block }, true));
        _patterns.Add(new PatternDef(40, new BlockType[] { BlockType.block, BlockType.fallingBlock, BlockType.fallingBlock }, true));
        _patterns.Add(new PatternDef(40, new BlockType[] { BlockType.block, BlockType.empty, BlockType.empty }, true));
        _patterns.Add(new PatternDef(40, new BlockType[] { BlockType.block, BlockType.spikes, BlockType.spikes }, true));
        _patterns.Add(new PatternDef(20, new BlockType[] { BlockType.sawBlock, BlockType.sawBlock }, false));
        _patterns.Add(new PatternDef(20, new BlockType[] { BlockType.sawBlock, BlockType.sawBlock, BlockType.sawBlock }, false));
        _patterns.Add(new PatternDef(20, new BlockType[] { BlockType.sawBlock, BlockType.sawBlock, BlockType.sawBlock, BlockType.sawBlock }, false));
        _patterns.Add(new PatternDef(20, new BlockType[] { BlockType.sawBlock, BlockType.sawBlock, BlockType.empty, BlockType.block }, false));
        _patterns.Add(new PatternDef(20, new BlockType[] { BlockType.sawBlock, BlockType.sawBlock, BlockType.slow }, false));
        _patterns.Add(new PatternDef(35, new BlockType[] { BlockType.sawBlock, BlockType.sawBlock, BlockType.block, BlockType.sawBlock, BlockType.sawBlock }, false));
        _patterns.Add(new PatternDef(35, new BlockType[] { BlockType.sawBlock, BlockType.sawBlock, BlockType.empty, BlockType.sawBlock, BlockType.sawBlock }, false));
        _patterns.Add(new PatternDef(35, new BlockType[] { BlockType.empty, BlockType.empty, BlockType.sawBlock, BlockType.sawBlock }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.block, BlockType.block }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.block }, false));
        _patterns.Add(new PatternDef(0, new BlockType[0], false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.empty }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.spikes }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.slow }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.empty, BlockType.block, BlockType.block, BlockType.spikes }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.slow, BlockType.block, BlockType.slow }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.empty, BlockType.empty }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.spikes, BlockType.spikes }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.slow, BlockType.slow }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.slow, BlockType.spikes }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.slow, BlockType.empty }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.empty, BlockType.spikes }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.empty, BlockType.empty, BlockType.block, BlockType.empty }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.empty, BlockType.block, BlockType.empty, BlockType.empty }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.spikes, BlockType.spikes, BlockType.block, BlockType.spikes }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.empty, BlockType.empty, BlockType.block, BlockType.empty }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.empty, BlockType.block, BlockType.empty, BlockType.empty }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.spikes, BlockType.block, BlockType.spikes, BlockType.block, BlockType.spikes }, false));
        _patterns.Add(new PatternDef(0, new BlockType[] { BlockType.empty, BlockType.empty, BlockType.block, BlockType.spikes }, false));
        _patterns.Add(new PatternDef(10, new BlockType[] { BlockType.spikes, BlockType.spikes, BlockType.spikes, BlockType.block }, false));
        _patterns.Add(new PatternDef(10, new BlockType[] { BlockType.spikes, BlockType.empty, BlockType.empty }, false));
        _patterns.Add(new PatternDef(10, new BlockType[] { BlockType.slow, BlockType.slow, BlockType.slow, BlockType.block }, false));
        _patterns.Add(new PatternDef(10, new BlockType[] { BlockType.slow, BlockType.spikes, BlockType.slow, BlockType.block }, false));

        // Fixes the target frame rate at 60 with vsync off, and starts the fps display timer now.
        Application.targetFrameRate = 60;
        QualitySettings.vSyncCount = 0;
        nextUpdate = Time.time;

        // Isometric camera axes: one along the diagonal the zig-zag track advances on, one across
        // it.
        _camYAxis = new Vector3(1, 0, 1);
        _camXAxis = new Vector3(-1, 0, 1);
        _camYAxis.Normalize();
        _camXAxis.Normalize();

        // One pool set per background template, with the counts passed to each pool constructor.
        BGPools = new BGPool[BGTemplates.Length];
        for (int i = 0; i < BGTemplates.Length; i++)
        {
            BGPools[i].BlockPool = new MultiObjectPool(BGTemplates[i].BlockTemplates, 15, 20);
            BGPools[i].PillarsPool = new MultiObjectPool(BGTemplates[i].PillarsTemplate, 10, 20);
            BGPools[i].PeaksPool = new MultiObjectPool(BGTemplates[i].PeaksTemplate, 10, 20);
            BGPools[i].StairsPool = new ObjectPool(BGTemplates[i].StairsTemplate, 15, 20);
            BGPools[i].SpikePool = new ObjectPool(BGTemplates[i].SpikeTemplate, 15, 20);
            BGPools[i].SlowPool = new ObjectPool(BGTemplates[i].SlowTemplate, 10, 20);
            BGPools[i].TurnBlockPool = new ObjectPool(BGTemplates[i].TurnBlockTemplate, 15, 20);
            BGPools[i].TorchesPool = new MultiObjectPool(BGTemplates[i].Torches, 2, 5);
        }

        FireBallWarningPool = new ObjectPool(FireBallWarningTemplate, 10, 20);
        BlockRailPool = new ObjectPool(BlockRailTemplate, 10, 20);
        CactusPool = new ObjectPool(CactusTemplate, 5, 10);
        StairsRailPool = new ObjectPool(StairsRailTemplate, 10, 20);
        SawPool = new ObjectPool(SawTemplate, 10, 20);
        CoinPool = new ObjectPool(CoinTemplate, 2, 10);

        // Marks the game over and forces the build, so the first BuildLevel runs and nothing moves
        // until StartPlay.
        _gameOver = true;
        ForceRebuild = true;
        if (GameManager.Instance.TutorialModeIsOn)
        {
            GameManager.Instance.ForceTutorialMode();
        }
        BuildLevel(GameManager.Instance.TutorialModeIsOn);
        UpdateScores();

        // Initialises every OutlineMesh under this object, including inactive ones.
        List<OutlineMesh> outlines = new List<OutlineMesh>();
        GetComponentsInChildren<OutlineMesh>(true, outlines);
        foreach (OutlineMesh outline in outlines)
        {
            outline.Init(false);
        }

        GC.Collect();
    }

    /// <summary>
    /// Plans the boulder's next hop: it finds the block under the boulder by casting down from 10
    /// units above; on a miss it restarts from the first segment if the boulder is nearer its start
    /// than the last segment's end, and otherwise stops without a new hop. It then walks forward to
    /// the next plain landing block, counting steps in h, and builds an arc tween that calls this
    /// method again on completion.
    /// </summary>
    void UpdateBoulder()
    {
        BoulderTransform.gameObject.SetActive(true);
        RaycastHit hit;

        Vector3 pos = BoulderTransform.localPosition;
        float rayTestHeight = 10;

        LevelSegment seg;
        BlockScript blockScript;
        if (Physics.Raycast(pos + new Vector3(0, rayTestHeight, 0), new Vector3(0, -1, 0), out hit))
        {
            blockScript = hit.collider.gameObject.GetComponentInChildren<BlockScript>();
            seg = blockScript.Block.Segment;
        }
        else
        {
            float distfirstsegment = (pos - LevelSegments[0].StartPosition).sqrMagnitude;
            float distlastsegment = (pos - LevelSegments[LevelSegments.Count - 1].EndPosition).sqrMagnitude;
            // When the boulder is nearer the last segment's end there is no hop, which ends the
            // chase.
            if (distfirstsegment < distlastsegment && LevelSegments != null && LevelSegments.Count > 0)
            {
                seg = LevelSegments[0];
                blockScript = seg.Blocks[0].AssociatedBlock.GetComponent<BlockScript>();
            }
            else
            {
                return;
            }
        }
        // Find the next path that is not an empty
        int blockIdx = Array.IndexOf(seg.Blocks, blockScript.Block);
        int segIdx = LevelSegments.IndexOf(seg);

        int h = 0;
        LevelBlock nextBlock = null;
        while (nextBlock == null)
        {
            // h counts every block stepped over, including the landing block, so the flight covers
            // h block lengths.
            h++;
            blockIdx++;
            
            // Walking past a segment's last block moves to block 0 of the next segment; running
            // out of segments stops the chase.
            if (blockIdx >= seg.Blocks.Length)
            {
                segIdx++;
                blockIdx = 0;
                if (segIdx >= LevelSegments.Count)
                    return;
                seg = LevelSegments[segIdx];
            }
            LevelBlock b = seg.Blocks[blockIdx];
            // Only solid blocks without a cactus qualify as landing spots: gaps, stairs-like, saw,
            // falling and moving blocks are skipped.
            if (b.Type != BlockType.empty && b.Type != BlockType.emptyStairs 
                && b.Type != BlockType.stairs && b.Type != BlockType.sawBlock 
                && b.Type != BlockType.sawStairs && b.Type != BlockType.fallingBlock 
                && b.Type != BlockType.fallingStairs && b.Type != BlockType.movingBlock && !b.Cactus)
            {
                nextBlock = b;
            }
        }

        // The hop takes as long as the player needs to run the same distance on flat ground; with
        // h = 2, BlockSize 3.4 and speed 1 that is 6.8 s.
        float time = h * BlockSize / PlayerSpeed;
        Vector3 pos2 = nextBlock.AssociatedBlock.transform.localPosition;

        // The boulder's target is 5 units above the landing block.
        pos2.y += 5;
        float dx = pos2.x - pos.x;
        float dz = pos2.z - pos.z;
        // The path axis with the larger travel picks which way the boulder rolls.
        bool horizontalJump = dz > dx;

        BoulderTween = DOTween.Sequence();

        // A one-block hop rises only 1 unit over the midpoint with sine easing; longer hops rise h
        // units, so h = 3 peaks 3 units above the midpoint, with quad easing.
        if (h == 1)
        {
            Vector3 peakPos = (pos2 + pos) * 0.5f;
            peakPos.y += 1;

            BoulderTween.Insert(0, BoulderTransform.DOLocalMoveX(pos2.x, time).SetEase(Ease.Linear));
            BoulderTween.Insert(0, BoulderTransform.DOLocalMoveZ(pos2.z, time).SetEase(Ease.Linear));
            BoulderTween.Insert(0, BoulderTransform.DOLocalMoveY(peakPos.y, time * 0.5f).SetEase(Ease.InOutSine));
            BoulderTween.Insert(time * 0.5f, BoulderTransform.DOLocalMoveY(pos2.y, time * 0.5f).SetEase(Ease.InOutSine));
        }
        else
        {
            Vector3 peakPos = (pos2 + pos) * 0.5f;
            peakPos.y += h * 1f;

            BoulderTween.Insert(0, BoulderTransform.DOLocalMoveX(pos2.x, time).SetEase(Ease.Linear));
            BoulderTween.Insert(0, BoulderTransform.DOLocalMoveZ(pos2.z, time).SetEase(Ease.Linear));
            BoulderTween.Insert(0, BoulderTransform.DOLocalMoveY(peakPos.y, time * 0.5f).SetEase(Ease.OutQuad));
            BoulderTween.Insert(time * 0.5f, BoulderTransform.DOLocalMoveY(pos2.y, time * 0.5f).SetEase(Ease.InQuad));
        }

        // One relative 90-degree roll per block crossed, spread evenly over the hop.
        float step = time / h;
        for (int i = 0; i < h; ++i)
        {
            var rot = (horizontalJump) ? Quaternion.Euler(90, 0, 0) : Quaternion.Euler(0, 0, -90);
            BoulderTween.Insert(i * step, BoulderTransform.DOLocalRotateQuaternion(rot, step).SetEase(Ease.Linear).SetRelative(true));
        }

        BoulderTween.OnComplete(UpdateBoulder);
    }

    /// <summary>
    /// Adds segments until the live segments hold at least cpt blocks. The chance of a random
    /// segment built from min and max instead of a pattern falls from 0.5 at the start to 0.15
    /// after 100 segments, so at segment 50 it is 0.325. Every 25th segment switches to a different
    /// background unless ManualBGMode is set, then adds a 3-block straight.
    /// </summary>
    void ExtendPath(int cpt, int min, int max)
    {
        int sectionNb = 0;
        foreach(LevelSegment seg in LevelSegments)
        {
            sectionNb += seg.Blocks.Length;
        }
        while(sectionNb<cpt)
        {
            LevelSegment newSeg;
            
            // _segmentsCount / 100 clamped to 0..1 sets how far along the difficulty ramp
            // generation is.
            float progression = Mathf.Clamp01(_segmentsCount / 100f);

            if (UnityEngine.Random.value < Mathf.Lerp(0.5f, 0.15f, progression))
                newSeg = LevelSegment.GenerateNew(min, max, false, CurrentBG == 3);
            else
            {
                newSeg = LevelSegment.GenerateNew(SelectRandomPattern(), CurrentBG == 3, false);
            }

            AddSegment(newSeg);
            sectionNb += newSeg.Blocks.Length;
            // The segment that reaches a multiple of 25 keeps the old background; the straight
            // added after the switch is built in the new one, because AddSegment stamps CurrentBG
            // into each block.
            if (_segmentsCount % 25 == 0)
            {

                if (!this.ManualBGMode)
                {

                    int previousBG = CurrentBG;
                    // Rerolls until the background differs from the previous one, then fades the
                    // lighting to it.
                    do
                    {
                        CurrentBG = UnityEngine.Random.Range(0, BGTemplates.Length);
                        CurrentAmbience = UnityEngine.Random.Range(0, BGTemplates[CurrentBG].Ambiences.Length);
                    } while (CurrentBG == previousBG);

                    FadeBGLight(CurrentBG, CurrentAmbience);
                }

                newSeg = LevelSegment.GenerateStraight(3);
                AddSegment(newSeg);
                sectionNb += newSeg.Blocks.Length;
            }
        }
    }

    /// <summary>
    /// Picks uniformly among eligible patterns: it counts the patterns whose AppearAt is at most
    /// _segmentsCount, draws an index below that count and returns the eligible pattern at that
    /// position in list order. With 12 eligible patterns and a draw of 4, the fifth eligible entry
    /// is returned.
    /// </summary>
    PatternDef SelectRandomPattern()
    {
        int eligiblePatterns = 0;
        for (int i = 0; i < _patterns.Count; i++)
        {
            if (_patterns[i].AppearAt <= _segmentsCount)
                eligiblePatterns++;
        }

        int randomPick = UnityEngine.Random.Range(0, eligiblePatterns);
 
        int globalPattern = 0;
        for (int i = 0; i < _patterns.Count; i++)
        {
            if (_patterns[i].AppearAt <= _segmentsCount)
            {
                globalPattern++;
                if (globalPattern > randomPick)
                {
                    return _patterns[i];
                }
            }
        }

        // Reached only when no pattern is eligible; then any pattern may be returned.
        return _patterns[UnityEngine.Random.Range(0, _patterns.Count)];
    }

    bool IsSegmentInBound(int index)
    {
        return index >= 0 && index < LevelSegments.Count;
    }

    /// <summary>
    /// Chooses where the camera heads next: the first segment 1 to 3 ahead that carries a fireball,
    /// otherwise the segment 2 ahead, and nothing changes when neither exists. It measures the
    /// zig-zag spread of the segments up to the target to choose the zoom, and records the current
    /// camera position as the start of the interpolation.
    /// </summary>
    void UpdateCamObjective()
    {
        int curseg = _playerCurrentSegment - _segmentOffset;

        LevelSegment fireball = null;
        int fireballSegment = 0;
        for (int i = 1; i < 4; ++i)
        {
            if (IsSegmentInBound(curseg + i) && LevelSegments[curseg + i].HasFireBall)
            {
                fireballSegment = curseg + i;
                fireball = LevelSegments[fireballSegment];
                break;
            }
        }
        if (fireball == null && IsSegmentInBound(curseg + 2))
        {
            fireballSegment = curseg + 2;
            fireball = LevelSegments[curseg + 2];
        }

        if (fireball == null)
            return;

        int cumHeight = 0;
        int minHeight = 0;
        int maxHeight = 0;
        for (int i = curseg; i <= fireballSegment; ++i)
        {
            // Adds each segment's length plus one with a sign alternating by index parity and
            // keeps the range reached. From index 0 with lengths 4, 3, 5 the running values are 5,
            // 1, 6, so the spread is 6 - 0 = 6.
            cumHeight += (LevelSegments[i].Blocks.Length + 1) * ((i % 2 == 0) ? 1 : -1);
            minHeight = Math.Min(minHeight, cumHeight);
            maxHeight = Math.Max(maxHeight, cumHeight);
        }
        cumHeight = Math.Max(minHeight, maxHeight) - Math.Min(minHeight, maxHeight);

        // Without a fireball, spreads under 10 are ignored so the zoom stays at the base size.
        if (!fireball.HasFireBall && cumHeight < 10)
            cumHeight = 0;

        Vector3 objective;
        if (fireball.HasFireBall)
        {
            objective = fireball.StartPosition * 0.5f + fireball.EndPosition * 0.5f;
        }
        else
        {
            objective = fireball.StartPosition * 0.5f + fireball.EndPosition * 0.5f;
        }

        _camInterpStartY = Vector3.Dot(CameraTransform.localPosition, _camYAxis);
        _camInterpStartX = Vector3.Dot(CameraTransform.localPosition, _camXAxis);
        _camInterpStartZ = CameraTransform.localPosition.y;
        _camStartSize = Camera.orthographicSize;
        _camInterpEndY = Vector3.Dot(objective, _camYAxis);
        _camInterpEndX = Vector3.Dot(objective, _camXAxis);
        _camInterpEndZ = objective.y;
        // Base size 17 grows by one unit per unit of spread above 6, so a spread of 12 gives 23.
        _camEndSize = 17f + Math.Max(0, cumHeight - 6) * 1f;
    }
    

    /// <summary>
    /// Builds a segment in the scene at the cursor: assigns its index, spaces fireballs, adds a
    /// torch or peak decoration, rewrites the first, second and last block types, places a coin,
    /// allocates and orients each block's pooled object and resizes its collider, adds saw rails
    /// and saws, pillars and moving block tweens, then records the end position and flips the level
    /// direction for the next segment.
    /// </summary>
    void AddSegment(LevelSegment levelSegment)
    {
        int segmentIdx = _segmentsCount;
        _segmentsCount++;

        // Fireballs need at least two segments between them: with the last one at 10, a fireball
        // on 11 is removed and one on 12 is kept.
        if (levelSegment.HasFireBall)
        {
            if (segmentIdx - _lastFireBallSegment < 2)
            {
                levelSegment.HasFireBall = false;
            } 
            else
            {
                _lastFireBallSegment = segmentIdx;
                
            }
        }

        // A torch is placed near the segment start, 0.5 to 2.5 units below the cursor, pushed 4 to
        // 7 units along the axis the new segment does not run on and pulled back up to 2 units
        // along its own axis.
        if (segmentIdx - _lastTorchSegment > 5 && levelSegment.Blocks.Length >= 4)
        {
            Vector3 torchPosition = new Vector3(posX, posY - UnityEngine.Random.Range(0.5f, 2.5f), posZ);
            Vector3 segmentDirection1 = !_levelGoingRight ? new Vector3(0, 0, 1) : new Vector3(1, 0, 0);
            Vector3 segmentDirection2 = _levelGoingRight ? new Vector3(0, 0, 1) : new Vector3(1, 0, 0);


            torchPosition = torchPosition + (segmentDirection1 * UnityEngine.Random.Range(4f, 7f)) - (segmentDirection2 * UnityEngine.Random.Range(0f, 2f));
            GameObject torch = BGPools[CurrentBG].TorchesPool.Instantiate();
            torch.transform.SetParent(this.transform, false);
            torch.transform.localPosition = torchPosition;
            torch.SetActive(true);
            levelSegment.Elements.Add(torch);
            _lastTorchSegment = segmentIdx;
        }
        else if (segmentIdx - _lastTorchSegment > 1 && LevelSegments.Count > 0)
        {
            // Otherwise a decorative peak is placed, offset backwards by the previous segment's
            // length clamped to 2.5..4 and forwards by this segment's length likewise, each scaled
            // by 0.7 to 1.2 and BlockSize; a previous length of 3 gives 7.1 to 12.2 units.
            Vector3 torchPosition = new Vector3(posX, posY - UnityEngine.Random.Range(-1.5f, 1.5f), posZ);

            Vector3 lastSegmentDirection = !_levelGoingRight ? new Vector3(0, 0, 1) : new Vector3(1, 0, 0);
            Vector3 currentSegmentDirection = _levelGoingRight ? new Vector3(0, 0, 1) : new Vector3(1, 0, 0);
            float rand1 = UnityEngine.Random.Range(0.7f, 1.2f);
            float rand2 = UnityEngine.Random.Range(0.7f, 1.2f);
            float lastOffset = Mathf.Max(2.5f, Mathf.Min(LevelSegments[LevelSegments.Count - 1].Blocks.Length, 4)) * rand1 * BlockSize * -1;
            float curOffset = Mathf.Max(2.5f, Mathf.Min(levelSegment.Blocks.Length, 4)) * rand2 * BlockSize * 1;
            Vector3 position = torchPosition + ((lastSegmentDirection * lastOffset) + currentSegmentDirection * (curOffset));
            GameObject peakk = BGPools[CurrentBG].PeaksPool.Instantiate(position, Quaternion.identity, this.transform);
            peakk.SetActive(true);

            levelSegment.Elements.Add(peakk);
        }

        // The segment is listed before its blocks are built, so the pillar test below sees the
        // list count including it.
        LevelSegments.Add(levelSegment);
        levelSegment.StartPosition = new Vector3(posX, posY, posZ);
        levelSegment.GoingRight = _levelGoingRight;
        


        List<Vector3> sawPath = null;
        float sawHeight = 3.5f;

        // The last block is rewritten with a chance that shrinks as the run goes on:
        // Random.Range(0, 100) must exceed _segmentsCount, which is 59 in 100 at segment 40 and
        // never after 99. It becomes spikes 30% of the time, and always a plain block on fireball
        // segments or in the tutorial.
        if (levelSegment.Blocks.Length > 0 && UnityEngine.Random.Range(0, 100) > _segmentsCount)
        {
            levelSegment.Blocks[levelSegment.Blocks.Length - 1].Type = UnityEngine.Random.value > 0.3f || levelSegment.HasFireBall ||  this._tutorialMode ? BlockType.block : BlockType.spikes;
        }

        // The second block follows the same 30% spikes rule in every segment longer than one
        // block.
        if (levelSegment.Blocks.Length > 1)
        {
            levelSegment.Blocks[1].Type = UnityEngine.Random.value > 0.3 || levelSegment.HasFireBall || this._tutorialMode ? BlockType.block : BlockType.spikes;
        }

        // The first block is always the corner tile the player turns on; Update lights it when the
        // turn is made.
        if (levelSegment.Blocks.Length > 0)
        {
            levelSegment.Blocks[0].Type = BlockType.turnBlock;
        }
        

        GameConfig config = LocalRegistryManager.GetLocalRegistry().Config;

        GameObject newCoin = null;
        int coinIdx = -1;
        float coinHeight = 0;
        // Outside the tutorial a coin appears every CoinsSegmentRate segments; since
        // _segmentsCount was already incremented, a rate of 10 puts coins on the 10th, 20th and
        // later segments.
        if (!this._tutorialMode && _segmentsCount % config.CoinsSegmentRate == 0 && _segmentsCount > 0)
        {
            FindCoinPlacement(levelSegment, out coinIdx, out coinHeight);

            newCoin = CoinPool.Instantiate();
            newCoin.transform.parent = this.transform;
            newCoin.GetComponent<Animator>().SetBool("IsCollected", false);
            newCoin.SetActive(true);
            levelSegment.Coins.Add(newCoin);
            levelSegment.Elements.Add(newCoin);
        }

        List<GameObject> inMovement = new List<GameObject>();

        // Seconds per unit of travel for moving blocks: 0.5 by default; past 200 segments half the
        // segments use 0.15, and past 100 another half-chance gives 0.25. An 8-unit swing at 0.5
        // takes 4 s each way.
        float movingZ = 0.5f;
        if (_segmentsCount > 200 && UnityEngine.Random.value > 0.5f)
            movingZ = 0.15f;
        else if (_segmentsCount > 100 && UnityEngine.Random.value > 0.5f)
            movingZ = 0.25f;

        for (int i = 0; i < levelSegment.Blocks.Length; i++)
        {
            levelSegment.Blocks[i].BG = CurrentBG;
            // The coin takes the block it sits over; a cactus flagged on that block is not
            // spawned.
            if (i == coinIdx)
            {
                newCoin.transform.localPosition = new Vector3(posX, posY + coinHeight, posZ);
            }
            else
            {
                if (levelSegment.Blocks[i].Cactus)
                {
                    Quaternion cactRotation = Quaternion.Euler(0, 90f * UnityEngine.Random.Range(0, 4), 0);
                    float cactHeight = 1.85f;
                    // Cacti sit 1.85 above the cursor, or 3.5 with 70% chance on plain blocks the
                    // segment reports as double-jumpable.
                    if (levelSegment.CanBeDoubleJumped(i) && levelSegment.Blocks[i].Type == BlockType.block && UnityEngine.Random.value < 0.7f)
                    {
                        cactHeight = 3.5f;
                    }
                    GameObject cactus = CactusPool.Instantiate(new Vector3(posX, posY + cactHeight, posZ)
                                                                    , cactRotation, this.transform);
                    cactus.SetActive(true);
                    levelSegment.Elements.Add(cactus);

                    levelSegment.Cactus.Add(cactus);
                }
            }



            var cblock = levelSegment.Blocks[i];
            // Despite the names, previousIsEmpty and previousIsMoving look at the block after i,
            // which lies further along the path, and the next ones at the block before i; the
            // collider widening below relies on this.
            bool previousIsEmpty = i < levelSegment.Blocks.Length - 1 && levelSegment.Blocks[i + 1].IsEmpty;
            bool nextIsEmpty = i > 0 && levelSegment.Blocks[i - 1].IsEmpty;
            bool previousIsMoving = i < levelSegment.Blocks.Length - 1 && levelSegment.Blocks[i + 1].isMoving;
            bool nextIsMoving = i > 0 && levelSegment.Blocks[i - 1].isMoving;

            // A stairs block between two gaps is flattened into a plain block.
            if (previousIsEmpty && nextIsEmpty && cblock.IsStairs)
            {
                cblock.Type = BlockType.block;
            }

            // AllocateBlock returns null for types it does not pool, such as gaps, so those cells
            // get no object and no collider and the ground ray falls through them.
            GameObject go = AllocateBlock(cblock.Type, _levelGoingRight);
            if (go != null)
            {
                go.transform.localPosition = new Vector3(posX, posY, posZ);
                go.SetActive(true);
                int rot = 0;
                // Stairs and spikes face along the path, with rot 3 when going right and 0
                // otherwise; slow tiles keep a fixed rotation; other blocks get a random 0, 90 or
                // 180 degree turn.
                if (cblock.Type == BlockType.stairs || cblock.Type == BlockType.sawStairs || cblock.Type == BlockType.emptyStairs 
                    || cblock.Type == BlockType.fallingStairs || cblock.Type == BlockType.spikes)
                {
                    go.transform.localEulerAngles = new Vector3(0, _levelGoingRight ? -90 : 0, 0);
                    rot = _levelGoingRight ? 3 : 0;
                }
                else if (cblock.Type == BlockType.slow)
                {
                    go.transform.localEulerAngles = new Vector3(0, 0, 0);
                    rot = 0;
                }
                else
                {
                    rot = UnityEngine.Random.Range(0, 3);
                    go.transform.localEulerAngles = new Vector3(0, 90 * rot, 0);
                }
                var bs =go.GetComponentInChildren<BlockScript>();
                bs.Block = cblock;
                cblock.AssociatedBlock = go;
                // Colliders of walkable blocks are centred horizontally and given a fixed
                // footprint, then widened toward neighbouring gaps and moving blocks so the player
                // can reach across small gaps.
                if (cblock.Type == BlockType.block
                    || cblock.Type == BlockType.empty
                    || cblock.Type == BlockType.sawBlock || cblock.Type == BlockType.slow
                    || cblock.Type == BlockType.stairs || cblock.Type == BlockType.sawStairs
                    || cblock.Type == BlockType.movingBlock)
                {
                    BoxCollider bcoll;
                    if (cblock.Type == BlockType.stairs || cblock.Type == BlockType.sawStairs)
                    {
                        bcoll = go.GetComponentInChildren<BoxCollider>();
                    }
                    else
                    {
                        bcoll = go.GetComponent<BoxCollider>();
                    }

                    if (bcoll != null)
                    {
                        Vector3 sizepath = bcoll.size;
                        Vector3 centerpoint = bcoll.center;

                        centerpoint.x = 0.0f;
                        centerpoint.z = 0.0f;

                        // Width added on each side that borders a gap or moving block: 0.4 units,
                        // with the centre moved 0.2 toward that side. A 1.65 block with gaps on
                        // both sides becomes 2.45 wide and stays centred.
                        float extenderMod = 0.4f;

                        if (cblock.Type == BlockType.empty)
                        {
                            bool bRightPath = (rot % 2) == 1;

                            sizepath.x = (_levelGoingRight ^ bRightPath) ? 1.6f + extenderMod : 1.6f;
                            sizepath.z = (_levelGoingRight ^ bRightPath) ? 1.6f : 1.6f + extenderMod;
                        }
                        else
                        {
                            // The path direction is rotated by the block's own quarter turns into
                            // the collider's local space, since BoxCollider size is local; going
                            // right with rot 1 the path maps to local x, so x grows.
                            Vector3 pathdir = _levelGoingRight ? new Vector3(0, 0, 1) : new Vector3(1, 0, 0);
                            Quaternion objectRotation = Quaternion.Euler(0, -90f * rot, 0);
                            pathdir = Matrix4x4.TRS(Vector3.zero, objectRotation, Vector3.one).MultiplyVector(pathdir);

                            if (cblock.Type == BlockType.stairs || cblock.Type == BlockType.sawStairs)
                            {
                                sizepath.x = 3.85f;
                                sizepath.z = 3.85f;
                            }
                            else
                            {
                                sizepath.x = 1.65f;
                                sizepath.z = 1.65f;
                            }

                            // Moving blocks widen on both sides, so the player can step on and off
                            // them while they travel.
                            if (previousIsEmpty || previousIsMoving || cblock.isMoving)
                            {
                                sizepath.x += Math.Abs(pathdir.x) * extenderMod;
                                sizepath.z += Math.Abs(pathdir.z) * extenderMod;
                                centerpoint += pathdir * extenderMod * 0.5f;
                            }
                            if (nextIsEmpty || nextIsMoving || cblock.isMoving)
                            {
                                sizepath.x += Math.Abs(pathdir.x) * extenderMod;
                                sizepath.z += Math.Abs(pathdir.z) * extenderMod;
                                centerpoint -= pathdir * extenderMod * 0.5f;
                            }
                        }

                        bcoll.size = sizepath;
                        bcoll.center = centerpoint;
                    }
                }
            }

            // Each saw block gets a rail, and consecutive saw blocks share one saw path. The path
            // starts 1.5 units before the first block and adds a point 1.5 units past each block
            // at 3.5 above the cursor, 1.1 lower for saw stairs; two saw blocks at z 0 and 3.4
            // give points at -1.5, 1.5 and 4.9. The path becomes a saw when a non-saw block or the
            // segment end closes it.
            if (cblock.Type == BlockType.sawStairs || cblock.Type == BlockType.sawBlock)
            {

                GameObject rail;
                if (cblock.Type == BlockType.sawBlock)
                {
                    rail = BlockRailPool.Instantiate(new Vector3(posX, posY, posZ)
                                                        ,Quaternion.Euler(0, _levelGoingRight ? 90 : 180, 0), this.transform); 
                }
                else
                {
                    rail = StairsRailPool.Instantiate(new Vector3(posX, posY, posZ)
                                                        ,Quaternion.Euler(0, _levelGoingRight ? 90 : 180, 0), this.transform);
                }
                rail.SetActive(true);
                levelSegment.Elements.Add(rail);
                Vector3 sawPos = new Vector3(posX, posY + sawHeight, posZ);
                Vector3 sawDirX = _levelGoingRight ? new Vector3(0,0,1) : new Vector3(1,0,0);

                if (sawPath == null)
                {
                    sawPath = new List<Vector3>();
                    sawPath.Add(sawPos - sawDirX * 1.5f);
                }
                if (cblock.Type == BlockType.sawStairs) sawPos.y -= 1.1f;
                sawPath.Add(sawPos + sawDirX * 1.5f);
            }
            else if (sawPath != null)
            {
                CreateSaw(levelSegment, sawPath);
                sawPath = null;
            }

            // A pillar goes under the first block of every segment except when it is the only live
            // segment, and under any solid, non-stairs block bordering a gap.
            if (i == 0 && LevelSegments.Count > 1 || 
                !levelSegment.Blocks[i].IsStairs && !levelSegment.Blocks[i].IsEmpty && (previousIsEmpty || nextIsEmpty))
            {
                GameObject pillar = BGPools[CurrentBG].PillarsPool.Instantiate(new Vector3(posX, posY, posZ), Quaternion.identity, this.transform);
                pillar.SetActive(true);
                levelSegment.Elements.Add(pillar);
            }

            if (levelSegment.Blocks[i].isMoving)
            {
                inMovement.Add(levelSegment.Blocks[i].AssociatedBlock);
            }

            if (levelSegment.Blocks[i].Type == BlockType.stairs || levelSegment.Blocks[i].Type == BlockType.emptyStairs
                || levelSegment.Blocks[i].Type == BlockType.sawStairs || levelSegment.Blocks[i].Type == BlockType.fallingStairs)
            {
                posY -= 1.1f;
            }

            // A run of moving blocks ends on the last block or when the following block is not a
            // gap. Every block in the run then swings back and forth, forever, by the offset from
            // the last moving block to the current cursor; with a moving block followed by two
            // gaps the swing is 6.8 units, taking 3.4 s each way at 0.5.
            if (inMovement.Count > 0)
            {
                if (i == levelSegment.Blocks.Length - 1 || !levelSegment.Blocks[i + 1].IsEmpty)
                {
                    Vector3 startmove = inMovement[inMovement.Count - 1].transform.localPosition;
                    Vector3 endmove = new Vector3(posX, posY, posZ) - startmove;
                    bool notdiff = (endmove.magnitude < 0.001f);

                    if (!notdiff)
                    {
                        float movetime = endmove.magnitude * movingZ;
                        foreach (GameObject block in inMovement)
                        {
                            block.transform.DOLocalMove(block.transform.localPosition + endmove, movetime).SetLoops(int.MaxValue, LoopType.Yoyo).SetEase(Ease.Linear);
                        }
                    }
                    else
                    {
                        // A zero-length swing has nowhere to move, so those blocks are turned into
                        // plain blocks.
                        foreach (GameObject block in inMovement)
                        {
                            block.GetComponent<BlockScript>().Block.Type = BlockType.block;
                        }

                    }
                    inMovement.Clear();
                }
            }

            if (_levelGoingRight)
                posZ += BlockSize;
            else
                posX += BlockSize;

            // Falling blocks wait in _fallingBlocks until the player comes close.
            if (cblock.IsFalling)
            {
                _fallingBlocks.Add(cblock);
            }

        }
        
        if (sawPath != null)
        {
            CreateSaw(levelSegment, sawPath);
            sawPath = null;
        }
        // The end position is one BlockSize past the last block; the next segment starts here, so
        // its corner tile sits where this segment's path would continue.
        levelSegment.EndPosition = new Vector3(posX, posY, posZ);

        // Fireball segments show a warning at their end, facing along the segment.
        if (levelSegment.HasFireBall)
        {
            GameObject warning = FireBallWarningPool.Instantiate(levelSegment.EndPosition, Quaternion.Euler(0f, _levelGoingRight ? 90f : 180f, 0f), this.transform);
            warning.SetActive(true);
            levelSegment.Elements.Add(warning);
        }
        _levelGoingRight = !_levelGoingRight;
    }



    /// <summary>
    /// Chooses the block index and height of a segment's coin. Fireball segments use the middle
    /// block at height 7. Otherwise it draws random indices: stairs-like, saw, falling and moving
    /// blocks are redrawn; gaps, spikes, slow tiles and cacti give an airborne coin; other blocks
    /// do so only in the interior, half of the time. An airborne coin is 9 high over a two-block
    /// leap and 7 otherwise, and a grounded coin is 5 high.
    /// </summary>
    void FindCoinPlacement(LevelSegment levelSegment, out int coinIdx, out float coinHeight)
    {
        bool valid = false;
        coinHeight = 5;
        bool restart = true;
        if (levelSegment.HasFireBall)
        {
            coinIdx = levelSegment.Blocks.Length / 2;
            coinHeight = 7f;

            return;
        }

        do
        {
            coinIdx = UnityEngine.Random.Range(0, levelSegment.Blocks.Length);
            // continue jumps to the loop test; restart is still true there, so another index is
            // drawn.
            if (levelSegment.Blocks[coinIdx].Type == BlockType.emptyStairs) continue;
            if (levelSegment.Blocks[coinIdx].Type == BlockType.stairs) continue;
            if (levelSegment.Blocks[coinIdx].Type == BlockType.sawStairs) continue;
            if (levelSegment.Blocks[coinIdx].Type == BlockType.sawBlock) continue;
            if (levelSegment.Blocks[coinIdx].IsFalling) continue;

            if (levelSegment.Blocks[coinIdx].isMoving) continue;
            BlockType type = levelSegment.Blocks[coinIdx].Type;
            if (type == BlockType.spikes || type == BlockType.slow || type == BlockType.empty || levelSegment.Blocks[coinIdx].Cactus)
            {
                valid = true;
            }
            else
            {
                if (coinIdx == 0 || coinIdx == levelSegment.Blocks.Length - 1)
                {
                    valid = false;
                }
                else 
                {
                    valid = UnityEngine.Random.value > 0.5f;
                }
            }
            

            if (valid)
            {
                int distToNext = levelSegment.leapDistance(coinIdx);
                // A leap distance of -1 or a gap wider than one block rejects the index and draws
                // again.
                if (distToNext == -1)
                {
                    continue;
                }
                if (distToNext > 1 && type == BlockType.empty)
                {
                    continue;
                }
                coinHeight = (distToNext == 2) ? 9f : 7f;
            }
            else
            {
                coinHeight = 5f;
            }
            restart = false;
        } while (restart);
    }

    /// <summary>
    /// Creates a saw at the first path point and moves it back and forth along the path over 4 s,
    /// forever. Listing it in Saws lets Update test collisions against it and lets segment removal
    /// kill its tween.
    /// </summary>
    void CreateSaw(LevelSegment levelSegment, List<Vector3> sawPath)
    {
        GameObject saw = SawPool.Instantiate(sawPath[0], Quaternion.Euler(0, _levelGoingRight ? 0 : 90, 0), this.transform);

        float sawTimer = UnityEngine.Random.Range(1, 4) * (sawPath.Count / 2) * 0.1f;
        saw.transform.DOPath(sawPath.ToArray(), 4f, PathType.Linear, PathMode.Full3D).SetLoops(int.MaxValue, LoopType.Yoyo).SetEase(Ease.Linear);
        saw.SetActive(true);

        levelSegment.Saws.Add(saw);
    }
    /// <summary>
    /// Quadratic ease in and out: 0.5 t² for the first half, mirrored for the second, so 0.25 maps
    /// to 0.125 and 0.75 to 0.875.
    /// </summary>
    float easeInOutCubic(float t)
    {
        t *= 2f;
        if (t < 1)
            return 0.5f * t * t;
        t -= 1;
        return -0.5f * (t * (t - 2f) - 1);
    }
    /// <summary>
    /// Takes an object for a block type from the pools of background bg, the current one when -1,
    /// and parents it here. Turn blocks get the inactive tile material back, because a pooled one
    /// may still carry the active material Update gave it on a turn. Types with no case return
    /// null.
    /// </summary>
    GameObject AllocateBlock(BlockType type, bool goingRight, int bg = -1)
    {
        GameObject go = null;
        if (bg == -1) bg = this.CurrentBG;
        switch (type)
        {
            case BlockType.turnBlock:
                go = BGPools[bg].TurnBlockPool.Instantiate();
                go.transform.FindChild("Quad").gameObject.GetComponent<MeshRenderer>().material = InactiveTileMat;
                break;
            case BlockType.block:
            case BlockType.sawBlock:
            case BlockType.fallingBlock:
            case BlockType.movingBlock:
                go = BGPools[bg].BlockPool.Instantiate();
                break;
            case BlockType.stairs:
            case BlockType.sawStairs:
            case BlockType.fallingStairs:
                go = BGPools[bg].StairsPool.Instantiate();
                break;
            case BlockType.slow:
                go = BGPools[bg].SlowPool.Instantiate();
                break;
            case BlockType.spikes:
                go = BGPools[bg].SpikePool.Instantiate();
                break;
        }
        
        if (go != null) go.transform.parent = this.transform;
        return go;
    }

    /// <summary>
    /// Scales the character by xScale on x and z and yScale on y, then bounces back to its original
    /// scale; a running squash is killed first so the two cannot fight.
    /// </summary>
    void Squash(float xScale, float yScale, float squashDuration, float relaxDuration)
    {
        if (squashSeq != null)
            squashSeq.Kill();

        squashSeq = DOTween.Sequence();
        squashSeq.Append(MainCharacter.DOScale(new Vector3(_characterOriginalScale.x * xScale, _characterOriginalScale.y * yScale, _characterOriginalScale.z * xScale), squashDuration)
            .SetEase(Ease.OutQuad));
        squashSeq.Append(MainCharacter.DOScale(_characterOriginalScale, relaxDuration)
            .SetEase(Ease.OutBounce));
    }

    float _boostCharacterLight;
    /// <summary>
    /// Pushes the character light boost to the current CharacterScript. With no character or no
    /// script, the stored value is not updated, so the getter keeps returning the previous one.
    /// </summary>
    float BoostCharacterLight
    {
        get { return _boostCharacterLight; }
        set
        {
            if (MainCharacter == null)
                return;

            var characterScript = MainCharacter.gameObject.GetComponent<CharacterScript>();
            if (characterScript != null)
            {
                characterScript.Boost = value;
                _boostCharacterLight = value;
            }
        }
    }


    /// <summary>
    /// Per-frame driver. Background colour and lava palette are applied before the pause check, so
    /// lighting fades still show while paused. After that come tutorial slow-down, the fireball,
    /// input for turns and jumps, tutorial prompts, movement with gravity, ground and hazard
    /// checks, lateral block collisions and coins, the fall-off check, the camera and the animator.
    /// </summary>
    void Update()
    {
        Cam.backgroundColor = BGColor;
        FogMaterial.color = BGColor;
        // Cycles lava palettes five times per second; with 3 palettes at 1.3 s, index 6 mod 3
        // gives palette 0.
        LavaMaterial.mainTexture = LavaPalettes[(int)(Time.time * 5) % LavaPalettes.Length];

        frameCount++;
        if (Time.time > nextUpdate)
        {
            nextUpdate += 1.0f / updateRate;
            this.fpsText.text = string.Format("{0:0.00} fps", frameCount * updateRate);
            frameCount = 0;
        }
        

        if (_isPaused)
            return;

        ComputeTutorialSlowDown();

        if (FireBall.gameObject.activeSelf)
        {
            // The fireball flies along its local back direction; xs picks which screen edge, 1.15
            // or -0.15 in viewport x, marks it as gone.
            Vector3 direction = FireBall.TransformDirection(Vector3.back);
            bool xs = -direction.x > -direction.z;
            FireBall.localPosition += direction * Time.deltaTime * FireBallSpeed;
            Vector3 vp = Camera.WorldToViewportPoint(FireBall.localPosition);
            if ((!xs && vp.x < -0.15f) || (xs && vp.x > 1.15f))
                FireBall.gameObject.SetActive(false);
        }
        
        if (_gameOver)
            return;
        // A mouse press or any key except Escape counts as one tap; taps in the top 15% of the
        // screen are ignored.
        int input = (Input.GetMouseButtonDown(0) || (Input.anyKeyDown && !Input.GetKeyDown(KeyCode.Escape))) ? 1 : 0;
        if (input == 1 && Input.mousePosition.y > 0.85 * Screen.height)
        {
            input = 0;
        }

        // In the tutorial only taps in the bottom 25.5% of the screen count.
        if (_tutorialMode && Input.mousePosition.y > (Screen.height * 0.255f))
        {
            input = 0;
        }

        if (!_playerIsDead)
        {
            // In the tutorial turns are blocked on segments 0 and 1 except at step 1, the turn
            // prompt.
            bool forbidTurn = _tutorialMode && _playerCurrentSegment <= 1 && !(_tutorialStep == 1);
            if (!forbidTurn && input > 0 && _currentBlock != null && this._playerGoingRight != this._currentBlock.Segment.GoingRight)
            {
                // A turn is accepted on the ground or within 1 unit above it; it consumes the tap
                // so the same tap cannot also jump.
                if (_playerTouchGround || (_floorDist > 0f && _floorDist < 1f))
                {
                    input--;
                    if (_tutorialStep == 1)
                    {
                        SetTutorialStep(2, "AfterTurn");
                        GameView.HideTutoHand();
                    }
                    if (_tutorialStep == 8 && _playerCurrentSegment == 6)
                    {
                        SetTutorialStep(9, "FinalPart");
                        GameView.HideTutoHand();
                    }

                    TutorialResume();

                    PlaySound("Turn", 0.9f,1.2f);
                    
                    // The player takes the heading of the segment under them: 90 degrees for
                    // x-running segments, 0 for z-running ones.
                    if (!_currentBlock.Segment.GoingRight)
                    {
                        _playerGoingRight = false;
                        if(_turnTween!=null)
                            _turnTween.Kill();
                        _turnTween = MainCharacter.DORotate(new Vector3(0, 90f, 0), 0.15f).SetEase(Ease.OutQuad);
                    }
                    else
                    {
                        _playerGoingRight = true;
                        if (_turnTween != null)
                            _turnTween.Kill();
                        _turnTween = MainCharacter.DORotate(new Vector3(0, 0, 0), 0.15f).SetEase(Ease.OutQuad);
                    }
                    _currentBlock.Segment.Blocks[0].AssociatedBlock.transform.FindChild("Quad").gameObject.GetComponent<MeshRenderer>().material = ActiveTileMat;

                    // Turns score only after the player has walked past the first segment, and
                    // PointCounted limits each segment to one point.
                    if(_lastWalkedSegment > 0)
                    {
                        HyperCubePlatform.Instance.ReportAchievementSignal("turnCorner", 1);

                        if (_fireParticles.activeSelf)
                        {
                            GameManager.Instance.UpdateMission("turnsfire", 1);
                        }

                        if (!_currentBlock.Segment.PointCounted)
                        {
                            GameManager.Instance.CurrentGameScore++;
                            UpdateScores();
                            _currentBlock.Segment.PointCounted = true;
                        }
                    }

                    if (_tutorialMode)
                    {
                        if ((this._playerCurrentSegment == 2 && _tutorialStep == 2) ||
                            (this._playerCurrentSegment == 4 && _tutorialStep == 4)||
                            this._playerCurrentSegment == 6)
                        {
                            GameView.ShowTutoStep(-1);
                        }
                    }
                }
            }

            // In the tutorial jumps are allowed only on segments 3 and 5, at steps 3, 5 and 7, or
            // from segment 7 on.
            bool forbidJump = _tutorialMode && _playerCurrentSegment != 3 && _playerCurrentSegment != 5 && _tutorialStep != 3 && _tutorialStep != 5 && _tutorialStep != 7
                && _playerCurrentSegment < 7;
            if (!forbidJump && input > 0)
            {

                TutorialResume();

                if (_tutorialStep == 3)
                {
                    SetTutorialStep(4, "AfterJump");
                    GameView.HideTutoHand();
                }

                if (_tutorialStep == 5)
                {
                    SetTutorialStep(6, "AfterDblJump_1");
                    GameView.HideTutoHand();
                }

                if (_tutorialStep == 7)
                {
                    SetTutorialStep(8, "AfterDblJump_2");
                    GameView.HideTutoHand();
                }

                // A ground jump starts at JumpSpeed, halved on a slow tile. A second jump is
                // allowed once per airtime, only after a real jump.
                if (_playerTouchGround)
                {
                    _jumpStartPos = MainCharacter.localPosition;
                    _playerVSpeed = JumpSpeed * (_playerQuickSand ? 0.5f : 1f);
                    _playerHasDoubleJumped = false;
                    _inJump = true;
                    Squash(0.9f, 1.1f, 0.15f, 0.4f);
                    input--;
                    PlaySound("Jump", 0.35f, 0.8f);
                }
                else if (!_playerTouchGround && !_playerHasDoubleJumped && _inJump)
                {
                    _playerVSpeed = DoubleJumpSpeed;
                    _playerHasDoubleJumped = true;
                    Squash(0.9f, 1.1f, 0.15f, 0.4f);
                    input--;
                    PlaySound("Jump", 0.35f, 1.0f);
                }
            }
        }

        
        // During a tutorial prompt the taps above are still handled, but the player does not move.
        if (_isTutorialPaused)
            return;
        
        Vector3 pos = MainCharacter.localPosition;

        if (_tutorialMode)
        {
            // Each prompt fires at a z mark on the fixed tutorial layout, clamps the player to it
            // and pauses until the awaited tap; reaching segment 12 ends tutorial mode.
            if (_tutorialStep == 0 && pos.z >= 17f)
            {
                PlaySound("Tuto");
                pos.z = 17f;
                SetTutorialStep(1, "TapToTurn");
                TutorialPause();
            }
            else if (_tutorialStep == 2 && _playerCurrentSegment == 2 && pos.z >= 24f)
            {
                PlaySound("Tuto");
                pos.z = 24f;
                SetTutorialStep(3, "TapToJump");
                TutorialPause();
            }
            else if (_tutorialStep == 4 && _playerCurrentSegment == 4 && pos.z >= 41.1f)
            {
                PlaySound("Tuto");
                pos.z = 41.1f;
                SetTutorialStep(5, "TapToDblJump_1");
                TutorialPause();
            }
            else if (_tutorialStep == 6 && _playerCurrentSegment == 4 && pos.z >= 45.6f)
            {
                PlaySound("Tuto");
                pos.z = 45.6f;
                SetTutorialStep(7, "TapToDblJump_2");
                TutorialPause();
            }
            else if (_playerCurrentSegment == 12)
            {
                PlaySound("Tuto");
                SetTutorialStep(10, "TutorialComplete");
                this._tutorialMode = false;
                GameView.CompleteTutorial();
            }
        }

        // Slow tiles cut speed to 20%. The run direction gets a correction toward the segment's
        // start line: going along +z with x 0.5 off the line gives (-0.5, 0, 5) before
        // normalising, which steers the player back after a late turn.
        float realSpeed = PlayerSpeed * (_playerQuickSand ? 0.2f : 1f);
        Vector3 velocity = _playerGoingRight ? Vector3.forward : Vector3.right;
        if (_currentBlock != null && !_playerIsDead)
        {
            if (_playerGoingRight)
                velocity = velocity * 5f + Vector3.left * (pos.x - _currentBlock.Segment.StartPosition.x);
            else
                velocity = velocity * 5f + Vector3.back * (pos.z - _currentBlock.Segment.StartPosition.z);
            velocity.Normalize();
        }

        // Gravity applies every frame; a squashed player does not move at all.
        _playerVSpeed -= Gravity * Time.deltaTime;

        if (!_playerIsSquashed)
        {
            pos += velocity * realSpeed * Time.deltaTime;
            pos.y += _playerVSpeed * Time.deltaTime;
        }
        
        if (!_playerIsDead)
        {
            // The ray starts 6 units above the feet, so hit distance minus 6 is the feet's height
            // above the surface, negative when sunk into it.
            float startRaycast = 6f;
            RaycastHit hit;
            if (Physics.Raycast(new Vector3(pos.x, pos.y + startRaycast, pos.z), new Vector3(0, -1, 0), out hit))
            {
                var hitObject = hit.collider.gameObject;
                BlockScript blockScript = hitObject.GetComponentInChildren<BlockScript>();

                _floorDist = hit.distance - startRaycast;
                if (_floorDist >= 0.1f)
                {
                    _playerWasOut = false;
                    _playerTouchGround = false;
                }

                // Landing needs the feet within 0.1 of the surface, downward speed and no earlier
                // fall past an edge. Only a jump landing plays the squash and sound and checks the
                // 10-unit long jump.
                if (_floorDist < 0.1f && _playerVSpeed < 0 && !_playerWasOut)
                {
                    if (!_playerTouchGround && _inJump)
                    {
                        Squash(1.15f, 0.85f, 0.15f, 0.3f);

                        Vector3 posDifference = MainCharacter.localPosition - _jumpStartPos;
                        if (posDifference.magnitude > 10f)
                        {
                            GameManager.Instance.UpdateMission("longjump", 1);
                        }
                        _jumpStartPos = MainCharacter.localPosition;

                        if (blockScript.Block.Type == BlockType.slow)
                        {
                            PlaySound(blockScript.Block.BG == 1 ? "WalkIce" : "WalkSwamp", 0.3f);
                            if (blockScript.Block.BG == 1) GameManager.Instance.UpdateMission("ice", 1);
                            else GameManager.Instance.UpdateMission("quicksand", 1);
                        }
                        else
                        {
                            PlaySound("Land", 0.2f);
                        }
                    }

                    pos.y = hit.point.y;
                    _playerTouchGround = true;
                    _playerHasDoubleJumped = false;
                    _inJump = false;
                    _playerVSpeed = 0;
                }
                // Standing on the same object as last frame moves the player by that object's
                // displacement, which carries them on moving blocks.
                if (hitObject == _lastBlockHit && _playerTouchGround)
                {
                    pos += hitObject.transform.localPosition - _lastBlockPos;
                }
                _lastBlockPos = hitObject.transform.localPosition;
                _lastBlockHit = hitObject;

                // Runs when the block under the player belongs to a different segment than the
                // previous block; it needs a previous block, so the first hit after the ray found
                // nothing is skipped. Leaving a block of one background for another unlocks the
                // background left behind.
                if (_currentBlock != null && _currentBlock.Segment != blockScript.Block.Segment)
                {
                    _lastWalkedSegment = _segmentOffset + LevelSegments.IndexOf(blockScript.Block.Segment);

                    if (_currentBlock.BG != blockScript.Block.BG)
                    {
                        var gameSave = HyperCubeSaveManager.Instance.GameSaveContainer.GameSave;
                        gameSave.AddBG(_currentBlock.BG);
                        HyperCubePlatform.Instance.ReportAchievementSignal("unlockedBGs", gameSave.UnlockedBGs.Count, true, false);
                        GameManager.Instance.UpdateMission("section", 1, false, "setting_" + _currentBlock.BG.ToString());
                    }

                    // Count the obstacles of the segment that was just left
                    bool inSawRun = false;
                    bool inMovingRun = false;
                    int sawsPassed = 0;
                    int movingPassed = 0;
                    int cactusPassed = 0;
                    int lavaPassed = 0;
                    int spikesPassed = 0;
                    // A run of consecutive saw blocks counts as one saw, and likewise for moving
                    // blocks; spikes on background 2 count as lava.
                    foreach (LevelBlock passedBlock in _currentBlock.Segment.Blocks)
                    {
                        if (passedBlock.Type == BlockType.spikes)
                        {
                            if (passedBlock.BG == 2)
                                lavaPassed++;
                            else
                                spikesPassed++;
                        }

                        if (passedBlock.Type == BlockType.sawBlock || passedBlock.Type == BlockType.sawStairs)
                        {
                            if (!inSawRun)
                            {
                                sawsPassed++;
                                inSawRun = true;
                            }
                        }
                        else
                        {
                            inSawRun = false;
                        }

                        if (passedBlock.Type == BlockType.movingBlock)
                        {
                            if (!inMovingRun)
                            {
                                movingPassed++;
                                inMovingRun = true;
                            }
                        }
                        else
                        {
                            inMovingRun = false;
                        }

                        if (passedBlock.Cactus)
                            cactusPassed++;
                    }

                    if (sawsPassed > 0)
                    {
                        HyperCubePlatform.Instance.ReportAchievementSignal("passSaws", sawsPassed);
                        GameManager.Instance.UpdateMission("over_saws", sawsPassed);
                    }
                    if (movingPassed > 0)
                    {
                        HyperCubePlatform.Instance.ReportAchievementSignal("passMovingPlatform", movingPassed);
                    }
                    if (lavaPassed > 0)
                    {
                        GameManager.Instance.UpdateMission("over_lava", lavaPassed);
                    }
                    if (spikesPassed > 0)
                    {
                        GameManager.Instance.UpdateMission("over_spikes", spikesPassed);
                    }
                    if (cactusPassed > 0)
                    {
                        GameManager.Instance.UpdateMission("over_cactus", cactusPassed);
                    }
                    if (_currentBlock.Segment.HasFireBall)
                    {
                        HyperCubePlatform.Instance.ReportAchievementSignal("passFireballs", 1);
                        GameManager.Instance.UpdateMission("over_fireball", 1);
                    }
                }

                // Entering a new slow tile on the ground plays its sound and counts its mission
                // once per tile.
                if (_currentBlock != blockScript.Block && _playerTouchGround && blockScript.Block.Type == BlockType.slow)
                {
                    PlaySound(blockScript.Block.BG == 1 ? "WalkIce" : "WalkSwamp", 0.3f);
                    if (blockScript.Block.BG == 1) GameManager.Instance.UpdateMission("ice", 1);
                    else GameManager.Instance.UpdateMission("quicksand", 1);
                }

                _currentBlock = blockScript.Block;
                LevelSegment seg = blockScript.Block.Segment;
                int segmentIdx = LevelSegments.IndexOf(seg);
                // Once more than 25 blocks lie in segments before the player's, the oldest segment
                // is recycled and the track refilled to 50 blocks, at most one segment per frame.
                int blocksBehind = 0;
                for (int i = 0; i < segmentIdx; ++i)
                {
                    blocksBehind += LevelSegments[i].Blocks.Length;
                }
                if (blocksBehind > 25)
                {
                    RemoveFirstSegment();
                    ExtendPath(50, 2, 5);
                }

                // Entering a segment with a higher global number than before launches that
                // segment's fireball.
                int globalSegment = _segmentOffset + segmentIdx;
                if (globalSegment > _playerCurrentSegment && blockScript.Block.Segment.HasFireBall)
                {
                    TriggerFireBall(blockScript.Block.Segment);
                }
                _playerCurrentSegment = globalSegment;

                // Landing on spikes kills; on background 2 they set the player on fire, elsewhere
                // the spikes are raised.
                if (blockScript.Block.Type == BlockType.spikes && _playerTouchGround)
                {
                    if (blockScript.Block.BG == 2)
                    {
                        CatchFire();
                        PlaySound("CatchFire");
                    }
                    else
                    {
                        blockScript.Block.RaiseSpikes();
                        PlaySound("Spikes", 1f, 1.2f);
                    }
                    KillPlayer();
                }

                Vector3 boulderPos = BoulderTransform.localPosition;

                // The boulder kills when within 5 units summed over x and z and 15 vertically; a
                // grounded player is squashed.
                if (BoulderTransform.gameObject.activeSelf && Math.Abs(boulderPos.x - pos.x) + Math.Abs(boulderPos.z - pos.z) < 5 && Math.Abs(boulderPos.y - pos.y) < 15)
                {
                    PlaySound("Squashed");
                    KillPlayer(_playerTouchGround);
                }

                if (_currentBlock != null)
                {
                    // A saw kills within 1 unit, since sqrMagnitude under 1 means distance under
                    // 1.
                    foreach (GameObject saw in _currentBlock.Segment.Saws)
                    {
                        Vector3 sawpos = saw.transform.localPosition - pos;
                        if (sawpos.sqrMagnitude < 1)
                        {
                            KillPlayer();
                            PlaySound("Saw");
                            GameManager.Instance.UpdateMission("die_saw", 1);
                        }
                    }

                    foreach (GameObject cactus in _currentBlock.Segment.Cactus)
                    {
                        Vector3 cactusPos = cactus.transform.localPosition - pos;
                        // Doubling the horizontal offsets makes the cactus hit radius 1.25 across
                        // and 2.5 up, so a cactus 1 unit to the side counts as 2.
                        cactusPos.x *= 2;
                        cactusPos.z *= 2;

                        if (cactusPos.magnitude < 2.5f)
                        {
                            KillPlayer();
                            PlaySound("Cactus");
                            GameManager.Instance.UpdateMission("die_cactus", 1);
                        }
                    }
                }

                Vector3 fireballpos = FireBall.localPosition;

                // The fireball kills within 2 units summed over all three axes.
                if (FireBall.gameObject.activeSelf && Math.Abs(fireballpos.x - pos.x) + Math.Abs(fireballpos.z - pos.z) + Math.Abs(fireballpos.y - pos.y) < 2)
                {
                    KillPlayer();
                    CatchFire();
                    GameManager.Instance.UpdateMission("die_fireball", 1);
                    PlaySound("FireballHit");
                }
                _playerQuickSand = blockScript.Block.Type == BlockType.slow && _playerTouchGround;
            }
            else
            {
                // The ray found nothing: the player is over a gap or off the track and falls.
                _currentBlock = null;
                _playerWasOut = true;
                _playerTouchGround = false;
                _playerQuickSand = false;
            }

            // Falling blocks are tested against the character's position from the previous frame.
            TriggerFallingBlocks(MainCharacter.localPosition);
        }

        // Lateral collisions and coins are checked on the last walked segment and the first block
        // of the next one; index 0 is skipped.
        int lateralBlockChecking = _lastWalkedSegment - _segmentOffset;
        if (lateralBlockChecking > 0 && lateralBlockChecking < LevelSegments.Count)
        {
            LevelSegment CurSegment = LevelSegments[lateralBlockChecking];
            if (!_playerIsDead)
            {
                foreach (LevelBlock block in CurSegment.Blocks)
                {
                    LatteralCollideOnBlock(CurSegment, block, ref pos);
                }
            }

            CollectCoins(pos, CurSegment);

            if (lateralBlockChecking + 1 < LevelSegments.Count)
            {
                var nextSegment = LevelSegments[lateralBlockChecking + 1];
                LatteralCollideOnBlock(CurSegment, nextSegment.Blocks[0], ref pos);
                CollectCoins(pos, nextSegment);
            }

        }

        MainCharacter.localPosition = pos;

        var mainCharacterViewport = Camera.WorldToViewportPoint(pos);

        // A player below the bottom edge of the view ends the run; the position is already saved
        // so the fall stays visible.
        if (mainCharacterViewport.y < -0.15f)
        {
            CameraShakeRoot.localPosition = Vector3.zero;
            CameraShakeRoot.DOShakePosition(0.2f, 0.4f, 20);
            GameIsOver();
            return;
        }

        UpdateCameraPos(pos);

        CharacterAnimator.SetBool("TouchGround", _playerTouchGround);
        CharacterAnimator.SetFloat("YVel", _playerVSpeed);
        CharacterAnimator.SetBool("IsDead", _playerIsDead && !_playerIsSquashed);
        CharacterAnimator.SetBool("IsSquashed", _playerIsSquashed);
        CharacterAnimator.SetFloat("RunSpeed", _playerQuickSand ? 2f : 1f);
    }

    /// <summary>
    /// In the tutorial, slows time to the smallest ratio any time warp reports for the player's
    /// position and state, showing the hand hint while slowed. Outside the tutorial it returns at
    /// once and leaves Time.timeScale as it is.
    /// </summary>
    private void ComputeTutorialSlowDown()
    {
        if (!_tutorialMode)
            return;

        float coef = 1f;
        Vector3 pos = MainCharacter.transform.localPosition;

        foreach (TimeWarpScript timeWarp in TimeWarps)
        {
            coef = Mathf.Min(coef, timeWarp.TimeRatio(pos, _playerGoingRight, _playerTouchGround, this._inJump && !_playerHasDoubleJumped));
        }

        GameView.TutoMatrixHandDisplay(coef < 1);

        Time.timeScale = coef;
    }

    /// <summary>
    /// Collects coins whose distance to a point 1.5 above the player is under 1.25, with horizontal
    /// offsets scaled by 0.7, so a coin 1.5 to the side measures 1.05 and is taken. After a pickup
    /// the segment's coin list is cleared, so a coin cannot be collected twice; the coin objects
    /// stay in Elements and are released with the segment.
    /// </summary>
    void CollectCoins(Vector3 pos, LevelSegment CurSegment)
    {
        bool collected = false;
        foreach (GameObject coin in CurSegment.Coins)
        {
            Vector3 coinPosDiff = pos;
            coinPosDiff.y += 1.5f;
            Vector3 coinPosDist = coin.transform.localPosition - coinPosDiff;
            coinPosDist.z *= 0.7f;
            coinPosDist.x *= 0.7f;
            float val = coinPosDist.magnitude;
            if (val < 1.25f)
            {
                coin.GetComponent<Animator>().SetBool("IsCollected", true);
                GameManager.Instance.AddCurrency(1, false);
                collected = true;
                HyperCubePlatform.Instance.ReportAchievementSignal("pickCoin", 1);
                GameManager.Instance.UpdateMission("coins_char", 1, false, _instanciatedCharacter);
                GameManager.Instance.UpdateMission("coins", 1);
                PlaySound("Coin", 0.5f);
            }
        }

        if (collected)
            CurSegment.Coins.Clear();
    }

    /// <summary>
    /// Lights the body fire and counts the mission only the first time per burn.
    /// </summary>
    void CatchFire()
    {
        if (!_fireParticles.activeSelf)
        {
            _fireParticles.SetActive(true);
            GameManager.Instance.UpdateMission("catchfire", 1);
        }
    }

    /// <summary>
    /// Stops the player running into the side of a block higher than their feet. It applies only
    /// while the player heads the segment's way and is within 2 units of its start line. Below the
    /// block top, 3.33 above the object or 1.1 lower for stairs and spikes, a position from 2 units
    /// before the block to 1.5 past it is pushed back to 2 before; at 5.5 along with the block at
    /// 6.8, the player goes back to 4.8.
    /// </summary>
    void LatteralCollideOnBlock(LevelSegment segmant, LevelBlock block, ref Vector3 pos)
    {
        if (_playerGoingRight != segmant.GoingRight)
            return;

        GameObject gameObject = block.AssociatedBlock;
        if (gameObject == null)
            return;

        Vector3 posDiff = pos - segmant.StartPosition;
        Vector3 xa = segmant.GoingRight ? new Vector3(-1, 0, 0) : new Vector3(0, 0, -1);
        float x = Vector3.Dot(xa, posDiff);
        if (Math.Abs(x) > 2)
            return;

        Vector3 ya = segmant.GoingRight ? new Vector3(0, 0, 1) : new Vector3(1, 0, 0);
        float y = Vector3.Dot(ya, posDiff);
        Vector3 objPos = gameObject.transform.localPosition;
        float blockHeight = objPos.y + 3.33f;
        if(block.Type == BlockType.stairs || block.Type == BlockType.emptyStairs || block.Type == BlockType.sawStairs 
            || block.Type == BlockType.fallingStairs || block.Type == BlockType.spikes)
        {
            blockHeight -= 1.1f;
        }

        if (pos.y < blockHeight)
        {
            float blockPhysicalStart = Vector3.Dot(ya, objPos - segmant.StartPosition);

            float extendedEnd = blockPhysicalStart + 1f + 0.5f;
            if (y < extendedEnd)
            {
                float extendedStart = blockPhysicalStart - 1f - 1f;
                if (y > extendedStart)
                {
                    pos = pos - (y - extendedStart) * ya;
                }
            }
        }
    }

    /// <summary>
    /// Drops every pending falling block within 18 units, summed over x and z, of the player:
    /// shake, then a 100-unit fall over 1.5 s after 0.3 s. RemoveAt with i-- keeps the loop on the
    /// block that slid into the freed index.
    /// </summary>
    void TriggerFallingBlocks(Vector3 localPosition)
    {
        for (int i = 0; i < _fallingBlocks.Count; ++i)
        {
            Vector3 blockPos = _fallingBlocks[i].AssociatedBlock.transform.localPosition;
            if (Math.Abs(localPosition.x - blockPos.x) + Math.Abs(localPosition.z - blockPos.z) < 18)
            {
                PlaySound("BlockFalls");
                CameraShakeRoot.localPosition = Vector3.zero;
                CameraShakeRoot.DOShakePosition(0.5f, 0.2f, 20, 90, false, true);
                _fallingBlocks[i].AssociatedBlock.transform.DOShakePosition(0.3f, 0.3f, 10, 90, false, true);
                _fallingBlocks[i].AssociatedBlock.transform.DOLocalMoveY(blockPos.y - 100, 1.5f).SetDelay(0.3f).SetEase(Ease.InQuad);
                _fallingBlocks.RemoveAt(i--);
            }
        }
    }

    /// <summary>
    /// Handles a death or fall once per run, since _gameOver guards it and stops Update's movement
    /// until Resume. The tutorial revives at a checkpoint chosen by step: before 3 at segment 0
    /// with no delay, before 5 at segment 2, before 9 at segment 4, else the last walked segment. A
    /// normal run ends if a continue was already used or the player died before segment 3, and
    /// otherwise offers a continue.
    /// </summary>
    void GameIsOver()
    {
        if (!_gameOver)
        {
            PlaySound("Continue", 0.3f);
            FadeMusicFrequency(false, 0.5f);
            if (_tutorialMode)
            {
                if (_tutorialStep < 3)
                    RevivePlayerTuto(0, 0, 0f);
                else if (_tutorialStep < 5)
                    RevivePlayerTuto(2, 2);
                else if (_tutorialStep < 9)
                    RevivePlayerTuto(4, 4);
                else
                    RevivePlayerTuto(_lastWalkedSegment, _tutorialStep);
            }
            else if (_hasContinued || _lastWalkedSegment < 3)
            {
                GameView.EndGame();
            }
            else
            {
                GameView.PromptContinue();
            }
        }
        _gameOver = true;
    }
    public void ResetCharacterAnimation()
    {
        if (CharacterAnimator != null && CharacterAnimator.GetBool("IsSquashed"))
            CharacterAnimator.SetBool("IsSquashed", false);
    }

    /// <summary>
    /// Places the fireball 15 units beyond the segment end along its direction and 3.47 up, turned
    /// so its local back, along which Update moves it, points down the segment toward the player.
    /// </summary>
    void TriggerFireBall(LevelSegment segment)
    {
        Vector3 fireballPosition = segment.EndPosition;
        fireballPosition += segment.GoingRight ? new Vector3(0, 0, 15) : new Vector3(15, 0, 0);
        fireballPosition.y += 3.47f;
        FireBall.localPosition = fireballPosition;
        FireBall.localScale = new Vector3(segment.GoingRight ? 1f : -1f, 1, 1);
        FireBall.localEulerAngles = new Vector3(0, segment.GoingRight ? 0 : 90, 0);
        FireBall.gameObject.SetActive(true);
        PlaySound("FireBall", 0.35f, 0.9f);
    }

    /// <summary>
    /// The camera tracks the player's position along _camYAxis exactly; passing the end of the
    /// current interpolation asks UpdateCamObjective for a new target. Progress between start and
    /// end, eased, blends the cross position and height; the zoom changes only after segment 2.
    /// </summary>
    void UpdateCameraPos(Vector3 pos)
    {
        _camY = Vector3.Dot(pos, _camYAxis);
        if (_camY > _camInterpEndY)
        {
            UpdateCamObjective();
        }
        float t = Mathf.Clamp01((_camY - _camInterpStartY) / (_camInterpEndY - _camInterpStartY));
        t = easeInOutCubic(t);
        float py = Mathf.Lerp(_camInterpStartX, _camInterpEndX, t);
        float pz = Mathf.Lerp(_camInterpStartZ, _camInterpEndZ, t);
        CameraTransform.localPosition = py * _camXAxis + _camY * _camYAxis + pz * Vector3.up;
        if (_playerCurrentSegment > 2)
        {
            Camera.orthographicSize = Mathf.Lerp(_camStartSize, _camEndSize, t);
        }
    }

    /// <summary>
    /// Marks the player dead; the ground ray stops running for them. A normal death turns the run
    /// onto the other axis and throws the player up at JumpSpeed, so they leave the track and fall
    /// until the off-screen check calls GameIsOver. A squash keeps them in place, tilts them
    /// randomly and calls GameIsOver after 2 s.
    /// </summary>
    void KillPlayer(bool squash = false)
    {
        _playerIsDead = true;
        _playerIsSquashed = squash;
        CameraShakeRoot.DOShakePosition(0.2f, 0.4f, 20);

        PlaySound("Scream", 0.2f, MainCharacter.gameObject.GetComponent<CharacterScript>().VoicePitch);
        if (!squash)
        {
            _playerGoingRight = !_playerGoingRight;
            _playerVSpeed = JumpSpeed;
            if (_turnTween != null)
                _turnTween.Kill();
            _turnTween = MainCharacter.DORotate(new Vector3(0, _playerGoingRight ? 0 : 90f, 0), 1f).SetEase(Ease.OutQuad);
        }
        else
        {
            DOVirtual.DelayedCall(2, GameIsOver, true);
            MainCharacter.transform.localEulerAngles = new Vector3(0, (_playerGoingRight ? 0 : 90f) + UnityEngine.Random.Range(-20f, 20f), 0);
            GameManager.Instance.UpdateMission("die_squashed", 1);
        }
    }

    /// <summary>
    /// Recycles the oldest segment: releases the block objects it still owns after stopping their
    /// tweens, its elements and its saws, removes it from the list and increments _segmentOffset so
    /// global segment numbers keep their meaning.
    /// </summary>
    void RemoveFirstSegment()
    {
        if (_entrance != null)
        {
            _entrance.SetActive(false);
            _entrance = null;
        }
        foreach (LevelBlock block in LevelSegments[0].Blocks)
        {
            if (block.AssociatedBlock != null)
            {   
                var bs = block.AssociatedBlock.GetComponentInChildren<BlockScript>();
                if (bs.Block == block)
                {
                    var go = block.AssociatedBlock.gameObject;
                    go.transform.DOKill();
                    ObjectPool.Release(go);
                }
            }
        }
        foreach (var el in LevelSegments[0].Elements)
        {
            ObjectPool.Release(el);
        }
        LevelSegments[0].Elements.Clear();
        foreach (var el in LevelSegments[0].Saws)
        {
            el.transform.DOKill();
            ObjectPool.Release(el);
        }
        LevelSegments[0].Saws.Clear();
        LevelSegments.RemoveAt(0);
        _segmentOffset++;
    }

    /// <summary>
    /// Finds a child of SoundsRoot by name and plays its AudioSource from the start with the given
    /// volume and pitch; an unknown name only logs a warning.
    /// </summary>
    void PlaySound(string soundName, float volume = 1f, float pitch = 1f)
    {
        var child = SoundsRoot.FindChild(soundName);
        if (child == null)
        {
            Debug.LogWarning("Cannot find sound " + soundName);
            return;
        }
        var audio = child.gameObject.GetComponent<AudioSource>();
        audio.volume = volume;
        audio.pitch = pitch;
        audio.time = 0.0f;
        audio.Play();
    }
}
