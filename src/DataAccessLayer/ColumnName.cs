/*
 * Marks a model property with the SQL column that ReadRows fills it from.
 */
namespace DataAccessLayer
{
	[System.AttributeUsageAttribute(System.AttributeTargets.Property)]
	public sealed class ColumnName : System.Attribute
	{
		public readonly string name;
		public ColumnName(string columnName) { this.name = columnName; }
	}

}
