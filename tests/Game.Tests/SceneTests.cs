using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// GameScene as the host builds it, driven through the host's commands: the boot to the map with the current level in
/// front.
/// </summary>
[Collection("Engine")]
public class SceneTests
{
	static GameHost s_host;

	/// <summary>Boots with that many levels passed and waits for the map to settle on the current level.</summary>
	static void BootToMap(int passed)
	{
		s_host = TestData.BootToMap(TextWriter.Null, true, () => Backup.instance.passedLevel = passed);
		if (CommonSpace.instance.livesSystem.lives == 0)
		{
			CommonSpace.instance.livesSystem.AddBoughtLife(1);
		}
		s_host.Execute("wait 12");
	}

	[Fact]
	public void Boot_ShowsTheMap_WithTheCurrentLevelInFront()
	{
		BootToMap(3);
		string show = s_host.Execute("show");
		Assert.Contains("screen: Map", show);
		Assert.Contains("MapMenu (dfPanel)", show);
		Match front = Regex.Match(show, "point_4 level 4 current .* at (\\d+) (\\d+)");
		Assert.True(front.Success, show);
		Assert.InRange(int.Parse(front.Groups[2].Value), 0, Screen.height);
		Assert.Contains("point_5 level 5 locked", show);
	}
}
