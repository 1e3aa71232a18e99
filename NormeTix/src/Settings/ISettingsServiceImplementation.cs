/*
 * Declares typed add-or-update and read-with-fallback operations for bool, string, int, nullable
 * int and nullable DateTime values under string keys. It also declares clearing the store and
 * listing every entry.
 */
using System;
using System.Collections.Generic;

namespace NormeTix.Settings
{
    /// <summary>
    /// The platform's key/value store behind SettingsService.
    /// </summary>
    public interface ISettingsServiceImplementation
    {
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, int? value);
        bool AddOrUpdateValue(string key, DateTime? value);
        bool GetValueOrDefault(string key, bool defaultValue);
        string GetValueOrDefault(string key, string defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        int? GetValueOrDefault(string key, int? defaultValue);
        DateTime? GetValueOrDefault(string key, DateTime? defaultValue);
        /// <summary>
        /// Null when the key is missing.
        /// </summary>
        int? GetValue(string key);
        void Clear();
        /// <summary>
        /// Values come back as strings whatever type they were stored as.
        /// </summary>
        Dictionary<string, string> GetAllValues();
    }
}
