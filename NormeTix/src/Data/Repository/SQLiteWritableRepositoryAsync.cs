using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using MvvmCross;

using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Services;

using SQLite;

namespace NormeTix.Data.Repository
{
	public class SQLiteWritableRepositoryAsync<T> : SQLiteReadableRepositoryAsync<T>, IWritableRepositoryAsync<T> where T : class, ITable, new()
	{
		public SQLiteWritableRepositoryAsync( IFileService pathService ) : base( pathService )
		{
		}

		public async Task<bool> CreateRepositoryAsync()
		{
			return await Connection.CreateTableAsync<T>() == CreateTableResult.Created;
		}

		/// <summary>
		/// The whole migration runs in one transaction, so a failure at any step leaves the old
		/// table and its indexes in place.
		/// </summary>
		public async Task RefreshSchemaAsync()
		{
			await Connection.RunInTransactionAsync( connection => {

				// Sqlite does not support adding or dropping columns, so this functions creates a new table,
				// updates it with the data from the old one, drops the old and renames the new one.
				// https://www.sqlite.org/lang_altertable.html#otheralter

				T newTable = new T();
				var mapping = connection.GetMapping<T>();
				IRawRepositoryAsync repository = Mvx.IoCProvider.Resolve<IRawRepositoryAsync>();
				// Only tables, not just indexes, share this tbl_name filter; the index rows are
				// picked out below.
				var objects = repository.Read( "SELECT type, sql FROM sqlite_master WHERE tbl_name='" + newTable.TableName + "'" ).Result;
				var indexSchemas = objects.Where( info => ( info[ 0 ] as string ) == "index" && info[ 1 ] is string );

				// drop all indexes for this table
				foreach( var indexSchema in indexSchemas )
				{
					var index = ( indexSchema[ 1 ] as string ).ToLower();
					// Both plain and unique "create index" statements are dropped.
					if( index.StartsWith( "create index" ) || index.StartsWith( "create unique index" ) )
					{
						// Turns "create index name on t(...)" into "drop index name". The text is
						// lowercased, so the name is dropped in lowercase.
						var indexName = index.Substring( 0, index.IndexOf( " on " ) ).Replace( "create unique index", "drop index" ).Replace( "create", "drop" );
						connection.Execute( indexName );
					}
				}

				string query = $"select * from {newTable.TableName}";
				// Read before the rename so they are the old schema's columns, used to copy only
				// columns both schemas share.
				var currentColumnNames = repository.ColumnNames( query ).Result;

				// Rename the existing table to "tablename_backup"
				connection.Execute( "ALTER TABLE " + newTable.TableName + " RENAME TO " + newTable.TableName + "_backup;" );

				// Create a new table based on the current version of the model
				connection.CreateTable<T>();

				// Select data from the old table, inserting into the new table.
				var newColumnNames = mapping.Columns.ToList().ConvertAll( c => c.Name );

				// Delete column names that didn't exist in the old schema
				// Leaving the new columns empty or set to default
				newColumnNames.RemoveAll( name => !currentColumnNames.Contains( name ) );

				var columnNames = string.Join( ",", newColumnNames );
				connection.Execute( "INSERT INTO " + newTable.TableName + " (" + columnNames + ") SELECT " + columnNames + " FROM " + newTable.TableName + "_backup;" );

				// recreate the indexes - just replace column names instead of trying to recreate indexes
				foreach( var indexSchema in indexSchemas )
				{
					var sql = indexSchema[ 1 ] as string;
					var index = sql.ToLower();
					var columnsIndex = index.IndexOf( "(" );
					// Takes the column list between the parentheses from the original-case SQL,
					// e.g. "(A, B)" becomes ["A","B"].
					var currentIndexedColsNames = sql.Substring( columnsIndex ).Replace( "(", "" ).Replace( ")", "" ).Replace( " ", "" ).Split( ',' ).ToList();
					var lowerColumnNames = newColumnNames.ConvertAll( name => name.ToLower() );

					// keep only the indexed columns that exists in the new table
					var deletedInIndex = currentIndexedColsNames.Where( col => !lowerColumnNames.Contains( col.ToLower() ) );

					if( deletedInIndex.Any() )
						currentIndexedColsNames.RemoveAll( col => deletedInIndex.Contains( col ) );

					// An index whose columns were all removed is not recreated.
					if( currentIndexedColsNames.Count > 0 )
					{
						// Rebuilds the statement with the same name and table prefix and only the
						// surviving columns.
						index = sql.Substring( 0, columnsIndex + 1 ) + " " + string.Join( ", ", currentIndexedColsNames ) + ")";
						connection.Execute( index );
					}
				}

				// Delete the backup table
				connection.Execute( "DROP TABLE " + newTable.TableName + "_backup;" );
			} );
		}

		/// <summary>
		/// Keeps an existing nonzero _id unless overwriteExisting is set.
		/// </summary>
		public async Task SetNewId( T entity, bool overwriteExisting = false )
		{
			if( entity._id == 0 || overwriteExisting )
				entity._id = await GetNewId( entity.TableName );
		}

		public async Task<int> InsertAsync( T entity, bool setModified = true, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			await SetNewId( entity );
			if( setModified )
			{
				entity.Modified = TimeUtility.UnixTime;   //set latest modified time.
				entity.ModifiedUserID = App.UserID;
			}

			return await Connection.InsertAsync( entity );
		}

		/// <summary>
		/// Queries for a new ID once and counts down from there for the rest, so a batch of three
		/// starting at -5 gets -5, -6 and -7. Every item is renumbered, even ones that already had
		/// an ID.
		/// </summary>
		public async Task<int> InsertAsync( IEnumerable<T> items, bool setModified = true, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			int? id = null;

			var itemList = items.ToList();

			foreach( var item in itemList )
			{
				id = id ?? await GetNewId( item.TableName );
				// id is never null here after the line above, so the fallback call is never made.
				item._id = id ?? await GetNewId( item.TableName );
				id--;

				if( setModified )
				{
					item.Modified = TimeUtility.UnixTime;   //set latest modified time.
					item.ModifiedUserID = App.UserID;
				}
			}

			var count = await Connection.InsertAllAsync( itemList );

			return count;
		}

		public async Task<int> InsertOrUpdateAsync( T entity, bool setModified = true, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			if( setModified )
			{
				entity.Modified = TimeUtility.UnixTime;   //set latest modified time.
				entity.ModifiedUserID = App.UserID;
			}

			await SetNewId( entity );
			// Assigns an ID before the check so a new entity with _id 0 gets a negative ID and is
			// inserted.
			return await Connection.ExecuteScalarAsync<bool>( $"select exists (select _id from {entity.TableName} where _id={entity._id})" )
				? await Connection.UpdateAsync( entity )
				: await Connection.InsertAsync( entity );
		}

		public async Task ExecuteCommandAsync( string command )
		{
			await Connection.ExecuteScalarAsync<int>( command );
		}

		public async Task<int> UpdateId( string tableName, int oldId, int newId )
		{
			return await Connection.ExecuteAsync( $"update {tableName} set _id={newId} where _id={oldId}" );
		}

		public async Task<int> UpdateAsync( T entity, bool setModified = true, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			if( setModified )
			{
				entity.Modified = TimeUtility.UnixTime;   //set latest modified time.
				entity.ModifiedUserID = App.UserID;
			}

			return await Connection.UpdateAsync( entity );
		}


		public async Task DeleteWhereAsync( Expression<Func<T, bool>> where )
		{
			await Connection.Table<T>().DeleteAsync( where );
		}

		/// <summary>
		/// Deletes the entity from the database.
		/// </summary>
		/// <param name="entity">The entity to be deleted.</param>
		public async Task<int> DeleteAsync( T entity, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			var result = await Connection.DeleteAsync( entity );

			return result;
		}

		/// <summary>
		/// Updates multiple entities within a single transaction
		/// </summary>
		/// <param name="items">Entities to update.</param>
		/// <returns>Number of rows updated.</returns>
		public async Task<int> UpdateAsync( IEnumerable<T> items, bool setModified = true )
		{
			if( setModified )
			{
				foreach( var item in items )
				{
					item.Modified = TimeUtility.UnixTime;   //set latest modified time.
					item.ModifiedUserID = App.UserID;
				}
			}

			var count = await Connection.UpdateAllAsync( items );

			return count;
		}

		/// <summary>
		/// Deletes one row at a time with no surrounding transaction, so an error partway leaves
		/// earlier rows deleted.
		/// </summary>
		public async Task DeleteAllAsync( IEnumerable<T> items, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			foreach( var item in items )
				await DeleteAsync( item );
		}
	}
}
