using System;
using System.IO;
using System.Threading;

/// <summary>A booted test starts as a first run on a new device: GAME_DATA names a new, empty folder.</summary>
static class TestData
{
	public static void Fresh()
	{
		Environment.SetEnvironmentVariable("GAME_DATA", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
	}

	/// <summary>
	/// Boots (on new data when fresh) and runs frames until the map shows: the boot waits for the server backup, read
	/// on another thread. setup runs after the boot scene is up, before GameScene loads, as a save read at the boot.
	/// </summary>
	public static GameHost BootToMap(TextWriter output, bool fresh = true, Action setup = null)
	{
		GameHost host = new GameHost(output);
		if (fresh)
		{
			Fresh();
		}
		host.Boot(false);
		if (setup != null)
		{
			setup();
		}
		for (int i = 0; i < 100 && (MenuController.instance == null || !MenuController.instance.isMapScreen); i++)
		{
			host.Execute("frames 10");
			Thread.Sleep(20);
		}
		return host;
	}
}
