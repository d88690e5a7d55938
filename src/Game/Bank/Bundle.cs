/*
 * Holds one purchasable bundle with two amounts, a store product id, a price and an optional Lua
 * purchase callback. It stays invalid until a localized store price is supplied.
 */
using Game.Collections;
using NLua;
using UnityEngine;

namespace Game.Bank
{
	public class Bundle
	{
		public string Name { get; protected set; }
		public int Amount1 { get; protected set; }
		public int Amount2 { get; protected set; }
		public int Price { get; protected set; }
		public string LocalizedPrice { get; protected set; }
		public string ProductId { get; protected set; }
		public int Data { get; protected set; }
		public LuaFunction OnPurchase { get; protected set; }
		public int PurchaseCount { get; protected set; }
		public bool Valid { get; protected set; }

		public bool Enabled { get; private set; }

		public Bundle(string name, int amount1, int amount2, int price, string productId, int data, LuaFunction onPurchase = null, int purchaseCount = 0)
		{
			Name = name;
			Amount1 = amount1;
			Amount2 = amount2;
			Price = price;
			// Placeholder shown until SetLocalizedPrice replaces it with the store's text.
			LocalizedPrice = "???";
			ProductId = productId;
			Data = data;
			OnPurchase = onPurchase;
			PurchaseCount = purchaseCount;
			Valid = false;
		}

		/// <summary>
		/// Receiving a store price is what marks the bundle valid, and BundleButton only becomes
		/// interactable for valid bundles.
		/// </summary>
		public void SetLocalizedPrice(string localizedPrice)
		{
			LocalizedPrice = localizedPrice;
			Valid = true;
		}

		public void Disable()
		{
			Enabled = false;
		}

		/// <summary>
		/// Disposes the Lua function and clears the reference, so a second call does nothing.
		/// </summary>
		public void Destroy()
		{
			if (OnPurchase != null) {
				OnPurchase.Dispose();
				OnPurchase = null;
			}
		}
	}
}
