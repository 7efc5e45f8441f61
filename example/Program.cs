/*
 * Parses the arguments, then either runs the component examples or builds the platform and game
 * scenes, steps one frame and replays commands line by line from a file or the given reader. Host
 * keeps the game and the writer for all commands. Each command becomes engine input, a platform
 * call or a query. Host then steps a frame, except after a rejected or unknown command or a wait,
 * and prints a status line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: builds the scene the engine would load, runs frames at 60 per second of game time, and
/// plays the commands of a file (or of standard input), printing the game's log and a status line after
/// each command.
/// </summary>
public static class Program
{
	/// <summary>
	/// Sixty frames per second of game time, so "wait 1.5" steps Math.Round(90) = 90 frames.
	/// </summary>
	const float FrameTime = 1f / 60f;

	/// <summary>
	/// Names looked up with GameObject.Find for the status line, printed in this order.
	/// </summary>
	static readonly string[] Panels =
	{
		"TitlePanel", "TutoPanel", "MatrixHand", "PausePanel", "ContinuePopup", "GameOverPanel", "BlackScreen",
		"MessagePopup", "RatingPopup", "RequestNotifsPopup", "CrossPromoPopup"
	};

	public static int Main(string[] args)
	{
		return Run(args, Console.In, Console.Out);
	}

	/// <summary>
	/// Returns 0 on success and 2 on bad arguments or a missing commands file.
	/// </summary>
	public static int Run(string[] args, TextReader input, TextWriter output)
	{
		string dataPath = "playerdata", commandsFile = null;
		int seed = 0;
		for (int i = 0; i < args.Length; i++)
		{
			// The component run returns at once, so any option after it is never read.
			if (args[i] == "--components")
			{
				EngineHost.Log = output;
				ComponentsExample.Run(output);
				return 0;
			}
			// An option lacking its value, or "--seed" followed by a non-integer, falls through to
			// the usage branch, as does any unknown option.
			if (args[i] == "--data" && i + 1 < args.Length) dataPath = args[++i];
			else if (args[i] == "--seed" && i + 1 < args.Length && int.TryParse(args[i + 1], out seed)) i++;
			else if (!args[i].StartsWith("--")) commandsFile = args[i];
			else
			{
				output.WriteLine("usage: [--data DIR] [--seed N] [commands file] | --components");
				return 2;
			}
		}
		if (commandsFile != null && !File.Exists(commandsFile))
		{
			output.WriteLine("no such commands file: " + commandsFile);
			return 2;
		}

		// Log and GameAssembly are set before Reset, which gets the data folder and seed.
		EngineHost.Log = output;
		EngineHost.GameAssembly = typeof(GamePlayScript).Assembly;
		EngineHost.Reset(dataPath, seed);
		// Started before the scene is built; null when it could not start, and the game still
		// runs.
		Backend.BackendServer backend = StartBackend(output);
		SceneBuilder.BuildPlatform();
		GamePlayScript game = SceneBuilder.BuildGame();
		// One frame is stepped before the first status line is printed.
		EngineHost.Step(FrameTime);
		var host = new Host { Game = game, Output = output };
		host.Status();

		// The using statement disposes the reader, including the passed-in input when no file was
		// given.
		using (TextReader commands = commandsFile != null ? new StreamReader(commandsFile) : input)
		{
			string line;
			while ((line = commands.ReadLine()) != null)
			{
				line = line.Trim();
				// Blank lines and lines starting with "#" are skipped without echo or status.
				if (line.Length == 0 || line.StartsWith("#")) continue;
				output.WriteLine("> " + line);
				host.Execute(line);
				host.Status();
			}
		}
		if (backend != null) backend.Dispose();
		return 0;
	}

	/// <summary>The game's server stand-in, at the address the settings name.</summary>
	static Backend.BackendServer StartBackend(TextWriter output)
	{
		try
		{
			// The port comes from the settings' URL; with no explicit port, Uri.Port gives the
			// scheme's default (80 for http). A malformed URL or a failing server lands in the
			// catch.
			return new Backend.BackendServer(new Uri(HyperCubeSettings.Instance.BackendURL).Port);
		}
		catch (Exception e)
		{
			output.WriteLine("backend not started at " + HyperCubeSettings.Instance.BackendURL + ": " + e.Message);
			return null;
		}
	}

	class Host
	{
		public GamePlayScript Game;
		public TextWriter Output;

		void Frames(int count)
		{
			for (int i = 0; i < count; i++) EngineHost.Step(FrameTime);
		}

		void Say(string text) { Output.WriteLine("[host] " + text); }

		public void Execute(string line)
		{
			// Splits into the command and the rest: "notify-in 3 Come back" gives "notify-in" and
			// "3 Come back". The line is trimmed and non-empty, so words[0] always exists.
			string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			string command = words[0].ToLowerInvariant(), arg = words.Length > 1 ? words[1].Trim() : null;
			HyperCubePlatform platform = HyperCubePlatform.Instance;
			float number;
			switch (command)
			{
				case "wait":
					if (arg == null || !float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out number) || number < 0)
					{
						Say("wait needs a number of seconds");
						return;
					}
					// Seconds are rounded to whole frames: 0.01 s gives 0.6, so one frame; 0.008 s
					// gives 0.48, so none. The return skips the extra frame stepped at the end.
					Frames((int)Math.Round(number * 60));
					return;
				case "tap":
					EngineHost.Tap();
					break;
				case "click":
					// A click that finds no shown button is reported, but a frame is still
					// stepped.
					if (arg == null || !EngineHost.Click(arg)) Say("no button shown named " + arg);
					break;
				case "back":
					EngineHost.PressKey(KeyCode.Escape);
					break;
				case "pause":
				case "resume":
					EngineHost.SetPaused(command == "pause");
					break;
				case "achievements":
					platform.DisplayAchievements();
					break;
				case "leaderboard":
					platform.ShowStoreLeaderBoard();
					break;
				case "rate":
					platform.DisplayRatingPopup((shown, rated) => Say("rating popup closed, rated: " + rated), true);
					break;
				case "support":
					platform.OpenSupportURL();
					break;
				case "share":
					NativeFeaturesManager.Instance.SocialShare("Share", Game.Cam, arg ?? string.Empty, 270, 480);
					break;
				case "language":
					if (arg == null)
					{
						Say("language needs a code");
						return;
					}
					platform.ChangeLanguage(arg);
					Say("language: " + LocalizationManager.Instance.LanguageCodeSuffix);
					break;
				case "notifications":
					if (arg == "on") platform.EnableLocalNotifications();
					else if (arg == "off") platform.DisableNotifications();
					else if (arg == "ask") platform.DisplayRequestNotifications(accepted => Say("notifications request answered: " + accepted));
					else Say("notifications on|off|ask");
					break;
				case "notify-in":
					// "2 Hi there" splits into the day count "2" and the text "Hi there"; without
					// a space there is no text and the usage is printed.
					string[] parts = (arg ?? string.Empty).Split(new[] { ' ' }, 2);
					int days;
					if (parts.Length < 2 || !int.TryParse(parts[0], out days))
					{
						Say("notify-in DAYS TEXT");
						return;
					}
					// The id is built from the current tick count, so repeated commands get
					// different ids.
					platform.AddNotification("host_" + DateTime.Now.Ticks, DateTime.Now.AddDays(days), parts[1]);
					break;
				case "restore":
					platform.RestoreNonConsumableOffers(offer => Say("restored: " + (offer != null ? offer.Id : "end")));
					break;
				case "buy":
					// The id must match an offer's Id exactly, case included.
					Offer offer = LocalRegistryManager.GetLocalRegistry().Config.Offers.FirstOrDefault(o => o.Id == arg);
					if (offer == null)
					{
						Say("no offer " + arg + "; offers: " + string.Join(", ", LocalRegistryManager.GetLocalRegistry().Config.Offers.Select(o => o.Id)));
						return;
					}
					platform.PurchaseOffer(offer, (purchased, o) => Say("purchase of " + o.Id + ": " + (purchased ? "done" : "refused")));
					break;
				case "banner":
					platform.DisplayAdBanner(arg, shown => Say("banner shown: " + shown));
					break;
				case "interstitial":
					Say("interstitial requested: " + platform.DisplayInterstitialAd(arg, shown => Say("interstitial closed, shown: " + shown)));
					break;
				case "crosspromo":
					Say("cross promo: " + platform.DisplayCrossPromoInterstitial(shown => Say("cross promo closed, shown: " + shown)));
					break;
				case "cloudsave":
					// The callback's parameter is an object and is cast to bool.
					HyperCubeServerManager.Instance.SaveGameToBackend(kept => Say("cloud save " + ((bool)kept ? "done" : "failed") + ", stamp "
						+ HyperCubeSaveManager.Instance.GameSaveContainer.Stamp));
					break;
				case "device":
					Say("device id: " + NativeFeaturesManager.Instance.GetDeviceUID() + ", language: " + NativeFeaturesManager.Instance.GetDeviceLanguageCode()
						+ ", notification token: " + NativeFeaturesManager.Instance.GetNotificationToken());
					break;
				case "permission":
					if (arg == null)
					{
						Say("permission needs a name");
						return;
					}
					// The permission is checked, then requested.
					AndroidNativeProxy.Instance.CheckAndroidPermission(arg);
					AndroidNativeProxy.Instance.AskForAndroidPermission(arg);
					break;
				default:
					Say("unknown command: " + command);
					return;
			}
			// One frame after each accepted command, so the status line shows its effect.
			Frames(1);
		}

		/// <summary>Time, runner position, score, currency and what is shown.</summary>
		public void Status()
		{
			var shown = new List<string>();
			foreach (string panel in Panels)
			{
				// GameObject.Find returns only active objects, so a hidden panel is left out.
				GameObject go = GameObject.Find(panel);
				if (go == null) continue;
				// Only the tutorial panel and the message popup show their text; other panels are
				// listed by name.
				Text text = panel == "TutoPanel" ? Game.GameView.TutoText : panel == "MessagePopup" ? GameObject.Find("MessageText").GetComponent<Text>() : null;
				shown.Add(text != null ? panel + " \"" + text.text + "\"" : panel);
			}
			if (BannerView.Shown != null) shown.Add("Banner");
			// Invariant culture keeps the decimal point in the time regardless of locale; currency
			// is truncated to a whole number.
			Output.WriteLine(string.Format(CultureInfo.InvariantCulture, "status t={0:0.00} pos={1} score={2} currency={3} shown=[{4}]",
				Time.time, Game.MainCharacter.localPosition, GameManager.Instance.CurrentGameScore,
				(long)HyperCubeSaveManager.Instance.GameSaveContainer.CurrencyAmount, string.Join(", ", shown)));
		}
	}
}
