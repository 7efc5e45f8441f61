/*
 * Runs the command-line host on the test data folder with a scripted input of wait and tap
 * commands and checks the status lines it writes. The tutorial is marked done and saved first so
 * the run starts at the title panel. Status lines are picked out of the output by their prefix,
 * and the unknown jump command is reported on the output while Program.Run still returns 0.
 */
using System.IO;
using System.Linq;
using Xunit;

public class HostTests : EngineTest
{
	[Fact]
	public void HostPlaysCommandsAndPrintsAStatusLineAfterEach()
	{
		HyperCubeSaveManager.Instance.GameSaveContainer.GameSave.TutorialDone = true;
		HyperCubeSaveManager.Instance.SaveToDisk();
		var output = new StringWriter();

		int code = Program.Run(new[] { "--data", DataPath }, new StringReader("wait 1\ntap\nwait 0.5\ntap\nwait 4\njump\n"), output);

		Assert.Equal(0, code);
		string[] status = output.ToString().Split('\n').Where(l => l.StartsWith("status ")).ToArray();
		// Seven status lines come out for these six input lines.
		Assert.Equal(7, status.Length);
		Assert.Contains("shown=[TitlePanel]", status[1]);
		Assert.Contains("shown=[]", status[2]);
		Assert.StartsWith("status t=1.55 pos=", status[4]);
		// After four more seconds without a tap, the runner has fallen with score 0 and the game
		// over panel is up.
		Assert.Contains("score=0 currency=0 shown=[GameOverPanel]", status[5]);
		Assert.Contains("[host] unknown command: jump", output.ToString());
	}
}
