/*
 * Saves an entity by checking for a row with the same _id and then updating or inserting it.
 * Unlike the base overload, this one sets neither Modified nor a new id.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NormeTix.Models;
using NormeTix.Services;

namespace NormeTix.Data.Repository
{
	public class SQLiteTableAsync<T> : SQLiteWritableRepositoryAsync<T> where T : class, ITable, new()
	{
		public SQLiteTableAsync( IFileService pathService ) : base( pathService )
		{
		}

		public async Task<int> InsertOrUpdateAsync( T entity, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			if( await AsQueryable().Where( t => t._id == entity._id ).FirstOrDefault() != null )
				return await Connection.UpdateAsync( entity );

			return await Connection.InsertAsync( entity );
		}
	}
}
