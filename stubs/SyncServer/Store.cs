// Stands in for the company's server-side database: a SQLite store made at each start from
// seed.json, holding the core's model tables (created by sqlite-net from NormeTix.Models, as the
// app creates them) plus a few server-only tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using NetTopologySuite.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NormeTix.Models;
using SQLite;

namespace SyncServer
{
    public class ServerPassword
    {
        [PrimaryKey] public int SystemUserID { get; set; }
        public string Hash { get; set; }
    }

    public class ServerDevice
    {
        [PrimaryKey, AutoIncrement] public int ID { get; set; }
        public int SystemUserID { get; set; }
        public string DeviceID { get; set; }
        public string Model { get; set; }
        public string Platform { get; set; }
        public string OS { get; set; }
        public string GcmID { get; set; }
        public bool ForceRebuild { get; set; }
    }

    /// <summary>The device that last wrote a row, for GetModified's NotModifiedBy.</summary>
    public class ServerChange
    {
        [PrimaryKey] public string Row { get; set; }
        public string TableName { get; set; }
        public int RowID { get; set; }
        public string DeviceID { get; set; }
    }

    /// <summary>Requests kept as they came: PDF e-mails, notifications, cloud messages, logs.</summary>
    public class ServerRecord
    {
        [PrimaryKey, AutoIncrement] public int ID { get; set; }
        public string Operation { get; set; }
        public int SystemUserID { get; set; }
        public string DeviceID { get; set; }
        public string Body { get; set; }
        public long Created { get; set; }
    }

    public class Store
    {
        public readonly SQLiteConnection Db;
        public readonly string Folder;
        public readonly Dictionary<string, string> Versions = new Dictionary<string, string>();
        readonly Dictionary<string, TableMapping> _tables = new Dictionary<string, TableMapping>(StringComparer.OrdinalIgnoreCase);
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public Store(string folder, string seedFile)
        {
            Folder = Directory.CreateDirectory(folder).FullName;
            File.Delete(Path.Combine(Folder, "store.db3"));
            Db = new SQLiteConnection(Path.Combine(Folder, "store.db3"));
            foreach (var map in ModelTables(Db)) _tables[map.TableName] = map;
            Db.CreateTable<ServerPassword>();
            Db.CreateTable<ServerDevice>();
            Db.CreateTable<ServerChange>();
            Db.CreateTable<ServerRecord>();
            Seed(JsonConvert.DeserializeObject<JObject>(File.ReadAllText(seedFile), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }));
        }

        public static long Now => NormeTix.Extras.TimeUtility.UnixTime;
        public static long UnixTime(DateTime date) => (long)((date.Kind == DateTimeKind.Unspecified ? date : date.ToUniversalTime()) - Epoch).TotalMilliseconds;

        /// <summary>The app's hash: Base64 of the MD5 of the ASCII password.</summary>
        public static string Hash(string password) => NormeTix.Extras.HashUtility.ConvertStringToMD5(password);

        /// <summary>
        /// Every class of NormeTix.Models that is a table, created as sqlite-net creates it; where
        /// two classes share a table (Asset and AssetCore) the one with more columns is used.
        /// </summary>
        static IEnumerable<TableMapping> ModelTables(SQLiteConnection db)
        {
            var types = typeof(ITable).Assembly.GetTypes().Where(t => t.Namespace == typeof(ITable).Namespace && t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition
                && (typeof(ITable).IsAssignableFrom(t) || t.GetProperties().Any(p => p.IsDefined(typeof(PrimaryKeyAttribute)))));
            foreach (var map in types.Select(t => db.GetMapping(t)).GroupBy(m => m.TableName, StringComparer.OrdinalIgnoreCase).Select(g => g.OrderByDescending(m => m.Columns.Length).First()))
            {
                db.CreateTable(map.MappedType);
                yield return map;
            }
        }

        public TableMapping Table(string name) => name != null && _tables.TryGetValue(name, out var map) ? map : null;

        void Seed(JObject seed)
        {
            foreach (var version in (JObject)seed["AppVersions"] ?? new JObject()) Versions[version.Key] = (string)version.Value;
            foreach (var (name, token) in seed)
            {
                var map = Table(name);
                if (map == null) continue;
                var columns = token[0].Select(c => map.FindColumn((string)c) ?? throw new InvalidDataException($"seed.json: {name} has no column {c}")).ToArray();
                foreach (var values in token.Skip(1))
                {
                    var row = Activator.CreateInstance(map.MappedType);
                    for (var i = 0; i < columns.Length; i++) columns[i].SetValue(row, FromJson(values[i], columns[i].ColumnType));
                    map.FindColumn("Modified")?.SetValue(row, Now);
                    if (map.FindColumn("UniqueID") is TableMapping.Column unique && unique.GetValue(row) == null) unique.SetValue(row, Guid.NewGuid().ToString());
                    Db.Insert(row, map.MappedType);
                }
            }
            foreach (var (user, password) in (JObject)seed["Passwords"] ?? new JObject())
                Db.Insert(new ServerPassword { SystemUserID = Db.Table<SystemUser>().First(u => u.Name == user)._id, Hash = Hash((string)password) });
        }

        /// <summary>Dates may be written as text and geometries as WKT.</summary>
        static object FromJson(JToken value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value.Type == JTokenType.Null) return null;
            if (value.Type == JTokenType.String && target == typeof(long)) return UnixTime(DateTime.Parse((string)value, null, System.Globalization.DateTimeStyles.AdjustToUniversal));
            if (value.Type == JTokenType.String && target == typeof(byte[])) return new WKBWriter().Write(new WKTReader().Read((string)value));
            return value.ToObject(type);
        }

        public SystemUser User(string name) => Db.FindWithQuery<SystemUser>("select * from SystemUser where Name = ? collate nocase and Status = 0", name);

        /// <summary>The user whose stored hash matches, or null.</summary>
        public SystemUser Authenticate(string name, string passwordHash)
        {
            lock (Db)
            {
                var user = User(name);
                return user != null && Db.Find<ServerPassword>(user._id)?.Hash == passwordHash ? user : null;
            }
        }

        /// <summary>
        /// The rows a user's device holds: contract-bound rows only for the user's contracts
        /// (unless the user sees all contracts), settings only the user's or everyone's and
        /// notifications only the user's or a role's of the user's company.
        /// </summary>
        string Scope(TableMapping map, SystemUser user, List<object> args)
        {
            var where = "";
            if (map.FindColumn("ContractID") != null && !user.SeeAllContracts)
            {
                where += " and (ContractID is null or ContractID in (select ContractID from SystemUserContract where SystemUserID = ? and Status = 0))";
                args.Add(user._id);
            }
            if (map.TableName == nameof(Setting))
            {
                where += " and (SystemUserID is null or SystemUserID = ?)";
                args.Add(user._id);
            }
            if (map.TableName == nameof(Notification))
            {
                where += " and (SystemUserID = ? or SystemUserID in (select _id from SystemUser where Role = 1 and CompanyID = ?))";
                args.Add(user._id);
                args.Add(user.CompanyID);
            }
            return where;
        }

        /// <summary>
        /// Rows changed after since (or at since with a higher ID than fromId), oldest first,
        /// leaving out those last written by the device notModifiedBy, with each field value's
        /// column (ID is _id) equal to its value.
        /// </summary>
        public List<object> Modified(TableMapping map, SystemUser user, DateTime since, int? fromId, int? max, string notModifiedBy, Array fieldValues)
        {
            var args = new List<object> { UnixTime(since) };
            var sql = $"select * from [{map.TableName}] where (ifnull(Modified, 0) > ?";
            if (fromId != null)
            {
                sql += " or (ifnull(Modified, 0) = ? and _id > ?)";
                args.Add(args[0]);
                args.Add(fromId);
            }
            sql += ")" + Scope(map, user, args);
            foreach (var field in fieldValues ?? Array.Empty<object>())
                if (map.FindColumn((string)Get(field, "Field") == "ID" ? "_id" : (string)Get(field, "Field")) is TableMapping.Column column)
                {
                    sql += $" and [{column.Name}] = ?";
                    args.Add(Get(field, "IntValue") ?? Get(field, "StringValue"));
                }
            if (!string.IsNullOrEmpty(notModifiedBy))
            {
                sql += $" and not exists (select 1 from ServerChange where TableName = ? and RowID = [{map.TableName}]._id and DeviceID = ?)";
                args.Add(map.TableName);
                args.Add(notModifiedBy);
            }
            sql += " order by ifnull(Modified, 0), _id";
            if (max != null)
            {
                sql += " limit ?";
                args.Add(max);
            }
            lock (Db) return Db.Query(map, sql, args.ToArray());
        }

        public object Find(TableMapping map, int id)
        {
            lock (Db) return Db.FindWithQuery(map, $"select * from [{map.TableName}] where _id = ?", id);
        }

        /// <summary>
        /// Stores an uploaded record over the row with its ID (or UniqueID), or as a new row with
        /// the next server ID when the device's ID is its own (zero or negative).
        /// </summary>
        public object InsertUpdate(TableMapping map, object dto, SystemUser user, string deviceId)
        {
            lock (Db)
            {
                var id = (int)Get(dto, "ID");
                var row = id > 0 ? Find(map, id) : null;
                if (row == null && map.FindColumn("UniqueID") != null && Get(dto, "UniqueID")?.ToString() is string unique && unique != "")
                    row = Db.FindWithQuery(map, $"select * from [{map.TableName}] where UniqueID = ?", unique);
                if (row != null) id = (int)map.FindColumn("_id").GetValue(row);
                else if (id <= 0) id = Db.ExecuteScalar<int>($"select ifnull(max(_id), 0) + 1 from [{map.TableName}]");
                row ??= Activator.CreateInstance(map.MappedType);
                FromDto(dto, row, map);
                map.FindColumn("_id").SetValue(row, id);
                map.FindColumn("Modified")?.SetValue(row, Now);
                Db.RunInTransaction(() =>
                {
                    Db.Execute($"delete from [{map.TableName}] where _id = ?", id);
                    Db.Insert(row, map.MappedType);
                    Db.InsertOrReplace(new ServerChange { Row = $"{map.TableName}:{id}", TableName = map.TableName, RowID = id, DeviceID = deviceId });
                });
                return row;
            }
        }

        public void Record(string operation, SystemUser user, string deviceId, string body)
        {
            lock (Db) Db.Insert(new ServerRecord { Operation = operation, SystemUserID = user?._id ?? 0, DeviceID = deviceId, Body = body, Created = Now });
        }

        /// <summary>
        /// Writes the device database for a user into a zip holding "{name}.db3": the model tables
        /// as sqlite-net creates them, the user's rows, every uploadable row marked as synced and
        /// one Sync row at the build time per table the app downloads.
        /// </summary>
        public string BuildDeviceDatabase(string name, SystemUser user, Action<int, int> progress)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Folder, "builds")).FullName;
            var file = Path.Combine(folder, name + ".db3");
            var maps = _tables.Values.ToList();
            using (var device = new SQLiteConnection(file))
                foreach (var map in maps) device.CreateTable(map.MappedType);
            lock (Db)
            {
                var now = Now;
                Db.Execute("attach database ? as device", file);
                try
                {
                    for (var i = 0; i < maps.Count; i++)
                    {
                        var map = maps[i];
                        var columns = string.Join(", ", map.Columns.Select(c => $"[{c.Name}]"));
                        var args = new List<object>();
                        Db.Execute($"insert into device.[{map.TableName}] ({columns}) select {columns} from main.[{map.TableName}] where 1 = 1" + Scope(map, user, args), args.ToArray());
                        if (map.FindColumn("LastSync") != null && map.MappedType != typeof(Sync)) Db.Execute($"update device.[{map.TableName}] set LastSync = ?", now);
                        if (Soap.Downloaded.Value.Contains(map.TableName)) Db.Execute("insert or replace into device.Sync (Name, LastSync) values (?, ?)", map.TableName, now);
                        progress(i + 1, maps.Count);
                    }
                }
                finally
                {
                    Db.Execute("detach database device");
                }
            }
            var zip = Path.Combine(folder, name + ".zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create)) archive.CreateEntryFromFile(file, name + ".db3");
            File.Delete(file);
            return zip;
        }

        // Rows and the proxy's DTOs: a DTO member (by its XML element name) is the column of the
        // same name, ID is _id, dates are Unix milliseconds and geometries WKB against WKT.

        public object ToDto(object row, TableMapping map, Type dtoType)
        {
            var dto = Activator.CreateInstance(dtoType);
            foreach (var member in Members(dtoType))
                if (map.FindColumn(Column(member)) is TableMapping.Column column)
                    Set(dto, member, column.GetValue(row));
            return dto;
        }

        void FromDto(object dto, object row, TableMapping map)
        {
            foreach (var member in Members(dto.GetType()))
                if (map.FindColumn(Column(member)) is TableMapping.Column column && column.Name != "_id")
                {
                    var value = ConvertTo(member is FieldInfo f ? f.GetValue(dto) : ((PropertyInfo)member).GetValue(dto), column.PropertyInfo.PropertyType, out var ok);
                    if (ok) column.SetValue(row, value);
                }
        }

        static IEnumerable<MemberInfo> Members(Type type) => type.GetMembers(BindingFlags.Public | BindingFlags.Instance)
            .Where(m => (m is FieldInfo || m is PropertyInfo { CanWrite: true, CanRead: true }) && !m.IsDefined(typeof(XmlIgnoreAttribute)));

        static string Column(MemberInfo member)
        {
            var name = member.GetCustomAttribute<XmlElementAttribute>()?.ElementName is string n && n != "" ? n : member.Name;
            return name == "ID" ? "_id" : name;
        }

        static MemberInfo Member(Type type, string name) => (MemberInfo)type.GetField(name) ?? type.GetProperty(name);

        public static Type MemberType(Type type, string name) => Member(type, name) switch { FieldInfo f => f.FieldType, PropertyInfo p => p.PropertyType, _ => null };

        public static object Get(object target, string name) => Member(target.GetType(), name) switch { FieldInfo f => f.GetValue(target), PropertyInfo p => p.GetValue(target), _ => null };

        public static void Set(object target, string name, object value)
        {
            if (Member(target.GetType(), name) is MemberInfo member) Set(target, member, value);
        }

        static void Set(object target, MemberInfo member, object value)
        {
            var type = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
            value = ConvertTo(value, type, out var ok);
            if (!ok) return;
            if (member is FieldInfo field) field.SetValue(target, value);
            else ((PropertyInfo)member).SetValue(target, value);
        }

        /// <summary>A new object of a proxy type with the members given.</summary>
        public static object Make(Type type, params (string Name, object Value)[] members)
        {
            var result = Activator.CreateInstance(type);
            foreach (var (name, value) in members) Set(result, name, value);
            return result;
        }

        public static Array MakeArray(Type elementType, IEnumerable<object> items)
        {
            var list = items.ToList();
            var array = Array.CreateInstance(elementType, list.Count);
            for (var i = 0; i < list.Count; i++) array.SetValue(list[i], i);
            return array;
        }

        public static object ConvertTo(object value, Type type, out bool ok)
        {
            ok = true;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                switch (value)
                {
                    case null:
                        ok = !type.IsValueType || target != type;
                        return null;
                    case var _ when target.IsInstanceOfType(value):
                        return value;
                    case long ms when target == typeof(DateTime):
                        return Epoch.AddMilliseconds(ms);
                    case DateTime date when target == typeof(long):
                        return UnixTime(date);
                    case byte[] wkb when target == typeof(string):
                        return new WKTWriter().Write(new WKBReader().Read(wkb));
                    case string wkt when target == typeof(byte[]):
                        return wkt == "" ? null : new WKBWriter().Write(new WKTReader().Read(wkt));
                    case string guid when target == typeof(Guid):
                        return Guid.Parse(guid);
                    case var _ when target == typeof(string):
                        return value.ToString();
                    case string name when target.IsEnum:
                        return Enum.Parse(target, name);
                    case var _ when target.IsEnum:
                        return Enum.ToObject(target, value);
                    default:
                        return System.Convert.ChangeType(value is Enum ? System.Convert.ToInt64(value) : value, target);
                }
            }
            catch (Exception)
            {
                ok = false;
                return null;
            }
        }
    }
}
