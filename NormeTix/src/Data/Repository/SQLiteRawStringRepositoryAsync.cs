using NormeTix.Services;

namespace NormeTix.Data.Repository
{
	/// <summary>
	/// Gives back the first column of the first row as a string.
	/// </summary>
	public class SQLiteRawStringRepositoryAsync : IRawStringRepositoryAsync
	{
		private readonly IFileService _pathService;

		public SQLiteRawStringRepositoryAsync( IFileService pathService )
		{
			_pathService = pathService;
		}

		public string Read( string query )
		{
			var connection = SQLiteConnection.Connection( _pathService.DatabasePath ).GetConnection();
			using( connection.Lock() )
				return connection.ExecuteScalar<string>( query );
		}
	}
}
