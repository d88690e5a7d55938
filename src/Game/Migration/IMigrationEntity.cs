using System.Collections.Generic;

namespace Game.Migration
{
	/// <summary>
	/// Represents the instance of entity for migration
	/// </summary>
	public interface IMigrationEntity
	{
		/// <summary>
		/// Perform the migration from json data
		/// </summary>
		/// <param name="profileName">The user's profile name</param>
		/// <param name="jsonData">Data to migrate</param>
		void Migrate(string profileName, IDictionary<string, MigrationDataReader> jsonData);
	}
}
