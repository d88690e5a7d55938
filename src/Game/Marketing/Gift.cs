/*
 * Builds a gift from a gift deeplink's parameters. "dt" is a 14-digit timestamp that also serves
 * as the Id, the optional "lt" is a lifetime in hours, the optional "uuid" targets one player, and
 * each key that matches a currency name becomes a reward item. Create returns null when a
 * parameter is malformed or no rewards are found. Otherwise IsValid records whether the gift is
 * for this player, unexpired and not yet stored. Store saves the Id so that later copies of the
 * gift fail validation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DataAccessLayer;
using UnityEngine;

namespace Game.Marketing
{
	public class Gift
	{
		public struct Item
		{
			public readonly CurrencyType currency;
			public readonly int amount;
			public Item(CurrencyType currency, int amount)
			{
				this.currency = currency;
				this.amount = amount;
			}
		}

		public long Id { get; private set; }
		public string Uuid { get; private set; }
		public bool IsValid { get; private set; }
		/// <summary>
		/// Returns a read-only wrapper, so callers cannot change the reward list.
		/// </summary>
		public IList<Item> Items { get { return _items.AsReadOnly(); } }

		private DateTime _dateTime;
		private double _lifeTime;
		private readonly List<Item> _items = new List<Item>();

		private Gift()
		{
		}

		public static Gift Create(Deeplink deeplink)
		{
			if (deeplink.Type != Deeplink.DeeplinkType.Gift || !deeplink.IsValid)
				return null;

			Gift newGift = new Gift();
			var data = deeplink.Data;

			string value;
			if (!data.TryGetValue("dt", out value))
			{
				Debug.LogError("Gift couldn't be created because 'dt' parameter doesn't exist!");
				return null;
			}
			if (!newGift.SetIdAndDateTime(value))
				return null;
			// Parameters are applied in order, and any setter that fails stops creation.
			if (data.TryGetValue("lt", out value) && !newGift.SetExpirationTime(value))
				return null;

			if (data.TryGetValue("uuid", out value) && !newGift.SetUuid(value))
				return null;
			if (!newGift.SetRewards(data))
				return null;
			newGift.IsValid = newGift.Validate();
			return newGift;
		}

		private bool SetIdAndDateTime(string dtString)
		{
			try
			{
				// The whole string becomes the Id. Its digits are then split as four for the year
				// and two each for month, day, hour, minute and second. A short or non-numeric
				// string throws, and the error is logged.
				Id = long.Parse(dtString);
				_dateTime = new DateTime(
						int.Parse(dtString.Substring(0, 4)), // year
						int.Parse(dtString.Substring(4, 2)), // month
						int.Parse(dtString.Substring(6, 2)), // day
						int.Parse(dtString.Substring(8, 2)), // hh
						int.Parse(dtString.Substring(10, 2)), // mm
						int.Parse(dtString.Substring(12, 2)) // ss
					);
			}
			catch (Exception)
			{
				Debug.LogErrorFormat("{0}: Wrong date format: '{1}'!", GetType(), dtString);
				return false;
			}
			return true;
		}

		private bool SetExpirationTime(string dtString)
		{
			double lifeTime;
			if (!double.TryParse(dtString, out lifeTime))
			{
				Debug.LogErrorFormat("{0}: Wrong expiration time format: '{1}'!", GetType(), dtString);
				return false;
			}
			_lifeTime = lifeTime;
			return true;
		}

		private bool SetUuid(string idString)
		{
			Uuid = idString;
			return true;
		}

		private bool SetRewards(IEnumerable<KeyValuePair<string, string>> data)
		{
			// Keys that are not currency names, such as dt or lt, are skipped.
			foreach (var pair in data)
			{
				Constants.CurrencyInfo currencyInfo;
				if (!Constants.CurrencyByName.TryGetValue(pair.Key, out currencyInfo))
					continue;

				int amount;
				if (!int.TryParse(pair.Value, out amount))
				{
					Debug.LogErrorFormat("{0}: Wrong currency format: '{1}={2}'!", GetType(), pair.Key, pair.Value);
					// One bad amount discards every item gathered so far.
					_items.Clear();
					return false;
				}
				_items.Add(new Item(currencyInfo.Type, amount));
			}
			return _items.Count > 0;
		}

		private bool Validate()
		{
			if (!string.IsNullOrEmpty(Uuid) && Uuid != Player.Id)
			{
				return false;
			}

			// A lifetime that is zero or absent never expires. The timestamp is compared with
			// UtcNow, so with lt "48" the gift fails 48 hours after dt.
			if (_lifeTime > 0)
			{
				if ((DateTime.UtcNow - _dateTime).TotalHours >= _lifeTime)
				{
					return false;
				}
			}
			return !DataAccessLayer.GiftsDbAccess.IsGiftStored(Id);
		}

		public void Store()
		{
			if (IsValid)
				DataAccessLayer.GiftsDbAccess.StoreGift(Id);
		}
		
		public override string ToString()
		{
			StringBuilder str = new StringBuilder();
			for (int i = 0; i < _items.Count; i++)
			{
				if (i > 0) str.Append("; ");
				str.Append(_items[i].currency + ": " + _items[i].amount);
			}
			return str.ToString();
		}
	}
}
