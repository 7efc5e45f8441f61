using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's UI: tap to play, tutorial prompts, pause, continue and game over. Its buttons call the
/// public handlers below.
/// </summary>
public class GameViewScript : MonoBehaviour
{
	private const string ContinueAdSpace = "rewarded_continue";

	public GamePlayScript GamePlay;
	public GameObject TitlePanel;
	public GameObject TutoPanel;
	public Text TutoText;
	public GameObject TutoHand;
	public GameObject MatrixHand;
	public GameObject PausePanel;
	public GameObject ContinuePopup;
	public GameObject GameOverPanel;
	public Text GameOverScoreText;

	void Update()
	{
		if (TitlePanel.activeSelf && Input.GetMouseButtonDown(0))
		{
			Play();
		}
	}

	public void Play()
	{
		TitlePanel.SetActive(false);
		GamePlay.StartPlay();
	}

	public void Pause()
	{
		if (GamePlay.CanAutoPauseGame())
		{
			GamePlay.PauseGameplay();
			PausePanel.SetActive(true);
		}
	}

	public void Resume()
	{
		PausePanel.SetActive(false);
		GamePlay.ResumeGameplay();
	}

	#region Tutorial
	/// <summary>
	/// Shows the prompt of a tutorial step that has one, with the hand; -1 hides it.
	/// </summary>
	public void ShowTutoStep(int step)
	{
		string key = "tuto_" + step;
		string text = LocalizationManager.Instance.Localize(key);
		TutoText.text = text;
		TutoPanel.SetActive(step >= 0 && text != key);
		TutoHand.SetActive(TutoPanel.activeSelf);
	}

	public void HideTutoHand()
	{
		TutoHand.SetActive(false);
	}

	public void TutoMatrixHandDisplay(bool show)
	{
		MatrixHand.SetActive(show);
	}

	public void ResumeTutorial()
	{
		ShowTutoStep(-1);
	}

	public void CompleteTutorial()
	{
		GameManager.Instance.CompleteTutorial();
		CallbackInvoker.Instance.InvokeCallback(p => ShowTutoStep(-1), null, 2f, "HideTutorialComplete");
	}
	#endregion

	#region Continue and game over
	/// <summary>
	/// Offers to continue for a rewarded video when one can be shown, else ends the game.
	/// </summary>
	public void PromptContinue()
	{
		if (HyperCubePlatform.Instance.IsRewardedVideoAvailible(ContinueAdSpace))
		{
			ContinuePopup.SetActive(true);
		}
		else
		{
			EndGame();
		}
	}

	public void Continue()
	{
		ContinuePopup.SetActive(false);
		HyperCubePlatform.Instance.DisplayRewardedVideo(ContinueAdSpace, (displayed, rewarded) =>
		{
			if (rewarded)
			{
				GamePlay.RestorePlayerOnTrack();
				GamePlay.Resume();
			}
			else
			{
				EndGame();
			}
		});
	}

	public void EndGame()
	{
		ContinuePopup.SetActive(false);
		GameOverScoreText.text = GameManager.Instance.CurrentGameScore.ToString();
		GameOverPanel.SetActive(true);
		GameManager.Instance.GameOver();
	}

	public void Replay()
	{
		GameOverPanel.SetActive(false);
		GamePlay.BuildLevel(GameManager.Instance.TutorialModeIsOn);
		TitlePanel.SetActive(true);
	}
	#endregion
}
