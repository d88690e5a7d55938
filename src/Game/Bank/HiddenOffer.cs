/*
 * Plain record of a store offer with diamond and gold amounts and a price; ExistInStore starts
 * false and is changed only by outside code.
 */
using NLua;
using UnityEngine;

namespace Game.Bank
{
	public class HiddenOffer
	{
		public string ProductId { get; protected set; }
		public string Name { get; protected set; }
		public int Diamonds { get; protected set; }
		public int Gold { get; protected set; }
		public int Price { get; protected set; }

		public bool ExistInStore { get; set; }

		public HiddenOffer(string productId, string name, int diamonds, int gold, int price)
		{
			ProductId = productId;
			Name = name;
			Diamonds = diamonds;
			Gold = gold;
			Price = price;
			ExistInStore = false;
		}
	}
}
