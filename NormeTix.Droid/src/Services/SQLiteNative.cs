using System;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Distance;
using NormeTix.Data.Repository;
using SQLite;
using SQLitePCL;

namespace NormeTix.Droid.Services
{
    /// <summary>
    /// Gives a connection the spatial SQL functions the app's queries call. Location columns hold
    /// plain WKB, as the server stores them.
    /// </summary>
    public class SQLiteNative : ISQLiteNative
    {
        public void InitialiseSpatialite(SQLiteAsyncConnection connection)
        {
            var locked = connection.GetConnection();
            var handle = locked.Handle;

            // Not while a query runs on the connection: a function given again replaces the one it may be calling.
            using (locked.Lock())
            {
                // A null text gives null, as in Spatialite (a job without a position has no point).
                foreach (var name in new[] { "GeomFromText", "ST_GeomFromText", "ST_PointFromText" })
                {
                    Function(handle, name, 1, args => Text(args[0]) is string text ? Wkb(new WKTReader().Read(text)) : null);
                    Function(handle, name, 2, args => Text(args[0]) is string text ? Wkb(new WKTReader().Read(text)) : null);
                }

                Function(handle, "AsBinary", 1, args => Wkb(Geometry(args[0])));
                Function(handle, "AsText", 1, args => Geometry(args[0])?.AsText());
                Function(handle, "ST_Intersects", 2, args => Both(args, (a, b) => a.Intersects(b) ? 1 : 0));
                Function(handle, "ST_Contains", 2, args => Both(args, (a, b) => a.Contains(b) ? 1 : 0));
                Function(handle, "Distance", 2, args => Both(args, (a, b) => a.Distance(b)));
                Function(handle, "Distance", 3, args => Both(args, Metres));
            }
        }

        private static void Function(sqlite3 handle, string name, int arguments, Func<sqlite3_value[], object> function)
        {
            raw.sqlite3_create_function(handle, name, arguments, raw.SQLITE_DETERMINISTIC, null, (context, data, args) =>
            {
                switch (function(args))
                {
                    case byte[] blob: raw.sqlite3_result_blob(context, blob); break;
                    case string text: raw.sqlite3_result_text(context, text); break;
                    case int number: raw.sqlite3_result_int(context, number); break;
                    case double number: raw.sqlite3_result_double(context, number); break;
                    default: raw.sqlite3_result_null(context); break;
                }
            });
        }

        private static string Text(sqlite3_value value) => raw.sqlite3_value_type(value) == raw.SQLITE_NULL ? null : raw.sqlite3_value_text(value).utf8_to_string();

        private static byte[] Wkb(Geometry geometry) => geometry == null ? null : new WKBWriter().Write(geometry);

        /// <summary>An empty blob holds no geometry (as in Spatialite, it gives null).</summary>
        private static Geometry Geometry(sqlite3_value value)
        {
            var blob = raw.sqlite3_value_type(value) == raw.SQLITE_BLOB ? raw.sqlite3_value_blob(value).ToArray() : null;
            return blob?.Length > 0 ? new WKBReader().Read(blob) : null;
        }

        private static object Both(sqlite3_value[] args, Func<Geometry, Geometry, object> function)
        {
            var a = Geometry(args[0]);
            var b = Geometry(args[1]);
            return a == null || b == null ? null : function(a, b);
        }

        /// <summary>
        /// Metres on the earth between the nearest points of two longitude/latitude geometries.
        /// </summary>
        private static object Metres(Geometry a, Geometry b)
        {
            var points = DistanceOp.NearestPoints(a, b);
            return Xamarin.Essentials.Location.CalculateDistance(points[0].Y, points[0].X, points[1].Y, points[1].X, Xamarin.Essentials.DistanceUnits.Kilometers) * 1000;
        }
    }
}
