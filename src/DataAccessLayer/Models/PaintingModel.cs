/*
 * Maps a painting row's name, found-part count and assembled flag, and checks them before a write.
 */
using UnityEngine;

namespace DataAccessLayer.Models
{
	public class PaintingModel
	{
		[ColumnName("name")]
		public string Name { get; set; }
		[ColumnName("parts_found")]
		public int PartdsFound { get; set; }
		[ColumnName("assembled")]
		public bool Assembled { get; set; }

		/// <summary>
		/// Logs an error and fails on an empty name, a name over 80 characters or a negative found
		/// count. A name of exactly 80 characters passes, and Assembled is never checked.
		/// </summary>
		public bool Validate()
		{
			if (string.IsNullOrEmpty(Name))
			{
				Debug.LogError("PaintingModel: Name property is null or empty.");
				return false;
			}
			if (Name.Length > 80)
			{
				Debug.LogError("PaintingModel: Name property length more than 80 symbols.");
				return false;
			}
			if (PartdsFound < 0)
			{
				Debug.LogError("PaintingModel: PartdsFound property out of range.");
				return false;
			}
			return true;
		}
	}
}
