/*
 * Saves and reads typed app settings in the Android shared preferences file "Prefs". Each public
 * overload passes to one of two generic methods, which unwrap Nullable<T> and choose a storage
 * call by TypeCode. Booleans, strings and 32- or 16-bit integers use the matching native
 * preference type; DateTime is stored as formatted text and parsed back as local time. Writing
 * null removes the key. Every read, write, remove and clear takes the same lock, and writes are
 * committed with Apply.
 */
using Android.Content;
using Android.Content.Res;
using NormeTix.Settings;
using System;
using System.Collections.Generic;

namespace NormeTix.Droid.Services
{
    public class SettingsServiceImplementation : ISettingsServiceImplementation
    {
        /// <summary>
        /// The preferences object is fetched again on every access rather than kept in a field.
        /// </summary>
        private ISharedPreferences settings => Android.App.Application.Context.GetSharedPreferences(SettingsFilename, FileCreationMode.Append);

        /// <summary>
        /// Serializes all access through this instance so an edit and its Apply are not interleaved
        /// with another call.
        /// </summary>
        private readonly object _locker = new object();
        const string SettingsFilename = "Prefs";

        private bool AddOrUpdateValueInternal<T>(string key, T value)
        {
            // Only reachable for string and nullable arguments; a null value deletes the key
            // instead of storing it, and still reports success.
            if (value == null)
            {
                Remove(key);
                return true;
            }

            // Unwrapping lets int? and DateTime? use the same cases as int and DateTime; for int?
            // the TypeCode becomes Int32.
            Type type = typeof(T);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                type = Nullable.GetUnderlyingType(type);
            TypeCode typeCode = Type.GetTypeCode(type);

            lock (_locker)
            {
                ISharedPreferencesEditor editor = settings.Edit();

                switch (typeCode)
                {
                    case TypeCode.Boolean:
                        editor.PutBoolean(key, Convert.ToBoolean(value));
                        break;
                    case TypeCode.String:
                        editor.PutString(key, Convert.ToString(value));
                        break;
                    case TypeCode.DateTime:
                        // Kept to millisecond precision with no time zone, which is why reading it
                        // back marks the value as Local.
                        editor.PutString(key, Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        break;
                    case TypeCode.Int32:
                    case TypeCode.Int16:
                        editor.PutInt(key, Convert.ToInt32(value));
                        break;
                    default:
                        // Any other type, such as long or double, throws before Apply, so nothing
                        // is saved.
                        throw new ArgumentException($"Value of type {typeCode} is unsupported.");
                }

                try
                {
                    // Apply commits the edit in the background; a failure here is only logged.
                    editor.Apply();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unable to save: " + key + " Message: " + ex.Message);
                }
            }

            // True even when Apply threw, so the result does not confirm the value was saved.
            return true;
        }

        private T GetValueOrDefaultInternal<T>(string key, T defaultValue = default)
        {
            lock (_locker)
            {
                // A missing key returns the caller's default; the typed lookups below only run for
                // keys that exist.
                if (!settings.Contains(key))
                    return defaultValue;

                var type = typeof(T);
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                    type = Nullable.GetUnderlyingType(type);

                object value = null;
                var typeCode = Type.GetTypeCode(type);
                switch (typeCode)
                {
                    case TypeCode.Boolean:
                        // A key stored under another type fails here with the platform's cast
                        // error, not a default.
                        value = settings.GetBoolean(key, ((object)defaultValue as bool?) ?? default);
                        break;
                    case TypeCode.String:
                        value = settings.GetString(key, (object)defaultValue as string);
                        break;
                    case TypeCode.DateTime:
                        var defaultDate = (object)defaultValue as DateTime?;
                        // The key is known to exist, so the stored string is parsed and the
                        // formatted default is not normally used.
                        value = DateTime.Parse(settings.GetString(key, defaultDate.HasValue ? defaultDate.Value.ToString("yyyy-MM-dd HH:mm:ss.fff") : null));
                        // The stored text has no zone, so the parsed value is marked Local to
                        // match how it was written.
                        value = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Local);
                        break;
                    case TypeCode.Int32:
                    case TypeCode.Int16:
                        value = settings.GetInt(key, ((object)defaultValue as int?) ?? default);
                        // Boxes the result as int so the (T) cast below works for both int and
                        // int?.
                        value = Convert.ToInt32(value);
                        break;
                    default:
                        throw new ArgumentException($"Value of type {typeCode} is unsupported.");
                }

                // Only the string case can give null here, when the stored string is itself null.
                if (value != null)
                    return (T)value;
                else
                    return defaultValue;
            }
        }

        #region Public facing Methods

        public bool AddOrUpdateValue(string key, bool value)
        {
            return AddOrUpdateValueInternal(key, value);
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            return AddOrUpdateValueInternal(key, value);
        }

        public bool AddOrUpdateValue(string key, int value)
        {
            return AddOrUpdateValueInternal(key, value);
        }

        public bool AddOrUpdateValue(string key, int? value)
        {
            return AddOrUpdateValueInternal(key, value);
        }

        public bool AddOrUpdateValue(string key, DateTime? value)
        {
            return AddOrUpdateValueInternal(key, value);
        }

        public bool GetValueOrDefault(string key, bool defaultValue)
        {
            return GetValueOrDefaultInternal(key, defaultValue);
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            return GetValueOrDefaultInternal(key, defaultValue);
        }

        public int GetValueOrDefault(string key, int defaultValue)
        {
            return GetValueOrDefaultInternal(key, defaultValue);
        }

        public int? GetValueOrDefault(string key, int? defaultValue)
        {
            return GetValueOrDefaultInternal<int?>(key, defaultValue);
        }

        public DateTime? GetValueOrDefault(string key, DateTime? defaultValue)
        {
            return GetValueOrDefaultInternal<DateTime?>(key, defaultValue);
        }

        public int? GetValue(string key)
        {
            // With default as the fallback, a missing key gives null rather than 0.
            return GetValueOrDefaultInternal<int?>(key, default);
        }

        public void Remove(string key)
        {
            lock (_locker)
            {
                try
                {
                    // Removing a key that is not there skips the edit; errors are logged and not
                    // thrown.
                    if (settings.Contains(key))
                    {
                        var editor = settings.Edit();
                        editor.Remove(key);
                        editor.Apply();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unable to remove: " + key + " Message: " + ex.Message);
                }
            }
        }

        public void Clear()
        {
            lock (_locker)
            {
                try
                {
                    var editor = settings.Edit();
                    // Removes every key in the "Prefs" file, not only those written through this
                    // class.
                    editor.Clear();
                    editor.Apply();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unable to clear settings. Exception: " + ex.Message);
                }
            }
        }

        public Dictionary<string, string> GetAllValues()
        {
            lock (_locker)
            {
                var settingsDic = new Dictionary<string, string>();
                foreach (var setItem in settings.All)
                {
                    // Each value is turned into text with ToString, so dates appear in their
                    // stored text format.
                    settingsDic.Add(setItem.Key, setItem.Value.ToString());
                }
                return settingsDic;
            }
        }

        #endregion
    }
}
