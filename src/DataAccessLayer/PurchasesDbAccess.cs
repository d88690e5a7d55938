/*
 * Adds a purchase record for an IAP name and reads back how many records exist for that name.
 */
namespace DataAccessLayer
{
	public class PurchasesDbAccess
	{
		public void AddPurchase(string iapName)
		{
            ExecuteQuery("AddPurchase", iapName);
        }

		public int GetPurchasesCount(string iapName)
		{
			var query = QueriesHolder.GetQuery("GetPurchasesCount", iapName);
			var data = DataRequesterLocal.Instance.GetDataByQuery(query);
            // A null first value unboxes to a null int?, so the count falls back to 0.
            var result = (int?) data["result"].First();
            return result.GetValueOrDefault();
        }

        private void ExecuteQuery(string name, string iapName)
        {
            var query = QueriesHolder.GetQuery(name, iapName);
            DataRequesterLocal.Instance.ExecuteQuery(query);
        }
    }
}
