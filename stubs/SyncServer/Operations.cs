// Stands in for the company's web methods (Information, DatabaseBuild, Synchronisation, Common,
// Diagnostics, GoogleCloudMessaging): each does its work over the Store.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Models;
using static SyncServer.Store;

namespace SyncServer
{
    public class Operations
    {
        class Build
        {
            public string DeviceID;
            public DateTime Start = DateTime.UtcNow;
            public DateTime? Finish;
            public int Done;
            public int Total = 1;
            public string Url;
            public string File;
            public bool Failed;
        }

        readonly Store _store;
        readonly ConcurrentDictionary<string, Build> _builds = new ConcurrentDictionary<string, Build>();
        readonly Dictionary<string, Func<Call, object>> _operations;

        public Operations(Store store)
        {
            _store = store;
            _operations = new Dictionary<string, Func<Call, object>>
            {
                // information.asmx
                ["GetInformationForVersion"] = c => Make(c.Method.ReturnType, ("Application", c.Args[0]), ("Version", c.Args[1]), ("URL", c.Host),
                    ("VersionStatus", _store.Versions.GetValueOrDefault((string)c.Args[1] ?? "", "Active"))),
                ["GetEnvironmentsV3"] = c => Environments(c, (_store.Authenticate((string)c.Args[0], (string)c.Args[1]) ?? _store.Authenticate((string)c.Args[0], Hash((string)c.Args[1])))?.CompanyID),
                ["GetEnvironmentInfo"] = c =>
                {
                    var code = (string)c.Args[0];
                    return Environments(c, Locked(db => db.Table<Company>().FirstOrDefault(x => x.Abbreviation == code)?._id));
                },

                // DatabaseBuild.asmx
                ["RegisterDevice"] = RegisterDevice,
                ["UnregisterDevice"] = c => Devices(c, (db, user, device) => db.Execute("delete from ServerDevice where SystemUserID = ? and DeviceID = ?", user._id, device) > 0),
                ["UpdateGcmId"] = c => Devices(c, (db, user, device) => db.Execute("update ServerDevice set GcmID = ? where SystemUserID = ? and DeviceID = ?", c.Args[1], user._id, device)),
                ["ClearForceRebuild"] = c => Devices(c, (db, user, device) => db.Execute("update ServerDevice set ForceRebuild = 0 where SystemUserID = ? and DeviceID = ?", user._id, device)),
                ["CreateDatabaseInCloudAsync"] = CreateDatabase,
                ["GetBuildInformation"] = BuildInformation,
                ["DeleteDatabaseFromCloudAsync"] = c =>
                {
                    User(c);
                    if (!_builds.TryRemove((string)Get(c.Args[1], "id") ?? "", out var build)) return false;
                    if (build.File != null) File.Delete(build.File);
                    return true;
                },

                // Common.asmx
                ["CheckPassword"] = c => _store.Authenticate((string)Get(c.Credentials, "user"), (string)Get(c.Credentials, "pwHash")) is { Inactive: false },
                ["CheckAuthorisation"] = c =>
                {
                    User(c);
                    return c.Credentials;
                },
                ["ChangePassword"] = ChangePassword,

                // Synchronisation.asmx
                ["AuthenticateAndGetTime"] = c =>
                {
                    User(c);
                    return Make(c.Method.ReturnType, ("ServerTime", DateTime.UtcNow), ("Credentials", c.Credentials));
                },
                ["GetSyncInstructions"] = c => Devices(c, (db, user, device) => Make(c.Method.ReturnType,
                    ("ForceRebuild", db.Table<ServerDevice>().Any(d => d.SystemUserID == user._id && d.DeviceID == device && d.ForceRebuild)))),
                ["CanSwitchUsers"] = c =>
                {
                    var user = User(c);
                    var ids = c.Args.OfType<int>().Distinct().ToList();
                    return ids.All(id => Locked(db => db.Find<SystemUser>(id)) is { Inactive: false, Status: 0 } other && other.CompanyID == user.CompanyID);
                },
                ["GetPhotosWithURLsForIDs"] = c =>
                {
                    User(c);
                    var map = _store.Table(nameof(Photo));
                    var dtoType = c.Method.ReturnType.GetElementType();
                    return MakeArray(dtoType, c.Arg<int[]>().Select(id => _store.Find(map, id)).Where(row => row != null).Select(row => _store.ToDto(row, map, dtoType)));
                },
                ["SetDeviceActionExecuted"] = c =>
                {
                    User(c);
                    return Locked(db => db.Execute("update DeviceAction set Status = 1, Modified = ? where _id = ?", Now, c.Args[1]));
                },
                ["AddCloudMessagesV2"] = Keep,
                ["SendJobPDFToEmail"] = Keep,
                ["SendInspectionPDFToEmail"] = Keep,
                ["InsertDeviceLocation"] = Keep,

                // Diagnostics.asmx and GoogleCloudMessaging.asmx
                ["AddLog"] = Keep,
                ["SendInspectionFormNotification"] = Keep,
                ["UploadWithInfo"] = c =>
                {
                    var user = User(c);
                    var folder = Directory.CreateDirectory(Path.Combine(_store.Folder, "diagnostics")).FullName;
                    File.WriteAllBytes(Path.Combine(folder, Path.GetFileName((string)c.Args[1])), c.Arg<byte[]>() ?? new byte[0]);
                    _store.Record(c.Operation, user, DeviceId(c), (string)c.Args[1] + "\n" + (string)c.Args[3]);
                    return true;
                },
            };
        }

        public object Invoke(Call call)
        {
            if (_operations.TryGetValue(call.Operation, out var operation)) return operation(call);
            if (call.Operation.StartsWith("GetModified")) return GetModified(call);
            if (call.Operation.StartsWith("InsertUpdate")) return InsertUpdate(call);
            throw new SoapFault($"{call.Operation} is not served here.");
        }

        T Locked<T>(Func<SQLite.SQLiteConnection, T> query)
        {
            lock (_store.Db) return query(_store.Db);
        }

        static string DeviceId(Call c) => Get(c.Credentials, "deviceId") as string;

        /// <summary>
        /// The caller's user; bad credentials give the fault CredentialFailureService reads, as does
        /// a sync from a device that holds none of the user's licences.
        /// </summary>
        SystemUser User(Call c, bool syncing = false)
        {
            var credentials = c.Credentials;
            var user = credentials == null ? null : _store.Authenticate((string)Get(credentials, "user"), (string)Get(credentials, "pwHash"));
            if (user == null) throw new SoapFault("CredentialException: the user name or password is not valid.");
            if (user.Inactive) throw new SoapFault("UserInactiveException: the user is inactive.");
            var device = DeviceId(c);
            if (syncing && (device == null || Locked(db => db.Table<ServerDevice>().Count(d => d.SystemUserID == user._id && d.DeviceID == device)) == 0))
                throw new SoapFault("DeviceLicenseInvalidException: this device is not registered for the user.");
            return user;
        }

        object Keep(Call c)
        {
            _store.Record(c.Operation, User(c), DeviceId(c), c.Body.ToString());
            return true;
        }

        object Devices(Call c, Func<SQLite.SQLiteConnection, SystemUser, string, object> change)
        {
            var user = User(c);
            return Locked(db => change(db, user, DeviceId(c)));
        }

        /// <summary>The company of the id given as an environment (its abbreviation is the code).</summary>
        object Environments(Call c, int? companyId)
        {
            var type = c.Method.ReturnType;
            var environmentType = MemberType(type, "Environments").GetElementType();
            var companies = Locked(db => db.Table<Company>().Where(x => x._id == companyId && x.Status == 0).ToList());
            return Make(type, ("Success", companies.Count > 0), ("ErrorMessage", companies.Count > 0 ? null : "No environment found."),
                ("Environments", MakeArray(environmentType, companies.Select(x => Make(environmentType, ("Name", x.Name), ("Code", x.Abbreviation))))));
        }

        /// <summary>A new device takes one of the user's licences; none is left once they are all in use.</summary>
        object RegisterDevice(Call c)
        {
            var user = _store.Authenticate((string)Get(c.Credentials, "user"), (string)Get(c.Credentials, "pwHash"));
            if (user == null || user.Inactive) return "AuthenticaionFailure";
            var deviceId = DeviceId(c);
            return Locked(db =>
            {
                if (db.Table<ServerDevice>().FirstOrDefault(d => d.SystemUserID == user._id && d.DeviceID == deviceId) == null)
                {
                    if (db.Table<ServerDevice>().Count(d => d.SystemUserID == user._id) >= user.DeviceLicenses) return "TooManyDevicesForUser";
                    db.Insert(new ServerDevice { SystemUserID = user._id, DeviceID = deviceId, Model = (string)c.Args[1], Platform = (string)c.Args[2], OS = (string)c.Args[3] });
                }
                return user.ChangePassword ? "SuccessWithChangePassword" : "Success";
            });
        }

        /// <summary>Starts building the user's device database; GetBuildInformation reports it.</summary>
        object CreateDatabase(Call c)
        {
            var user = User(c);
            var name = (string)Get(c.Args[1], "id");
            if (string.IsNullOrEmpty(name) || Path.GetFileName(name) != name) throw new SoapFault("The database name is not valid.");
            var build = _builds[name] = new Build { DeviceID = DeviceId(c) };
            Task.Run(() =>
            {
                try
                {
                    build.File = _store.BuildDeviceDatabase(name, user, (done, total) => (build.Done, build.Total) = (done, total));
                    build.Url = $"{c.Host}builds/{Path.GetFileName(build.File)}";
                }
                catch (Exception e)
                {
                    build.Failed = true;
                    Console.Error.WriteLine(e);
                }
                build.Finish = DateTime.UtcNow;
            });
            return name;
        }

        /// <summary>The caller names the build by its device and identifier; either later argument may carry the identifier.</summary>
        object BuildInformation(Call c)
        {
            var type = c.Method.ReturnType;
            var name = c.Args.Skip(1).OfType<string>().FirstOrDefault(_builds.ContainsKey);
            if (name == null || !_builds.TryGetValue(name, out var build)) return Make(type, ("Found", false));
            return Make(type, ("Found", true), ("Name", name), ("DeviceID", build.DeviceID), ("CurrentMessage", build.Failed ? "Failed" : build.Url == null ? "Building" : "Ready"),
                ("CurrentProgress", build.Done), ("TotalProgress", build.Total), ("StartDate", build.Start), ("FinishDate", build.Finish), ("DownloadURL", build.Url),
                ("BuildStatus", build.Failed ? "Failed" : build.Url == null ? "Building" : "Success"));
        }

        /// <summary>The new password comes as the app sends it and is kept as the app hashes it.</summary>
        object ChangePassword(Call c)
        {
            var user = User(c);
            var password = (string)c.Args[1] ?? "";
            var minimum = Locked(db => db.Find<Company>(user.CompanyID)?.MinimumPasswordLength) ?? 0;
            if (password.Length < minimum) return Make(c.Method.ReturnType, ("ResultCode", 1), ("ResultMessage", $"The password must have at least {minimum} characters."));
            Locked(db =>
            {
                db.Execute("update ServerPassword set Hash = ? where SystemUserID = ?", Hash(password), user._id);
                return db.Execute("update SystemUser set ChangePassword = 0, Modified = ? where _id = ?", Now, user._id);
            });
            return Make(c.Method.ReturnType, ("ResultCode", 0));
        }

        /// <summary>GetModifiedX: the rows of X changed since the date asked, a page at a time.</summary>
        object GetModified(Call c)
        {
            var user = User(c, true);
            var type = c.Method.ReturnType;
            var dtoType = MemberType(type, "Modified").GetElementType();
            var map = _store.Table(dtoType.Name);
            var parameters = c.Args.FirstOrDefault(a => a?.GetType().Name == "ModifiedParameters");
            var rows = map == null || parameters == null ? new List<object>() : _store.Modified(map, user, (DateTime)Get(parameters, "ModifiedSince"),
                (int?)Get(parameters, "FromID"), (int?)Get(parameters, "MaximumReturnCount"), (string)Get(parameters, "NotModifiedBy"), (Array)Get(parameters, "FieldValues"));
            return Make(type, ("Modified", MakeArray(dtoType, rows.Select(row => _store.ToDto(row, map, dtoType)))), ("Credentials", c.Credentials));
        }

        /// <summary>
        /// InsertUpdateX: stores the record and answers it with its server ID. A photo's image is
        /// kept as a file that GetImage.aspx serves; a record with no table here is kept as sent.
        /// </summary>
        object InsertUpdate(Call c)
        {
            var user = User(c, true);
            var type = c.Method.ReturnType;
            var dtoType = MemberType(type, "Inserted");
            if (dtoType == null)
            {
                // InsertUpdateDeviceLicenseInfo answers with the records it was sent, not a wrapper.
                Keep(c);
                return c.Args.Last();
            }
            var dto = c.Args.FirstOrDefault(a => a != null && dtoType.IsInstanceOfType(a));
            var map = _store.Table(dtoType.Name);
            if (map == null || dto == null)
            {
                _store.Record(c.Operation, user, DeviceId(c), c.Body.ToString());
                return Make(type, ("Inserted", dto), ("Credentials", c.Credentials));
            }
            var row = _store.InsertUpdate(map, dto, user, DeviceId(c));
            if (row is Photo photo && Get(dto, "Image") is string image && image != "")
            {
                var folder = Directory.CreateDirectory(Path.Combine(_store.Folder, "photos")).FullName;
                File.WriteAllBytes(Path.Combine(folder, photo._id + Path.GetFileName(photo.FileExtension ?? "")), Convert.FromBase64String(image));
                photo.URL = photo.ThumbnailURL = $"{c.Host}GetImage.aspx?id={photo._id}";
                Locked(db => db.Execute("update Photo set URL = ?, ThumbnailURL = ? where _id = ?", photo.URL, photo.URL, photo._id));
            }
            if (row is Job job)
            {
                // Each stored job is logged as it now stands: the app builds the job's history from its JobLog rows.
                var logMap = _store.Table(nameof(JobLog));
                var log = new JobLog();
                foreach (var column in logMap.Columns)
                    if (map.FindColumn(column.Name) is SQLite.TableMapping.Column jobColumn)
                        column.SetValue(log, ConvertTo(jobColumn.GetValue(job), column.PropertyInfo.PropertyType, out _));
                (log.JobID, log.ModifiedDeviceID) = (job._id, DeviceId(c));
                Locked(db =>
                {
                    log._id = db.ExecuteScalar<int>("select ifnull(max(_id), 0) + 1 from JobLog");
                    return db.Insert(log);
                });
            }
            var inserted = _store.ToDto(row, map, dtoType);
            Set(inserted, "ModifiedDeviceID", DeviceId(c));
            return Make(type, ("Inserted", inserted), ("Credentials", c.Credentials));
        }
    }
}
