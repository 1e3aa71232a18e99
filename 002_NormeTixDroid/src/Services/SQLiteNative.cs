using NormeTix.Data.Repository;
using SQLite;
using SQLitePCL;

namespace NormeTix.Droid.Services
{
    /// <summary>
    /// Loads the Spatialite extension (mod_spatialite) into a connection, for its spatial SQL.
    /// </summary>
    public class SQLiteNative : ISQLiteNative
    {
        public void InitialiseSpatialite(SQLiteAsyncConnection connection)
        {
            var sqliteConnection = connection.GetConnection();
            raw.sqlite3_enable_load_extension(sqliteConnection.Handle, 1);
            sqliteConnection.ExecuteScalar<string>("SELECT load_extension('mod_spatialite')");
        }
    }
}
