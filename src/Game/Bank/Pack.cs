/*
 * Base record for a purchasable pack holding one currency amount, with a product id, a price and
 * an optional Lua purchase callback.
 */
using Game.Collections;
using NLua;

namespace Game.Bank
{
	public class Pack
	{
		public string Name { get; protected set; }
		public CurrencyType Currency { get; protected set; }
		public int Amount { get; protected set; }
		public int Price { get; protected set; }
		public string LocalizedPrice { get; protected set; }
		public string ProductId { get; protected set; }
		public LuaFunction OnPurchase { get; protected set; }
		public bool Valid { get; protected set; }

		public Pack(string packName, CurrencyType currency, int amount, int price, string productId, LuaFunction onPurchase = null)
		{
			Name = packName;
			Currency = currency;
			Amount = amount;
			Price = price;
			// Placeholder until a subclass such as DonatePack sets the store price; Valid stays
			// false until then, because Pack has no setter of its own.
			LocalizedPrice = "???";
			ProductId = productId;
			OnPurchase = onPurchase;
			Valid = false;
		}

		public void Destroy()
		{
		}
	}
}
