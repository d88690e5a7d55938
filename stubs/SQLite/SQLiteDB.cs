// Stand-in for the SQLiteDB class of the native SQLite wrapper plug-in that DataRequesterLocal uses,
// over Microsoft.Data.Sqlite. Only the members the game calls.
using Microsoft.Data.Sqlite;

public class SQLiteDB
{
	internal SqliteConnection Connection { get; private set; }

	public void Open(string path)
	{
		Close();
		// No pooling, so Close lets go of the file and it can be replaced while the game runs.
		var builder = new SqliteConnectionStringBuilder { DataSource = path, Pooling = false };
		var connection = new SqliteConnection(builder.ToString());
		connection.Open();
		Connection = connection;
	}

	// Called more than once, and on a database that was never opened: both do nothing.
	public void Close()
	{
		var connection = Connection;
		Connection = null;
		if (connection != null)
			connection.Dispose();
	}
}
