/*
 * Tests the save's inventory and game slots against one data folder: map and menu slots kept
 * apart, counts kept across a new load, booster unlock levels, brush colours selected through a
 * parent, and items at zero count. The static constructor fixes GAME_DATA before any singleton
 * reads the save. Fresh builds new instances, which by these tests' expectations read what is
 * already saved. Tests share the folder, so counts are checked against their starting values
 * rather than absolute numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The save's game slots (map and menu) and the booster store.
/// </summary>
[Collection("Engine")]
public class SaveTests
{
	static SaveTests()
	{
		// The singletons read the save on first use, so the data folder is fixed before that.
		if (Environment.GetEnvironmentVariable("GAME_DATA") == null)
		{
			// Set only when unset, so a folder already named (as TestData.Fresh does) is kept; the
			// Guid gives each run its own folder.
			Environment.SetEnvironmentVariable("GAME_DATA", Path.Combine(Path.GetTempPath(), "save-tests-" + Guid.NewGuid().ToString("N")));
		}
	}

	static T Fresh<T>()
	{
		// The true argument lets Activator use a non-public parameterless constructor, so a new
		// instance is built beside the singleton.
		return (T)Activator.CreateInstance(typeof(T), true);
	}

	[Fact]
	public void SavedGames_OfTheMapAndOfTheMenu_StayApart()
	{
		GameData map = Settings.instance.GetGameData(true);
		GameData menu = Settings.instance.GetMenuData();
		Backup backup = Fresh<Backup>();
		backup.SaveGame(map, new PersistentData(new Dictionary<string, object> { { "name", "m1" } }));
		backup.SaveGame(menu, new PersistentData(new Dictionary<string, object> { { "name", "e1" } }));
		// Deleting the menu slot must leave the map slot's data in place, as the next two asserts
		// check.
		backup.DeleteSavedGame(menu);
		Assert.Equal("m1", backup.LoadGame(map).dict["name"]);
		Assert.Null(backup.LoadGame(menu));
	}

	[Fact]
	public void InventoryCounts_SurviveSaveAndNewLoad()
	{
		Inventory inventory = Fresh<Inventory>();
		int hammers = inventory.CountOf(InventoryType.Hammer);
		int brushes = inventory.CountOf(InventoryType.Brush);
		InventoryItem changed = null;
		inventory.CountChanged += item => changed = item;
		inventory.AddAndSave(InventoryType.Hammer, 3, false);
		// The test expects no CountChanged event when the last argument is false, and one for
		// Brush, the parent of Brush2, when it is true.
		Assert.Null(changed);
		inventory.AddAndSave(InventoryType.Brush2, 2, true);
		Assert.Equal(InventoryType.Brush, changed.type);

		// A second new instance can only see the additions if they were saved; Brush7 is expected
		// to report the same count as Brush.
		Inventory next = Fresh<Inventory>();
		Assert.Equal(hammers + 3, next.CountOf(InventoryType.Hammer));
		Assert.Equal(brushes + 2, next.CountOf(InventoryType.Brush));
		Assert.Equal(brushes + 2, next.CountOf(InventoryType.Brush7));
	}

	[Fact]
	public void Booster_UnlocksAtItsLevel_AndIsReportedOnce()
	{
		Inventory inventory = Fresh<Inventory>();
		Dictionary<InventoryType, int> reported = new Dictionary<InventoryType, int>();
		// Scans levels 0 to 300; a type reported twice fails here, and each recorded level is then
		// checked as the first unlocked one.
		for (int level = 0; level <= 300; level++)
		{
			IList<InventoryType> opened = inventory.GetNewOpenedTypes(level);
			foreach (InventoryType type in opened ?? new List<InventoryType>())
			{
				Assert.False(reported.ContainsKey(type));
				reported[type] = level;
			}
		}
		Assert.NotEmpty(reported);
		foreach (KeyValuePair<InventoryType, int> pair in reported)
		{
			Assert.True(inventory.IsUnlocked(pair.Value, pair.Key));
			// The pair.Value > 0 guard skips the earlier-level check for types reported at level
			// 0.
			Assert.False(pair.Value > 0 && inventory.IsUnlocked(pair.Value - 1, pair.Key));
			Assert.Contains(pair.Key, inventory.GetUnlockedTypes(pair.Value));
		}
	}

	[Fact]
	public void SelectingBrushColour_SelectsThroughParent()
	{
		Inventory inventory = Fresh<Inventory>();
		inventory.AddAndSave(InventoryType.Brush, 1, false);
		int count = inventory.CountOf(InventoryType.Brush);

		inventory.Select(InventoryType.Brush3);
		Assert.Equal(InventoryType.Brush, inventory.selected);
		Assert.Equal(InventoryType.Brush, inventory.GetParentType(InventoryType.Brush3));
		Assert.True(inventory.selectedItem.isRecolor);
		Assert.Equal(2, inventory.selectedItem.colorType);
		Assert.Contains(InventoryType.Brush3, inventory.GetHiddenInventoryTypesSet());

		inventory.selectedItem.UseOne();
		bool cleared = false;
		inventory.SelectionCleared += () => cleared = true;
		inventory.ClearSelection();
		Assert.True(cleared);
		Assert.Null(inventory.selectedItem);
		Assert.Equal(count - 1, inventory.CountOf(InventoryType.Brush3));
	}

	[Fact]
	public void CountAtZero_CannotBeUsed()
	{
		Inventory inventory = Fresh<Inventory>();
		InventoryItem flag = inventory.Get(InventoryType.Flag);
		// Drains Flag to zero, after which Select must leave nothing selected and one more UseOne
		// must keep the count at 0.
		while (flag.count > 0)
		{
			flag.UseOne();
		}
		inventory.Select(InventoryType.Flag);
		Assert.Null(inventory.selected);
		flag.UseOne();
		Assert.Equal(0, inventory.CountOf(InventoryType.Flag));

		// A virtual unit makes Flag selectable again; clearing virtual items is expected to bring
		// the count back to 0.
		inventory.AddVirtualAndSave(InventoryType.Flag, 1);
		inventory.Select(InventoryType.Flag);
		Assert.Equal(InventoryType.Flag, inventory.selected);
		inventory.ClearVirtualAndSave();
		Assert.Equal(0, inventory.CountOf(InventoryType.Flag));
	}
}
