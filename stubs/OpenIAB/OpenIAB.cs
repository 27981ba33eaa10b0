// Stand-in for the OpenIAB Unity plugin (in-app billing), not the library itself: every purchase answers unpaid.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OnePF
{
	/// <summary>
	/// The store. No purchase is paid here: purchaseProduct answers purchaseFailedEvent with the
	/// user-cancelled code. Only a test's own call to PayNextPurchaseInTest lets the next single
	/// purchase pass; the game and the host never call it. Answers come at once, on the caller's
	/// thread.
	/// </summary>
	public static class OpenIAB
	{
		const int RESULT_USER_CANCELED = 1;

		static readonly List<Purchase> s_owned = new List<Purchase>();
		static bool s_payNext;

		/// <summary>For tests only: the next purchase is paid, once.</summary>
		public static void PayNextPurchaseInTest()
		{
			s_payNext = true;
		}

		public static void purchaseProduct(string sku)
		{
			bool paid = s_payNext;
			s_payNext = false;
			if (!paid)
			{
				Debug.Log("[OpenIAB] purchase " + sku + ": not paid");
				OpenIABEventManager.OnPurchaseFailed(RESULT_USER_CANCELED, "User canceled");
				return;
			}
			Purchase purchase = new Purchase(sku);
			s_owned.Add(purchase);
			Debug.Log("[OpenIAB] purchase " + sku + ": paid");
			OpenIABEventManager.OnPurchaseSucceeded(purchase);
		}

		/// <summary>A purchase that is not owned (already consumed) is only logged.</summary>
		public static void consumeProduct(Purchase purchase)
		{
			if (!s_owned.Remove(purchase))
			{
				Debug.Log("[OpenIAB] consume " + purchase.Sku + ": not owned");
				return;
			}
			Debug.Log("[OpenIAB] consumed " + purchase.Sku);
			OpenIABEventManager.OnConsumePurchaseSucceeded(purchase);
		}

		/// <summary>Answers with the purchases paid and not yet consumed.</summary>
		public static void queryInventory()
		{
			OpenIABEventManager.OnQueryInventorySucceeded(new Inventory(new List<Purchase>(s_owned)));
		}
	}

	public static class OpenIABEventManager
	{
		public static event Action<Purchase> purchaseSucceededEvent;
		public static event Action<int, string> purchaseFailedEvent;
		public static event Action<Purchase> consumePurchaseSucceededEvent;
		public static event Action<Inventory> queryInventorySucceededEvent;

		internal static void OnPurchaseSucceeded(Purchase purchase)
		{
			if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
		}

		internal static void OnPurchaseFailed(int errorCode, string error)
		{
			if (purchaseFailedEvent != null) purchaseFailedEvent(errorCode, error);
		}

		internal static void OnConsumePurchaseSucceeded(Purchase purchase)
		{
			if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
		}

		internal static void OnQueryInventorySucceeded(Inventory inventory)
		{
			if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(inventory);
		}
	}

	public class Purchase
	{
		internal Purchase(string sku)
		{
			Sku = sku;
		}

		public string Sku { get; private set; }
	}

	public class Inventory
	{
		readonly List<Purchase> m_purchases;

		internal Inventory(List<Purchase> purchases)
		{
			m_purchases = purchases;
		}

		public List<Purchase> GetAllPurchases()
		{
			return m_purchases;
		}
	}
}
