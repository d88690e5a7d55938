/*
 * A Pack with a badge number that is enabled from construction; it adds a localized-price setter,
 * which marks the pack valid, and a way to disable it.
 */
using NLua;

namespace Game.Bank
{
	public class DonatePack : Pack
	{
		public DonatePack(string packName, CurrencyType currency, int amount, int price, string productId, int badge, LuaFunction onPurchase = null) : base(packName, currency, amount, price, productId, onPurchase)
		{
			Badge = badge;
			Enabled = true;
		}

		public int Badge { get; private set; }
		public bool Enabled { get; private set; }

		public void SetLocalizedPrice(string localizedPrice)
		{
			LocalizedPrice = localizedPrice;
			Valid = true;
		}

		public void Disable()
		{
			Enabled = false;
		}
	}
}
