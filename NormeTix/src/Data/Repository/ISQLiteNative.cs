/*
 * Declares loading Spatialite into a given SQLiteAsyncConnection.
 */
using SQLite;

namespace NormeTix.Data.Repository
{
    public interface ISQLiteNative
    {
        void InitialiseSpatialite(SQLiteAsyncConnection connection);
    }
}
