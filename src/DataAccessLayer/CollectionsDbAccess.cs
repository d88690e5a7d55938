/*
 * Writes and reads collection rows through named queries from QueriesHolder, run by the shared
 * DataRequesterLocal. Writes go through CollectionModel.Validate first, and reads map rows onto
 * CollectionModel.
 */
using System.Collections.Generic;
using DataAccessLayer.Models;
using UnityEngine;

namespace DataAccessLayer
{
	public class CollectionsDbAccess
	{
		public bool SetCollectionData(CollectionModel model)
		{
			// An invalid model is turned away before any query is built, and Validate has already
			// logged the reason.
			if (!model.Validate())
				return false;

			var query = QueriesHolder.GetQuery("SetCollectionData", model.Name, model.Quantity);
			return DataRequesterLocal.Instance.ExecuteQuery(query);
		}

		public CollectionModel GetCollectionData(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				Debug.LogError("CollectionsDbAccess: name is null or empty.");
				return null;
			}

			var query = QueriesHolder.GetQuery("GetCollectionData", name);
			var result = DataRequesterLocal.Instance.ReadRows<CollectionModel>(query).First();
			return result;
		}

		public IEnumerable<CollectionModel> ReadAll()
		{
			var query = QueriesHolder.GetQuery("GetAllCollections");
			return DataRequesterLocal.Instance.ReadRows<CollectionModel>(query);
		}
	}
}
