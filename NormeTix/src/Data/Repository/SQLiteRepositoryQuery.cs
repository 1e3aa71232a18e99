/*
 * Wraps an sqlite-net async table query for fluent building. Where and the OrderBy methods replace
 * the stored query and return the same instance, so each call changes it for later ones;
 * FirstOrDefault and ToListAsync then run it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

using SQLite;

namespace NormeTix.Data.Repository
{
	public class SQLiteRepositoryQuery<T> : IRepositoryQuery<T> where T : new()
	{
		protected AsyncTableQuery<T> _query;

		public SQLiteRepositoryQuery( AsyncTableQuery<T> query )
		{
			_query = query;
		}

		public SQLiteRepositoryQuery<T> Where( Expression<Func<T, bool>> expression )
		{
			_query = _query.Where( expression );
			return this;
		}

		public SQLiteRepositoryQuery<T> OrderBy<TValue>( Expression<Func<T, TValue>> expression )
		{
			_query = _query.OrderBy( expression );
			return this;
		}

		public SQLiteRepositoryQuery<T> OrderByDescending<TValue>( Expression<Func<T, TValue>> expression )
		{
			_query = _query.OrderByDescending( expression );
			return this;
		}

		public async Task<T> FirstOrDefault()
		{
			return await _query.FirstOrDefaultAsync();
		}

		/// <summary>
		/// The added filter is not stored, so the built query stays unchanged.
		/// </summary>
		public async Task<bool> Any( Expression<Func<T, bool>> expression )
		{
			return await _query.Where( expression ).Take( 1 ).FirstOrDefaultAsync() != null;
		}

		public async Task<List<T>> ToListAsync()
		{
			return await _query.ToListAsync();
		}
	}
}
