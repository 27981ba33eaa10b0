using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The map drum: its points laid on the drum and numbered by the playlist, and the ending after the last level.
/// </summary>
[Collection("Engine")]
public class MapTests
{
	/// <summary>A playlist given as text, as BoardDataFile.LoadPlayList returns it.</summary>
	class TextPlayList : BoardDataFile
	{
		readonly string m_text;
		public TextPlayList(string text) : base(GameType.Shapes, GameKind.Survival) { m_text = text; }
		public override string LoadPlayList() { return m_text; }
	}

	[Fact]
	public void MapPoints_AreLaidOnTheDrum_AndNumberedAsThePlayListSays()
	{
		// 12 points (so string order would put point_10 after point_1), 14 levels: two laps
		GameObject ground = new GameObject("MapGround");
		const int points = 12;
		const float step = 2f * Mathf.PI * MapDeformer.RADIUS / points;
		for (int k = 1; k <= points; k++)
		{
			GameObject point = new GameObject("point_" + k);
			point.transform.parent = ground.transform;
			point.transform.localPosition = new Vector3(0f, 0f, (k - 1) * step);
		}
		Dictionary<string, float> nameToAngle = new Dictionary<string, float>();
		new MapDeformer(ground, nameToAngle).Execute();

		// as MapController.GetAllCheckPointNames: index in child order, names in CheckPointComparer order
		List<string> names = new List<string>();
		Dictionary<string, int> index = new Dictionary<string, int>();
		for (int i = 0; i < ground.transform.childCount; i++)
		{
			index[ground.transform.GetChild(i).name] = names.Count;
			names.Add(ground.transform.GetChild(i).name);
		}
		names.Sort(new CheckPointComparer());
		Assert.Equal(new[] { "point_9", "point_10", "point_11", "point_12" }, names.GetRange(8, 4).ToArray());

		string text = "";
		for (int level = 1; level <= 14; level++)
		{
			text += "SS/l" + level + (level == 13 ? ">ST/l13b" : "") + "\r\n" + (level == 5 ? "\n" : "");
		}
		MapPlayListNew playList = new MapPlayListNew();
		playList.Init(new TextPlayList(text), names, index);
		Assert.Equal(2, playList.GetCycleCount(1));
		for (int level = 1; level <= 14; level++)
		{
			string point = playList.GetCheckPointName(level);
			Assert.Equal("point_" + ((level - 1) % points + 1), point);
			Assert.Equal(level, playList.GetLevelNum(playList.GetCycle(level), point, true));
			Assert.Equal("SS/l" + level, playList.GetLevelFullName(level, 0));
		}
		Assert.Equal(new List<string> { "SS/l13", "ST/l13b" }, playList.GetAllLevelFullNames(2, "point_1"));
		Assert.Equal(0, playList.GetLevelNum(2, "point_3", true));

		// the road climbs the drum in level order, every point at the drum's radius, standing out from it
		for (int k = 1; k <= points; k++)
		{
			Transform point = ground.transform.Find("point_" + k);
			Assert.Equal((k - 1) * 360f / points, nameToAngle["point_" + k], 3);
			Vector3 p = point.localPosition;
			Assert.Equal(MapDeformer.RADIUS, Mathf.Sqrt(p.y * p.y + p.z * p.z), 3);
			Assert.True(Vector3.Distance(point.localRotation * Vector3.up, p / MapDeformer.RADIUS) < 1e-3f);
		}
	}

	[Fact]
	public void PlayPastTheLastLevel_ShowsTheEndingPages()
	{
		int passed = Backup.instance.passedLevel;
		try
		{
			// every built-in level passed, so the current level is one past the last
			GameHost host = TestData.BootToMap(TextWriter.Null, true, () => Backup.instance.passedLevel =
				new BoardDataAsset(GameType.Shapes, GameKind.Survival).LoadPlayList().Trim().Split('\n').Length);
			if (CommonSpace.instance.livesSystem.lives == 0)
			{
				CommonSpace.instance.livesSystem.AddBoughtLife(1);
			}
			host.Execute("wait 12");
			host.Execute("click MapMenu/ButtonPlay");
			host.Execute("wait 1");

			dfControl map = MenuController.instance.dfMapMenu;
			string firstPage = new BoardDataAsset(GameType.Shapes, GameKind.Survival).LoadMapEnding()[0].TrimEnd();
			Assert.Equal(firstPage, map.Find<dfPanel>("PanelTutorText").Find<dfLabel>("LabelText").Text);
			Assert.True(map.Find<dfPanel>("PanelIntroShield").IsVisible);
			Assert.True(MenuController.instance.isMapScreen);
		}
		finally
		{
			Backup.instance.passedLevel = passed;
		}
	}
}
