/*
 * Writes and reads painting rows through named queries run by DataRequesterLocal. Writes are
 * validated first, reads map rows onto PaintingModel, and an empty name returns null without a
 * query.
 */
using System.Collections.Generic;
using DataAccessLayer.Models;
using UnityEngine;

namespace DataAccessLayer
{
	public class PaintingsDbAccess
	{
		public bool SetPaintingData(PaintingModel model)
		{
			if (!model.Validate())
				return false;

			// The query takes Assembled as 1 or 0 rather than as a bool, so an assembled painting
			// writes 1.
			var query = QueriesHolder.GetQuery("SetPaintingData", model.Name, model.PartdsFound, model.Assembled ? 1 : 0);
			return DataRequesterLocal.Instance.ExecuteQuery(query);
		}

		public PaintingModel GetPaintingData(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				Debug.LogError("PaintingsDbAccess: name is null or empty.");
				return null;
			}

			var query = QueriesHolder.GetQuery("GetPaintingData", name);
			var result = DataRequesterLocal.Instance.ReadRows<PaintingModel>(query).First();
			return result;
		}

		public IEnumerable<PaintingModel> ReadAll()
		{
			var query = QueriesHolder.GetQuery("GetAllPaintings");
			return DataRequesterLocal.Instance.ReadRows<PaintingModel>(query);
		}
	}
}
