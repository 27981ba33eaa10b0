using System;
using System.IO;

/// <summary>A booted test starts as a first run on a new device: GAME_DATA names a new, empty folder.</summary>
static class TestData
{
	public static void Fresh()
	{
		Environment.SetEnvironmentVariable("GAME_DATA", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
	}
}
