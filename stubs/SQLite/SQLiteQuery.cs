// Stand-in for the SQLiteQuery class of the native SQLite wrapper plug-in that DataRequesterLocal
// uses, over Microsoft.Data.Sqlite. One statement, stepped row by row; only the members the game calls.
using System;
using Microsoft.Data.Sqlite;

public class SQLiteQuery
{
	/// <summary>
	/// Storage class of a value in the current row.
	/// </summary>
	public enum FieldTypes
	{
		Int,
		Double,
		String,
		Blob,
		Null
	}

	private SqliteCommand _command;
	private SqliteDataReader _reader;

	// The statement is prepared here, so an SQL error throws from the constructor.
	public SQLiteQuery(SQLiteDB db, string sql)
	{
		if (db.Connection == null)
			throw new InvalidOperationException("SQLiteQuery: the database is not open.");
		_command = db.Connection.CreateCommand();
		_command.CommandText = sql;
		_command.Prepare();
	}

	// Runs the statement on the first call; true while a row is available. INSERT, UPDATE and
	// DELETE run through here too and give false.
	public bool Step()
	{
		return Reader.Read();
	}

	// The result's column names; they are known also when the statement gave no row.
	public string[] GetFields()
	{
		var reader = Reader;
		var fields = new string[reader.FieldCount];
		for (int i = 0; i < fields.Length; i++)
			fields[i] = reader.GetName(i);
		return fields;
	}

	// The type of the value in the current row. An unknown column throws.
	public FieldTypes GetFieldType(string field)
	{
		var ordinal = Reader.GetOrdinal(field);
		if (_reader.IsDBNull(ordinal))
			return FieldTypes.Null;
		var type = _reader.GetFieldType(ordinal);
		if (type == typeof(long))
			return FieldTypes.Int;
		if (type == typeof(double))
			return FieldTypes.Double;
		if (type == typeof(byte[]))
			return FieldTypes.Blob;
		return FieldTypes.String;
	}

	public long GetInteger(string field)
	{
		var ordinal = Reader.GetOrdinal(field);
		return _reader.IsDBNull(ordinal) ? 0 : _reader.GetInt64(ordinal);
	}

	public double GetDouble(string field)
	{
		var ordinal = Reader.GetOrdinal(field);
		return _reader.IsDBNull(ordinal) ? 0 : _reader.GetDouble(ordinal);
	}

	public string GetString(string field)
	{
		var ordinal = Reader.GetOrdinal(field);
		return _reader.IsDBNull(ordinal) ? null : _reader.GetString(ordinal);
	}

	public byte[] GetBlob(string field)
	{
		var ordinal = Reader.GetOrdinal(field);
		return _reader.IsDBNull(ordinal) ? null : _reader.GetFieldValue<byte[]>(ordinal);
	}

	// Finalizes the statement.
	public void Release()
	{
		if (_reader != null)
			_reader.Dispose();
		if (_command != null)
			_command.Dispose();
		_reader = null;
		_command = null;
	}

	private SqliteDataReader Reader
	{
		get
		{
			if (_reader == null)
				_reader = _command.ExecuteReader();
			return _reader;
		}
	}
}
