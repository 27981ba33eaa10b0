using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's own rules over the service stand-ins: a paid purchase left unconsumed.
/// </summary>
[Collection("Engine")]
public class ServicesTests
{
	static void BootToMap()
	{
		TestData.BootToMap(TextWriter.Null);
		Assert.True(MenuController.instance.isMapScreen);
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
}
