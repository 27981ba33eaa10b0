using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's own rules over the service stand-ins: the server backup row, billing answers, the game log.
/// </summary>
[Collection("Engine")]
public class ServicesTests
{
	static void WaitFor(Func<bool> done)
	{
		for (int i = 0; i < 200 && !done(); i++)
		{
			Thread.Sleep(25);
		}
		Assert.True(done());
	}

	static ServerBackup LoadedBackup(string uid, string network)
	{
		ServerBackup backup = new ServerBackup(uid, network);
		WaitFor(() => backup.isLoaded);
		return backup;
	}

	[Fact]
	public void ServerBackup_SavedSave_IsReadBackByTheNextBoot_OnlyForItsNetwork()
	{
		string uid = "test-" + Guid.NewGuid().ToString("N");
		DateTime when = new DateTime(2015, 3, 1, 12, 30, 0, DateTimeKind.Utc);
		ServerBackup first = LoadedBackup(uid, "vk");
		Assert.Null(first.dict);

		first.Save(new Dictionary<string, object> {
			{ "lives", new Dictionary<string, object> { { "l", 3 }, { "d", when } } },
			{ "ls", new List<object> { new Dictionary<string, object> { { "n", 7 }, { "sc", 1200 } } } },
		});

		ServerBackup next = null;
		WaitFor(() => (next = LoadedBackup(uid, "vk")).dict != null);
		IDictionary<string, object> lives = (IDictionary<string, object>)next.dict["lives"];
		Assert.Equal(3, Helper.ToInt(lives["l"]));
		Assert.Equal(when, DateTime.Parse(lives["d"].ToString()));
		IDictionary<string, object> level = (IDictionary<string, object>)((IList<object>)next.dict["ls"])[0];
		Assert.Equal(1200, Helper.ToInt(level["sc"]));
		Assert.Null(LoadedBackup(uid, "gp").dict);
	}

	static void BootToMap()
	{
		TestData.BootToMap(TextWriter.Null);
		Assert.True(MenuController.instance.isMapScreen);
	}

	[Fact]
	public void Buy_IsAnsweredUnpaid_UnlessTheStorePaid()
	{
		BootToMap();
		List<bool> answers = new List<bool>();

		new Buy().Execute(true, InventoryType.Hammer, false, answers.Add);
		OnePF.OpenIAB.PayNextPurchaseInTest();
		new Buy().Execute(false, InventoryType.Bomb, true, answers.Add);
		new Buy().Execute(false, InventoryType.Bomb, true, answers.Add);

		Assert.Equal(new[] { false, true, false }, answers);
	}

	[Fact]
	public void PaidPurchaseLeftUnconsumed_IsGrantedOnceByConsumeProducts()
	{
		BootToMap();
		LivesSystem livesSystem = GameObject.FindWithTag("LivesSystem").GetComponent<LivesSystem>();
		int lives = livesSystem.lives;
		OnePF.OpenIAB.PayNextPurchaseInTest();
		OnePF.OpenIAB.purchaseProduct(ProductSKU.SKU_LIVES);

		MenuController.instance.inApp.ConsumeProducts();
		MenuController.instance.inApp.ConsumeProducts();

		Assert.Equal(lives + 3, livesSystem.lives);
	}

	[Fact]
	public void GameLog_KeepsEntriesInItsFileUntilSent()
	{
		GameLog log = new GameObject("log").AddComponent<GameLog>();
		string file = Path.Combine(Application.persistentDataPath, GameLog.FILE_NAME);
		log.Send();

		log.Log("s", "PLAYER_WON", "l", 5, "sc", 1200);
		new GameObject("log2").AddComponent<GameLog>().Log("s", "TUTOR_END");

		string[] lines = File.ReadAllLines(file);
		Assert.Equal(2, lines.Length);
		Assert.EndsWith(" s=PLAYER_WON l=5 sc=1200", lines[0]);
		Assert.EndsWith(" s=TUTOR_END", lines[1]);
		log.Send();
		Assert.False(File.Exists(file));
	}
}
