/*
 * Maps the name and quantity columns of a collection row and checks them before a write.
 */
using UnityEngine;

namespace DataAccessLayer.Models
{
	public class CollectionModel
	{
		[ColumnName("name")] 
		public string Name { get; set; }
		[ColumnName("quantity")]
		public int Quantity { get; set; }

		/// <summary>
		/// Logs an error and returns false for an empty name, a name over 80 characters or a
		/// negative quantity; a quantity of zero passes.
		/// </summary>
		public bool Validate()
		{
			if (string.IsNullOrEmpty(Name))
			{
				Debug.LogError("CollectionModel: Name property is null or empty.");
				return false;
			}
			if (Name.Length > 80)
			{
				Debug.LogError("CollectionModel: Name property lenght more than 80 symbols.");
				return false;
			}
			if (Quantity < 0)
			{
				Debug.LogError("CollectionModel: Quantity property out of range.");
				return false;
			}
			return true;
		}
	}
}
