/*
 * Records gift ids and checks whether an id is recorded, both through named queries on
 * DataRequesterLocal.
 */
namespace DataAccessLayer
{
	public static class GiftsDbAccess
	{
		public static void StoreGift(long id)
		{
		    var query = QueriesHolder.GetQuery("GiftStore", id);
            DataRequesterLocal.Instance.ExecuteQuery(query);
		}

        public static bool IsGiftStored(long id)
        {
            var query = QueriesHolder.GetQuery("GiftSelect", id);
            var data = DataRequesterLocal.Instance.GetDataByQuery(query);
            // Exactly one row counts as stored; no rows or several rows both give false.
            return data["value_long"].Count == 1;
        }
    }
}
