/*
 * Tests ScoreValues counters and MapUpdater without the game's scenes: moves and attempts with
 * their floor and cap, target counting, reaching and cloning, then a road swap that keeps the
 * ground's own road and other children and replaces its points with the prefab's.
 */
using UnityEngine;
using Xunit;

/// <summary>Rules of the leaf files that joined the build with the engine: the score counters and the road swap of the map.</summary>
[Collection("Engine")]
public class EngineRulesTests
{
	[Fact]
	public void Moves_NeverDropBelowZero_AndAttemptsAreCappedAtTheTotal()
	{
		ScoreValues score = new ScoreValues();
		score.IncreaseMoves(5);
		score.playerAttempts = 4;
		Assert.Equal(1, score.playerShield);

		// 5 - 2 leaves 3 moves, and attempts of 4 are lowered to that total of 3.
		score.IncreaseMoves(-2);
		Assert.Equal(3, score.playerTotalMoves);
		Assert.Equal(3, score.playerAttempts);

		// 3 - 10 would be -7; both counters stop at 0 instead.
		score.IncreaseMoves(-10);
		Assert.Equal(0, score.playerTotalMoves);
		Assert.Equal(0, score.playerAttempts);
	}

	[Fact]
	public void Targets_NeedTheCommonTargetAndEverySlot_AndTheCloneKeepsItsOwnArrays()
	{
		ScoreValues score = new ScoreValues();
		score.InitPlayerScore(true);
		// Two nonzero slots plus the nonzero common target make the count of 3 asserted below.
		score.playerTargets = new int[] { 0, 3, 0, 0, 0, 0, 0, 2 };
		score.playerCommonTarget = 10;
		Assert.Equal(3, score.GetPlayerTargetsCount());

		score.playerScore = new int[] { 0, 3, 0, 0, 0, 0, 0, 2 };
		// Each slot matches its target, yet the common score of 0 is below 10, so the targets are
		// not reached.
		Assert.False(score.IsTargetsReached());
		score.playerCommonScore = 10;
		Assert.True(score.IsTargetsReached());
		// 3 + 2 + 10 = 15.
		Assert.Equal(15, score.GetTotalPlayerScore());

		// Zeroing the clone's slot must leave the original's 3 and un-reach only the clone, while
		// the clone's target still reads 3.
		ScoreValues clone = score.Clone();
		clone.playerScore[1] = 0;
		Assert.Equal(3, score.playerScore[1]);
		Assert.False(clone.IsTargetsReached());
		Assert.Equal(3, clone.GetLastTarget(1));
	}

	[Fact]
	public void RoadSwap_PutsThePrefabsRoadAndPointsOnTheGround_AndDropsTheOldOnes()
	{
		Engine.Reset();
		GameObject roadPrefab = Engine.CreatePrefab("Road", go =>
		{
			new GameObject("road").transform.parent = go.transform;
			GameObject point = new GameObject("point_a");
			point.transform.parent = go.transform;
			point.transform.localPosition = new Vector3(0f, 1f, 0f);
		});
		GameObject ground = null;
		Engine.Build(() =>
		{
			ground = new GameObject("MapGround");
			ground.transform.position = new Vector3(0f, 0f, 5f);
			ground.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
			new GameObject("road").transform.parent = ground.transform;
			new GameObject("point_old").transform.parent = ground.transform;
			new GameObject("tree").transform.parent = ground.transform;
		});

		new MapUpdater(ground, roadPrefab).Execute();
		Engine.RunFrames(1);

		Assert.Equal(3, ground.transform.childCount);
		Assert.NotNull(ground.transform.Find("tree"));
		Assert.NotNull(ground.transform.Find("road"));
		Assert.Null(ground.transform.Find("point_old"));
		Transform point = ground.transform.Find("point_a");
		Assert.True(Vector3.Distance(new Vector3(0f, 1f, 0f), point.localPosition) < 1e-4f);
		// A 90 degree turn about X takes the local (0,1,0) to world (0,0,1), and the ground's
		// (0,0,5) shifts it to (0,0,6).
		Assert.True(Vector3.Distance(new Vector3(0f, 0f, 6f), point.position) < 1e-4f);
		Assert.Null(GameObject.Find("Road(Clone)"));
	}
}
