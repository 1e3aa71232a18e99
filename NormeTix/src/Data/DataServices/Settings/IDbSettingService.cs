/*
 * Declares the contract for stored settings. It reads and writes typed single values, reads ID
 * lists and value lists, and manages per-record ID values. It saves or replaces setting lists,
 * deletes values, and exposes writable repositories for Setting and SettingList records.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.ViewModels;

namespace NormeTix.Data.DataServices.Settings
{
    public interface IDbSettingService
    {
        Task<List<Setting>> GetAllSettings();

        /// <summary>
        /// The boolean and numeric getters take a default. GetStringValue has none.
        /// </summary>
        Task<bool> GetBooleanValue(string setting, bool defaultValue = false);
        Task SetBooleanValue(string setting, bool value);

        /// <summary>
        /// The int, float and double getters return nullable values with defaults of null, so a
        /// missing setting can come back as null.
        /// </summary>
        Task<int?> GetIntValue(string settingName, int? defaultValue = null);
        Task<float?> GetFloatValue(string settingName, float? defaultValue = null);
        Task<double?> GetDoubleValue(string settingName, double? defaultValue = null);

        /// <summary>
        /// The value is a nullable int, so a null can be passed in.
        /// </summary>
        Task SetIntValue(string setting, int? value);

        Task<string> GetStringValue(string settingName);

        Task<TimeSpan?> GetTimeSpan(string settingName, TimeSpan? defaultValue = null);

        /// <summary>
        /// The second overload adds a notValue string.
        /// </summary>
        Task<List<int>> GetIDList(string settingName, string value);
        Task<List<int>> GetIDList(string settingName, string value, string notValue);
        Task<List<string>> GetValueList(string settingName, string value);
        /// <summary>
        /// Returns IDbSettingIdValue items, each a nullable ID paired with a string.
        /// </summary>
        Task<System.Collections.Generic.IEnumerable<IDbSettingIdValue>> GetIdValueList(string settingName);
        Task SetIdListValue(string settingName, int recordId, string value);
        Task DeleteIdValue(string settingName, int recordId);
        Task<string> GetIdValue(string settingName, int recordId);
        /// <summary>
        /// deleteIfNotInList is required, so every caller chooses whether values outside the list
        /// are removed.
        /// </summary>
        Task SetValueList(string settingName, List<string> values, bool deleteIfNotInList);

        Task Save(string setting, string value);
        Task SaveSettingList(string setting, List<SettingModel> list);
        /// <summary>
        /// guidForName defaults to true, so a caller must pass false to opt out.
        /// </summary>
        Task SaveSettingListAndDeleteNotIncluded(string setting, List<SettingModel> list, bool guidForName = true);
        Task SaveSettingListItemForRecord(string setting, int recordId, string value);
        Task CleanSettingList(string setting, List<int> allowedIds);
        /// <summary>
        /// allowDuplicates defaults to false.
        /// </summary>
        Task SaveIdList(string settingName, List<int> ids, string value, bool allowDuplicates = false);

        Task DeleteValue(string setting);

        /// <summary>
        /// Writable repositories are exposed for both Setting and SettingList, so callers can reach
        /// records directly as well as through the methods above.
        /// </summary>
        IWritableRepositoryAsync<Setting> SettingRepository { get; }
        IWritableRepositoryAsync<SettingList> SettingListRepository { get; }
    }
}
