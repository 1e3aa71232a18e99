/*
 * Keeps a fixed-size ring of recent action strings and pushes each one to a caller-supplied
 * key/value setter, subject to a verbose-keyword filter. The public RecordAction overloads decide
 * whether an action passes the filter and then delegate to the private overload. Under a lock,
 * that overload advances the ring index, writes the slot and calls the setter with a slot-numbered
 * key and timestamped text. SetVerboseKeywords replaces the filter list. Each method catches its
 * own exceptions and reports them through the log service resolved from the container rather than
 * throwing. A derived class supplies environment, user, device and the log sink.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeTix.Extensions;
using MvvmCross;

namespace NormeTix.Services
{
    public abstract class CrashReportingServiceCore
    {
        /// <summary>
        /// Guards _lastFewActions and _lastActionIndex together so concurrent callers each get a
        /// distinct slot.
        /// </summary>
        private readonly object _lastFewActionsLocker = new object();

        private readonly List<string> _lastFewActions = new List<string>();
        /// <summary>
        /// Starts at -1 so the first increment writes slot 0.
        /// </summary>
        private int _lastActionIndex = -1;

        /// <summary>
        /// Ring capacity: the index wraps to 0 when it reaches this value.
        /// </summary>
        public int NumberOfActionsToRecord { get; set; } = 10;
        public List<string> VerboseKeywords { get; set; } = new List<string>();

        public abstract string Environment { set; }
        public abstract int UserId { set; }
        public abstract string DeviceId { set; }

        public abstract void AddLog(string log);

        public void SetVerboseKeywords(string keywords)
        {
            try
            {
                if (keywords == null)
                {
                    // Null is treated as empty so Split cannot throw, leaving the list with a
                    // single empty-string entry.
                    keywords = "";
                }

                // Splits on space, semicolon or comma, so adjacent separators produce empty
                // entries; for example, "sync, ui" gives "sync", "" and "ui".
                VerboseKeywords = keywords.Split(' ', ';', ',').ToList();
            }
            catch (Exception ex)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                Mvx.IoCProvider
                   .Resolve<ILogService>()
                   .AddServerAndLocalLog(
                       LogLevel.Critical,
                       "Crash reporting",
                       "Unable to set keywords, " + keywords,
                       ex,
                       fullSyncService.LastUsedHost,
                       true);
            }
        }

        public void RecordAction(Action<string, string> setter, string action, string keyword = null)
        {
            try
            {
                if (keyword != null)
                {
                    // The action is skipped only when VerboseKeywords is non-null and lacks the
                    // keyword. A null list yields null, not false, so the action is recorded, and
                    // a null keyword always records.
                    if (VerboseKeywords?.Contains(keyword) == false)
                    {
                        return;
                    }
                }

                RecordAction(setter, action);
            }
            catch (Exception ex)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                Mvx.IoCProvider
                   .Resolve<ILogService>()
                   .AddServerAndLocalLog(
                       LogLevel.Critical,
                       "Crash reporting",
                       "Unable to record crash reporting action, " + action + ", " + keyword,
                       ex,
                       fullSyncService.LastUsedHost,
                       true);
            }
        }

        public void RecordAction(Action<string, string> setter, string action, List<string> keywords)
        {
            try
            {
                // A null or empty keyword list records the action unconditionally.
                if (!keywords.IsNullOrEmpty())
                {
                    // Records when any verbose keyword appears in keywords; a null VerboseKeywords
                    // again yields null and the action is recorded.
                    if (VerboseKeywords?.Any(vkw => keywords.Contains(vkw)) == false)
                    {
                        return;
                    }
                }

                RecordAction(setter, action);
            }
            catch (Exception ex)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                Mvx.IoCProvider
                   .Resolve<ILogService>()
                   .AddServerAndLocalLog(
                       LogLevel.Critical,
                       "Crash reporting",
                       "Unable to record crash reporting action, " + action + ", " + string.Join(", ", keywords ?? new List<string>()),
                       ex,
                       fullSyncService.LastUsedHost,
                       true);
            }
        }

        private void RecordAction(Action<string, string> setter, string action)
        {
            try
            {
                lock (_lastFewActionsLocker)
                {
                    // With capacity 10, index 9 increments to 10 and wraps to 0, so the oldest
                    // action is overwritten.
                    _lastActionIndex++;
                    if (_lastActionIndex >= NumberOfActionsToRecord)
                    {
                        _lastActionIndex = 0;
                    }

                    // Slots are appended while the ring is filling and overwritten after the first
                    // wrap.
                    if (_lastActionIndex < _lastFewActions.Count)
                    {
                        _lastFewActions[_lastActionIndex] = action;
                    }
                    else
                    {
                        _lastFewActions.Add(action);
                    }

                    // The key is LastFewActions plus the index padded to four digits (index 3
                    // gives "0003"), so each slot keeps a stable key and the setter replaces its
                    // previous value. The value is prefixed with the local time.
                    setter(
                        CrashReportingKey.LastFewActions + _lastActionIndex.ToString("0000"),
                        DateTime.Now.ToString(Constants.DefaultShortDateFormat + " HH:mm:ss") + " " + _lastFewActions[_lastActionIndex]);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged rather than rethrown, so recording an action never raises an
                // exception to the caller.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                Mvx.IoCProvider
                   .Resolve<ILogService>()
                   .AddServerAndLocalLog(
                       LogLevel.Critical,
                       "Crash reporting",
                       "Unable to record crash reporting action, " + action,
                       ex,
                       fullSyncService.LastUsedHost,
                       true);
            }
        }
    }
}
