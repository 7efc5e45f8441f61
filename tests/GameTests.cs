/*
 * Drives the built game scene frame by frame through Autoplay and EngineHost and checks gameplay
 * rules: the first-launch tutorial, scoring and path generation, coins, missions and backgrounds,
 * continue and game over, pause, and random pattern choice. Each test starts with Launch, which
 * can mark the tutorial done in the save, then builds the platform and the game, wraps the game in
 * an Autoplay and runs one second. Most tests then call TapToPlay to leave the title panel.
 * Private state of the game is read through _player.Field, and in the last test through
 * reflection, so these tests depend on those private member names. EngineHost.Reset restarts the
 * engine on the same data folder, and the tutorial test relies on its saved files surviving that
 * restart.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CloudOnce;
using GameAnalyticsSDK;
using Supersonic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameTests : EngineTest
{
	/// <summary>
	/// The game built by the last Launch; each call replaces it.
	/// </summary>
	GamePlayScript _game;
	/// <summary>
	/// Plays the game for the tests; every PlayUntil result is asserted true, so each call must
	/// reach its condition.
	/// </summary>
	Autoplay _player;

	/// <summary>The scene built and started as on a launch, the tutorial already done unless asked.</summary>
	void Launch(bool tutorialDone = true)
	{
		Backend.BackendServer server = Server;
		// The flag is written to disk before the scene is built, so the game reads the tutorial as
		// done from the start.
		if (tutorialDone)
		{
			HyperCubeSaveManager.Instance.GameSaveContainer.GameSave.TutorialDone = true;
			HyperCubeSaveManager.Instance.SaveToDisk();
		}
		SceneBuilder.BuildPlatform();
		_game = SceneBuilder.BuildGame();
		_player = new Autoplay(_game);
		// One second of engine time lets the scene start and the title panel come up before any
		// tap.
		EngineHost.Run(1f);
	}

	/// <summary>
	/// A single tap and one 60 Hz frame must be enough to close the title panel, which is checked
	/// present before and gone after.
	/// </summary>
	void TapToPlay()
	{
		Assert.True(GameObject.Find("TitlePanel"));
		EngineHost.Tap();
		EngineHost.Step(1f / 60f);
		Assert.False(GameObject.Find("TitlePanel"));
	}

	/// <summary>
	/// GameObject's implicit bool conversion makes this true only when an active object of that
	/// name is found.
	/// </summary>
	static bool Shown(string name) { return GameObject.Find(name); }

	[Fact]
	public void TutorialPlaysThroughItsPromptsOnFirstLaunchOnly()
	{
		// With the tutorial not marked done, the game starts in tutorial mode.
		Launch(tutorialDone: false);
		Assert.True(GameManager.Instance.TutorialModeIsOn);
		TapToPlay();

		// Collects each distinct tutorial panel text in first-seen order, and the lowest time
		// scale seen on any frame.
		var prompts = new List<string>();
		float slowest = 1f;
		Text tuto = GameObject.Find("GameView").GetComponent<GameViewScript>().TutoText;
		Assert.True(_player.PlayUntil(() =>
		{
			if (Shown("TutoPanel") && !prompts.Contains(tuto.text)) prompts.Add(tuto.text);
			slowest = Mathf.Min(slowest, Time.timeScale);
			// Step 4 is reached after exactly the first two prompts, as the assertion below
			// requires.
			return _player.Field<int>("_tutorialStep") == 4;
		}));
		Assert.Equal(new[] { "Tap to turn", "Tap to jump" }, prompts);

		// Missing the spikes after the jump prompt: the runner comes back at its checkpoint, segment 2.
		_player.SkipNextJump = true;
		// Plays on until the game records the tutorial death event for step 4.
		Assert.True(_player.PlayUntil(() => GameAnalytics.RecordedEvents.Contains("design TutorialDie {step: 04}")));
		_player.SkipNextJump = false;
		Assert.Equal(new Vector3(13.6f, 0.11f, 17f), _game.MainCharacter.localPosition);
		// The step goes back to 2, so steps 3 and 4 are reported a second time in the analytics
		// check below.
		Assert.Equal(2, _player.Field<int>("_tutorialStep"));

		Assert.True(_player.PlayUntil(() =>
		{
			if (Shown("TutoPanel") && !prompts.Contains(tuto.text)) prompts.Add(tuto.text);
			slowest = Mathf.Min(slowest, Time.timeScale);
			// Plays on until the game leaves tutorial mode.
			return !GameManager.Instance.TutorialModeIsOn;
		}));
		Assert.Equal(10, _player.Field<int>("_tutorialStep"));
		Assert.Contains("Tap to jump...", prompts);
		Assert.Contains("...and tap again in the air to double jump", prompts);
		Assert.Contains("Tutorial complete!", prompts);
		// The time scale must have dropped below 0.8 on at least one frame during the tutorial.
		Assert.True(slowest < 0.8f);
		// Each step reached is reported to analytics, the checkpoint's steps again after the death.
		Assert.Equal("00 01 02 03 04 03 04 05 06 07 08 09 10", string.Join(" ", GameAnalytics.RecordedEvents
			.Where(e => e.StartsWith("design TuotorialStep {step: ")).Select(e => e.Substring(28, 2))));
		// Step events share a 28-character prefix, so Substring(28, 2) above takes the two step
		// digits, such as 10 from this final event, which also carries a suffix.
		Assert.Contains("design TuotorialStep {step: 10_TutorialComplete}", GameAnalytics.RecordedEvents);

		// After a restart on the same data folder, the saved completion keeps the tutorial off
		// even though Launch does not mark it done.
		EngineHost.Reset(DataPath);
		Launch(tutorialDone: false);
		Assert.False(GameManager.Instance.TutorialModeIsOn);
		Assert.False(_player.Field<bool>("_tutorialMode"));
	}

	[Fact]
	public void RunnerTurnsScoresAndThePathMovesOn()
	{
		Launch();
		TapToPlay();
		// The first point comes when the runner reaches segment 1, and the score text shows it at
		// once.
		Assert.True(_player.PlayUntil(() => GameManager.Instance.CurrentGameScore == 1));
		Assert.Equal(1, _player.Field<int>("_playerCurrentSegment"));
		Assert.Equal(1, _game.ScoreText.Value);
		// _segmentOffset grows once segments behind the runner are dropped from the list; from
		// then on list indexes differ from segment numbers by this offset.
		Assert.True(_player.PlayUntil(() => _game._segmentOffset > 0));
		var segments = _player.Field<List<LevelSegment>>("LevelSegments");
		// The generated path holds at least 25 blocks, and its last segment ends farther from the
		// origin than the first one starts.
		Assert.True(segments.Sum(s => s.Blocks.Length) >= 25);
		Assert.True(segments[segments.Count - 1].EndPosition.magnitude > segments[0].StartPosition.magnitude);
	}

	[Fact]
	public void CoinsMissionsAndBackgroundsAreKept()
	{
		Launch();
		TapToPlay();
		Assert.True(_player.PlayUntil(() => _player.Field<int>("_lastWalkedSegment") == 1));
		// Coin mission progress is set to 9, one short of coins_10.
		GameManager.Instance.UpdateMission("coins", 9);

		// A coin on the runner's way is collected, and completes the coin mission (reward 50).
		LevelSegment seg = _player.BlockUnder().Segment;
		GameObject coin = _game.CoinPool.Instantiate();
		coin.SetActive(true);
		// A pooled coin is put 1.5 above the runner and registered with the current segment, so
		// the next frame collects it.
		coin.transform.localPosition = _game.MainCharacter.localPosition + new Vector3(0, 1.5f, 0);
		seg.Coins.Add(coin);
		EngineHost.Step(1f / 60f);
		Assert.True(coin.GetComponent<Animator>().GetBool("IsCollected"));
		HyperCubeGameSaveContainer save = HyperCubeSaveManager.Instance.GameSaveContainer;
		// Currency 51 is the one collected coin plus the coins_10 reward of 50.
		Assert.Equal(51L, (long)save.CurrencyAmount);
		Assert.Contains("coins_10", save.GameSave.CompletedMissions);
		Assert.Equal(1, save.AchievementsProgression.GetValueOfAchievementCounter("pickCoin"));

		// Leaving a background unlocks it: this segment is made lava (2), the next one is not.
		long currency = save.CurrencyAmount;
		// Marking every block of the walked segment as background 2 makes leaving it unlock that
		// background.
		foreach (LevelBlock block in seg.Blocks) block.BG = 2;
		// Waits until the block under the runner belongs to another segment; BlockUnder can be
		// null, hence the first check.
		Assert.True(_player.PlayUntil(() => _player.BlockUnder() != null && _player.BlockUnder().Segment != seg));
		EngineHost.Step(1f / 60f);
		// Background 0 is unlocked from the start, so the list becomes 0 then 2 and the counter
		// reads 2.
		Assert.Equal(new[] { 0, 2 }, save.GameSave.UnlockedBGs);
		Assert.Equal(2, save.AchievementsProgression.GetValueOfAchievementCounter("unlockedBGs"));
		Assert.Contains("pass_lava", save.GameSave.CompletedMissions);
		Assert.DoesNotContain("pass_ice", save.GameSave.CompletedMissions);
		// Only a lower bound is checked on the currency gained.
		Assert.True((long)save.CurrencyAmount >= currency + 100);
	}

	[Fact]
	public void MissionsCountByTypeAndParamAndPayOnce()
	{
		Launch();
		GameProgressData progress = HyperCubeSaveManager.Instance.GameSaveContainer.GameSave;
		// A param other than Indy leaves the Indy coin mission untracked.
		GameManager.Instance.UpdateMission("coins_char", 20, false, "Other");
		Assert.False(progress.MissionProgress.ContainsKey("indy_coins_25"));
		GameManager.Instance.UpdateMission("coins_char", 20, false, "Indy");
		// With the third argument true the value replaces the count: 20 then 3 leaves 3, not 23.
		GameManager.Instance.UpdateMission("coins_char", 3, true, "Indy");
		Assert.Equal(3, progress.MissionProgress["indy_coins_25"]);
		GameManager.Instance.UpdateMission("die_saw", 1);
		// The second die_saw call must not pay again: currency ends at 10.
		GameManager.Instance.UpdateMission("die_saw", 1);
		Assert.Equal(10L, (long)HyperCubeSaveManager.Instance.GameSaveContainer.CurrencyAmount);
	}

	/// <summary>Plays until the runner is past segment 3, then stops tapping: it falls.</summary>
	void DieAfterSegmentThree()
	{
		// The autoplayer stops once _lastWalkedSegment reaches 3; without taps the runner falls.
		Assert.True(_player.PlayUntil(() => _player.Field<int>("_lastWalkedSegment") >= 3));
		// At most 900 frames of 1/60 s, 15 seconds of game time, waiting for either the continue
		// popup or the game over panel.
		for (int i = 0; i < 900 && !Shown("ContinuePopup") && !Shown("GameOverPanel"); i++) EngineHost.Step(1f / 60f);
	}

	[Fact]
	public void ContinueAfterAWatchedVideoRestoresTheRunner()
	{
		Launch();
		TapToPlay();
		DieAfterSegmentThree();
		Assert.True(Shown("ContinuePopup"));
		// The segment number where the runner last walked, read before continuing.
		int segment = _player.Field<int>("_lastWalkedSegment");
		Assert.True(EngineHost.Click("ContinueButton"));
		// Clicking Continue plays the video; the game resumes once _gameOver clears, within the
		// bound passed to PlayUntil.
		Assert.True(_player.PlayUntil(() => !_player.Field<bool>("_gameOver"), 120));

		// The list starts at segment _segmentOffset, so a segment number minus the offset gives
		// its index.
		LevelSegment restored = _player.Field<List<LevelSegment>>("LevelSegments")[segment - _game._segmentOffset];
		Assert.All(restored.Blocks, b => Assert.Contains(b.Type, new[] { BlockType.block, BlockType.stairs, BlockType.empty, BlockType.sawBlock, BlockType.sawStairs }));
		Assert.Empty(restored.Saws);
		// The runner is put back 3.5 above the start of the restored segment.
		Assert.Equal(restored.StartPosition + new Vector3(0, 3.5f, 0), _game.MainCharacter.localPosition);
		int score = GameManager.Instance.CurrentGameScore;
		// Scoring goes on: at least two more points after the continue.
		Assert.True(_player.PlayUntil(() => GameManager.Instance.CurrentGameScore > score + 1));

		// A second death ends the game at once.
		for (int i = 0; i < 900 && !Shown("GameOverPanel"); i++) EngineHost.Step(1f / 60f);
		Assert.True(Shown("GameOverPanel"));
		Assert.False(Shown("ContinuePopup"));
	}

	[Fact]
	public void GameOverKeepsTheScoreAndShowsInterstitialsEveryFewPlays()
	{
		Launch();
		TapToPlay();
		DieAfterSegmentThree();
		Assert.True(EngineHost.Click("NoThanksButton"));
		int score = GameManager.Instance.CurrentGameScore;
		// Dying after segment 3 leaves a score of at least 2.
		Assert.True(score >= 2);
		Assert.True(Shown("GameOverPanel"));
		Assert.Equal(score.ToString(), GameObject.Find("GameOverScore").GetComponent<Text>().text);
		// The score becomes the saved high score and the leaderboard best, and LastPlayIdx counts
		// this first play.
		Assert.Equal((long)score, (long)HyperCubeSaveManager.Instance.GameSaveContainer.HighScore);
		Assert.Equal(score, Cloud.BestScores["leaderboard"]);
		Assert.Equal(1, LocalRegistryManager.GetLocalRegistry().LastPlayIdx);
		// The game over interstitial shows after this first game, within the PlayUntil bound.
		Assert.True(_player.PlayUntil(() => Agent.LastShown == "interstitial interstitial_gameover", 60));

		// Replay: a new level; without video, a death ends the game; no interstitial before 3 plays.
		Agent.LastShown = null;
		Agent.HasVideo = false;
		Assert.True(EngineHost.Click("ReplayButton"));
		// Replay resets the score and puts the runner back at its start position.
		Assert.Equal(0, GameManager.Instance.CurrentGameScore);
		Assert.Equal(new Vector3(0, -0.06f, 0), _game.MainCharacter.localPosition);
		TapToPlay();
		DieAfterSegmentThree();
		Assert.True(Shown("GameOverPanel"));
		// The high score keeps the first game's value.
		Assert.Equal((long)score, (long)HyperCubeSaveManager.Instance.GameSaveContainer.HighScore);
		EngineHost.Run(1f);
		// No interstitial in the second game: the ad space stays off for the plays after its last
		// display, three in the ad space test.
		Assert.Null(Agent.LastShown);
	}

	[Fact]
	public void PauseStopsTweensAndAnimatorOnlyWhenPlaying()
	{
		Launch();
		// Pausing the application before play starts shows no pause panel.
		EngineHost.SetPaused(true);
		Assert.False(Shown("PausePanel"));
		EngineHost.SetPaused(false);
		TapToPlay();
		EngineHost.Run(1.5f);

		Assert.True(EngineHost.Click("PauseButton"));
		Assert.True(Shown("PausePanel"));
		Animator animator = _game.MainCharacter.GetComponent<Animator>();
		// The pause button stops the runner's Animator by setting its speed to 0, and the boulder
		// and runner keep their positions.
		Assert.Equal(0f, animator.speed);
		Vector3 boulder = _game.BoulderTransform.localPosition, runner = _game.MainCharacter.localPosition;
		EngineHost.Run(0.5f);
		Assert.Equal(boulder, _game.BoulderTransform.localPosition);
		Assert.Equal(runner, _game.MainCharacter.localPosition);

		Assert.True(EngineHost.Click("ResumeButton"));
		// Resume sets the speed back to 1, and the boulder moves again.
		Assert.Equal(1f, animator.speed);
		EngineHost.Run(0.6f);
		Assert.NotEqual(boulder, _game.BoulderTransform.localPosition);
		// The music high-pass cutoff is 0 after resuming.
		Assert.Equal(0f, _game.MusicHighPass.cutoffFrequency);

		// During play, an application pause does bring up the pause panel.
		EngineHost.SetPaused(true);
		Assert.True(Shown("PausePanel"));
	}

	[Fact]
	public void PatternChoiceCanReturnEveryEligiblePattern()
	{
		Launch();
		// SelectRandomPattern is private and is called through reflection with no arguments.
		MethodInfo select = typeof(GamePlayScript).GetMethod("SelectRandomPattern", BindingFlags.NonPublic | BindingFlags.Instance);
		var patterns = _player.Field<List<PatternDef>>("_patterns");
		// With _segmentsCount at 0, only patterns with AppearAt 0 may come out.
		typeof(GamePlayScript).GetField("_segmentsCount", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_game, 0);
		var picked = new HashSet<PatternDef>();
		// 3000 draws make it near certain that each eligible pattern comes out at least once.
		for (int i = 0; i < 3000; i++) picked.Add((PatternDef)select.Invoke(_game, null));
		// Filtering the full list through the picked set keeps list order, so draw order does not
		// matter and a missing or ineligible pattern fails the comparison.
		Assert.Equal(patterns.Where(p => p.AppearAt == 0).ToList(), patterns.Where(picked.Contains).ToList());
	}
}
