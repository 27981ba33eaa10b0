/*
 * Looks up a store SKU for lives or for an inventory item and passes it, with this object, to the
 * in-app purchase handler. It then reports the result through the stored callback when Responce is
 * called.
 */
using System;
using UnityEngine;

public class Buy 
{
    System.Action<bool> m_onComplete;

    public void Execute(bool isLives, InventoryType type, bool withMoves, System.Action<bool> onComplete)
    {
        m_onComplete = onComplete;
        string sku = null;
        if (isLives)
        {
            sku = ProductSKU.GetSkuForLives();
        }
        else
        {
            sku = ProductSKU.GetSkuForInventory(type, withMoves);
        }
        // An empty SKU reports failure at once, and no purchase is started.
        if(sku.Length == 0)
        {
            if (m_onComplete != null) m_onComplete(false);
            return;
        }
        InAppOpenIAB inApp = MenuController.instance.inApp;
        inApp.Buy(sku, this);
    }
    public void Responce(bool success)
    {
        if (m_onComplete != null)
        {
            m_onComplete(success);
        }
    }
}
