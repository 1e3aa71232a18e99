/*
 * Runs any SQL text against the database file named by the file service. It returns either every
 * row as an array of cell values or just the result's column names. Both public methods go through
 * Run, which prepares the statement, hands it to a reader and finalizes it afterwards. The work is
 * done synchronously, and the result is wrapped in an already completed task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using NormeTix.Services;

using SQLite;

namespace NormeTix.Data.Repository
{
	/// <summary>
	/// Reads rows of any shape. It works on the calling thread under the connection's lock, so it
	/// can also be used from inside a transaction that already holds that lock.
	/// </summary>
	public class SQLiteRawRepositoryAsync : IRawRepositoryAsync
	{
		private readonly IFileService _pathService;

		public SQLiteRawRepositoryAsync( IFileService pathService )
		{
			_pathService = pathService;
		}

		public Task<List<object[]>> Read( string query )
		{
			return Task.FromResult( Run( query, statement =>
			{
				var rows = new List<object[]>();
				while( SQLite3.Step( statement ) == SQLite3.Result.Row )
				{
					var row = new object[ SQLite3.ColumnCount( statement ) ];
					for( var i = 0; i < row.Length; i++ )
					{
						// Each cell is read by its own stored type as long, double, string or byte
						// array, so one column can give different types across rows. SQL null
						// becomes null.
						row[ i ] = SQLite3.ColumnType( statement, i ) switch
						{
							SQLite3.ColType.Integer => SQLite3.ColumnInt64( statement, i ),
							SQLite3.ColType.Float => SQLite3.ColumnDouble( statement, i ),
							SQLite3.ColType.Text => SQLite3.ColumnString( statement, i ),
							SQLite3.ColType.Blob => SQLite3.ColumnByteArray( statement, i ),
							_ => null
						};
					}
					rows.Add( row );
				}
				return rows;
			} ) );
		}

		public Task<List<string>> ColumnNames( string query )
		{
			return Task.FromResult( Run( query, statement =>
			{
				var names = new List<string>();
				// Names are read from the prepared statement without stepping it, so no rows are
				// fetched.
				for( var i = 0; i < SQLite3.ColumnCount( statement ); i++ )
					names.Add( SQLite3.ColumnName16( statement, i ) );
				return names;
			} ) );
		}

		private TResult Run<TResult>( string query, Func<SQLitePCL.sqlite3_stmt, TResult> read )
		{
			var connection = SQLiteConnection.Connection( _pathService.DatabasePath ).GetConnection();
			using( connection.Lock() )
			{
				var statement = SQLite3.Prepare2( connection.Handle, query );
				try
				{
					return read( statement );
				}
				finally
				{
					// Runs in finally, so the statement is released even when the reader throws.
					SQLite3.Finalize( statement );
				}
			}
		}
	}
}
