using System.Threading.Tasks;

using MvvmCross;

using SQLite;

namespace NormeTix.Data.Repository
{
	/// <summary>
	/// Holds the one shared connection to the app database; every repository asks it for the
	/// connection of its path, so they all share it. Spatialite is loaded on each connection opened.
	/// </summary>
	public static class SQLiteConnection
	{
		private static readonly object _lock = new object();
		private static SQLiteAsyncConnection _connection;
		private static string _databasePath;

		public static bool IsOpen => _connection != null;

		public static SQLiteAsyncConnection Connection( string databasePath )
		{
			lock( _lock )
			{
				if( _connection == null || _databasePath != databasePath )
				{
					_connection = Open( databasePath );
					_databasePath = databasePath;
				}
				return _connection;
			}
		}

		public static async Task Close()
		{
			SQLiteAsyncConnection connection;
			lock( _lock )
			{
				connection = _connection;
				_connection = null;
			}
			// It closes while no query runs on it: a query's spatial functions go with it.
			if( connection != null )
				await Task.Run( () =>
				{
					using( connection.GetConnection().Lock() )
						connection.CloseAsync().Wait();
				} );
		}

		/// <summary>
		/// A separate connection to another database file, or null when it can't be opened.
		/// </summary>
		public static SQLiteAsyncConnection TempConnection( string databasePath )
		{
			try
			{
				return Open( databasePath );
			}
			catch( SQLiteException )
			{
				return null;
			}
		}

		public static Task CloseTempConnection( SQLiteAsyncConnection connection )
		{
			return connection.CloseAsync();
		}

		private static SQLiteAsyncConnection Open( string databasePath )
		{
			var connection = new SQLiteAsyncConnection( databasePath );
			Mvx.IoCProvider.Resolve<ISQLiteNative>().InitialiseSpatialite( connection );
			return connection;
		}
	}
}
