/*
 * Reads rows of a SQLite table mapped to T through an sqlite-net async connection. The constructor
 * captures the database path once from the file service, and each member gets its connection
 * through the Connection property for that path. Typed lookups build table queries that the
 * library turns into SQL, while the scalar and query methods pass raw SQL strings through
 * unchanged. GetNewId derives negative row ids from the current minimum _id, and the writable
 * subclass builds on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using NormeTix.Models;
using NormeTix.Services;

using SQLite;

namespace NormeTix.Data.Repository
{
	public class SQLiteReadableRepositoryAsync<T> : IReadableRepositoryAsync<T> where T : class, new()
	{
		protected readonly IFileService _pathService;

		private readonly string _databasePath;

		public Type RepositoryType { get; } = typeof( T );

		public SQLiteReadableRepositoryAsync( IFileService pathService )
		{
			_pathService = pathService;
			_databasePath = _pathService.DatabasePath;
		}

		/// <summary>
		/// Evaluated on every access, so each call asks anew for the connection for the stored
		/// path.
		/// </summary>
		protected SQLiteAsyncConnection Connection => SQLiteConnection.Connection( _databasePath );

		public IQueryable<T> Queryable => throw new NotSupportedException();

		public IRepositoryQuery<T> AsQueryable()
		{
			return new SQLiteRepositoryQuery<T>( Connection.Table<T>() );
		}

		public async Task<List<T>> GetAllAsync()
		{
			return await Connection.Table<T>().ToListAsync();
		}

		public async Task<T> FindAsync( object id, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return await Connection.FindAsync<T>( id );
		}

		public async Task<T> FindAsync( Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return await Connection.FindAsync( predicate );
		}

		/// <summary>
		/// Looks first for a U row whose UniqueID matches, and falls back to a primary-key lookup
		/// of id only when uniqueId is null or nothing matched.
		/// </summary>
		public async Task<T> FindByUniqueIdOrId<U>( string uniqueId, int id ) where U : class, T, ITableUploadable, new()
		{
			if( uniqueId != null )
			{
				var c = await Connection.FindAsync<U>( z => z.UniqueID == uniqueId );
				if( c != null )
					return c;
			}

			return await Connection.FindAsync<T>( id );
		}

		/// <summary>
		/// The filter is applied before the ordering; with no predicate all rows come back, and
		/// with no orderBy the order is whatever SQLite returns.
		/// </summary>
		public async Task<List<T>> WhereAsync<TValue>( Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null, bool orderByAscending = true )
		{
			var query = Connection.Table<T>();
			if( predicate != null )
				query = query.Where( predicate );

			if( orderBy != null )
			{
				if( orderByAscending )
					query = query.OrderBy( orderBy );
				else
					query = query.OrderByDescending( orderBy );
			}

			return await query.ToListAsync();
		}

		public async Task<List<T>> WhereAsync( Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			var query = Connection.Table<T>();
			if( predicate != null )
				query = query.Where( predicate );

			return await query.ToListAsync();
		}

		public async Task<U> ExecuteScalarAsync<U>( string query, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return await Connection.ExecuteScalarAsync<U>( query );
		}

		public async Task<List<U>> ScalarsAsync<U>( string query )
		{
			return await Connection.QueryScalarsAsync<U>( query );
		}

		/// <summary>
		/// Returns the first value of the result, or default(U) when the query yields no rows.
		/// </summary>
		public async Task<U> ScalarAsync<U>( string query )
		{
			var result = await Connection.QueryScalarsAsync<U>( query );
			return result.Count > 0 ? result[ 0 ] : default;
		}

		private class AsyncTableQueryExtended<TT> : AsyncTableQuery<TT> where TT : new()
		{
			private readonly TableQuery<TT> _innerQuery;


			public AsyncTableQueryExtended( TableQuery<TT> innerQuery ) : base( innerQuery )
			{
				_innerQuery = innerQuery;
			}

			public Task<IEnumerable<V>> ScalarAsync<V>( Expression<Func<TT, bool>> predicate, Func<TT, V> scalar )
			{
				// Select takes a Func rather than an expression, so the projection runs in memory
				// on the filtered rows; ToList forces it to finish while the lock is still held.
				return ReadAsync<IEnumerable<V>>( conn => _innerQuery.Where( predicate ).Select( scalar ).ToList() );
			}

			/// <summary>
			/// Runs the read on the default thread-pool scheduler while holding the connection's
			/// lock, which keeps other users of the same connection waiting until it returns.
			/// </summary>
			private Task<V> ReadAsync<V>( Func<SQLiteConnectionWithLock, V> read )
			{
				return Task.Factory.StartNew( () => {
					var conn = (SQLiteConnectionWithLock)_innerQuery.Connection;
					using( conn.Lock() )
						return read( conn );
				}, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default );
			}
		}

		public async Task<IEnumerable<U>> ScalarAsync<U>( Expression<Func<T, bool>> predicate, Func<T, U> scalar )
		{
			AsyncTableQueryExtended<T> asyncQuery = new AsyncTableQueryExtended<T>( Connection.GetConnection().Table<T>() );
			return await asyncQuery.ScalarAsync( predicate, scalar );
		}

		/// <summary>
		/// For a nonempty list the result is below every existing _id and never above -1; an empty
		/// list returns 0. Example: minimum _id 5 gives 4, forced to -1, and minimum -3 gives -4,
		/// so the result is -4. An empty table gives ifnull 0 minus 1, which is -1.
		/// </summary>
		protected async Task<int> GetNewId( IEnumerable<string> tableNames )
		{
			var smallest = 0;
			foreach( var table in tableNames )
			{
				var id = await Connection.ExecuteScalarAsync<int>( $"select ifnull(min(_id), 0) from {table}" ) - 1;

				if( id >= 0 ) id = -1;

				if( id < smallest )
					smallest = id;
			}

			return smallest;
		}

		public async Task<int> GetNewId( string tableName )
		{
			return await GetNewId( new[] { tableName } );
		}

		public async Task<List<T>> ExecuteQuery( string query, params object[] param )
		{
			return await Connection.QueryAsync<T>( query, param );
		}

		public async Task<int> CountAsync( Expression<Func<T, bool>> @where = null )
		{
			var query = Connection.Table<T>();
			if( where != null )
				query = query.Where( where );

			return await query.CountAsync();
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		protected virtual void Dispose( bool disposing )
		{
		}
	}
}
