using UnityEngine;
using OnePF;

/// <summary>
/// Billing through OpenIAB, on the MenuController object. A paid purchase is consumed and only
/// then answered as a success; a failed or cancelled one is answered as a failure. Purchases
/// found unconsumed at start (paid, but the game stopped before granting them) are consumed and
/// granted by MenuController.ApplySKUs.
/// </summary>
public class InAppOpenIAB : MonoBehaviour
{
	// The request waiting for the store's answer, and its product.
	Buy m_request;
	string m_sku;

	void Awake()
	{
		OpenIABEventManager.purchaseSucceededEvent += OnPurchaseSucceeded;
		OpenIABEventManager.purchaseFailedEvent += OnPurchaseFailed;
		OpenIABEventManager.consumePurchaseSucceededEvent += OnConsumePurchaseSucceeded;
		OpenIABEventManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;
	}

	void OnDestroy()
	{
		OpenIABEventManager.purchaseSucceededEvent -= OnPurchaseSucceeded;
		OpenIABEventManager.purchaseFailedEvent -= OnPurchaseFailed;
		OpenIABEventManager.consumePurchaseSucceededEvent -= OnConsumePurchaseSucceeded;
		OpenIABEventManager.queryInventorySucceededEvent -= OnQueryInventorySucceeded;
	}

	public void Buy(string sku, Buy request)
	{
		m_request = request;
		m_sku = sku;
		OpenIAB.purchaseProduct(sku);
	}

	public void ConsumeProducts()
	{
		OpenIAB.queryInventory();
	}

	void OnPurchaseSucceeded(Purchase purchase)
	{
		if (m_request != null && purchase.Sku == m_sku)
		{
			OpenIAB.consumeProduct(purchase);
		}
	}

	void OnPurchaseFailed(int errorCode, string error)
	{
		Debug.Log("InAppOpenIAB purchase failed: " + errorCode + " " + error);
		Answer(false);
	}

	void OnConsumePurchaseSucceeded(Purchase purchase)
	{
		if (m_request != null && purchase.Sku == m_sku)
		{
			Answer(true);
		}
		else
		{
			SendMessage("ApplySKUs", new string[] { purchase.Sku });
		}
	}

	void OnQueryInventorySucceeded(OnePF.Inventory inventory)
	{
		foreach (Purchase purchase in inventory.GetAllPurchases())
		{
			OpenIAB.consumeProduct(purchase);
		}
	}

	/// <summary>
	/// The request is cleared before it is answered, so a purchase started from the answer gets
	/// its own.
	/// </summary>
	void Answer(bool success)
	{
		Buy request = m_request;
		m_request = null;
		if (request != null)
		{
			request.Responce(success);
		}
	}
}
