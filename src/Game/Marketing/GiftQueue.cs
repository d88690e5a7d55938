/*
 * Queues gifts in arrival order and keeps their Ids in a set, so a gift whose Id was seen before
 * is ignored.
 */
using System.Collections.Generic;

namespace Game.Marketing
{
	public static class GiftQueue
	{
		private static readonly Queue<Gift> Queue = new Queue<Gift>();
		private static readonly HashSet<long> Ids = new HashSet<long>();

		public static void Add(Gift gift)
		{
			if (gift == null)
				return;

			if (Ids.Add(gift.Id))
				Queue.Enqueue(gift);
		}

		public static Gift GetNext()
		{
			return Queue.Count == 0 ? null : Queue.Dequeue();
		}

		/// <summary>
		/// Removes only the Id, which lets that gift be queued again.
		/// </summary>
		public static void Remove(long giftId)
		{
			Ids.Remove(giftId);
		}

		public static bool Empty { get { return Queue.Count == 0; } }
	}
}
