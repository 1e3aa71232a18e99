/*
 * Routes crash-report context to Firebase Crashlytics. Environment, user id and device id are
 * written as custom keys as soon as they are set. Recorded actions go to the base class together
 * with a callback, and each key-value pair it hands back is stored as a Crashlytics custom key.
 * Log lines go to the Crashlytics log. Explicit interface members forward the action count, the
 * verbose keywords and keyword parsing to the base class's members.
 */
using System;
using System.Collections.Generic;
using NormeTix.Services;
using Firebase.Crashlytics;

namespace NormeTix.Droid.Services
{
    public class CrashReportingService : CrashReportingServiceCore, ICrashReportingService
    {
        public override string Environment
        {
            set
            {
                FirebaseCrashlytics.Instance.SetCustomKey(CrashReportingKey.Environment, value);
            }
        }

        public override int UserId
        {
            set
            {
                FirebaseCrashlytics.Instance.SetCustomKey(CrashReportingKey.UserId, value);
            }
        }

        public override string DeviceId
        {
            set
            {
                FirebaseCrashlytics.Instance.SetCustomKey(CrashReportingKey.DeviceId, value);
            }
        }

        int ICrashReportingService.NumberOfActionsToRecord
        {
            get => NumberOfActionsToRecord;
            set => NumberOfActionsToRecord = value;
        }

        List<string> ICrashReportingService.VerboseKeywords
        {
            get => VerboseKeywords;
            set => VerboseKeywords = value;
        }

        void ICrashReportingService.SetVerboseKeywords(string keywords)
        {
            SetVerboseKeywords(keywords);
        }

        public void RecordAction(string action, string keyword = null)
        {
            // The base overload receives the writer callback, so whatever keys and values it
            // produces for this action land in Crashlytics.
            RecordAction((key, value) =>
            {
                FirebaseCrashlytics.Instance.SetCustomKey(key, value);
            }, action, keyword);
        }

        public void RecordAction(string action, List<string> keywords)
        {
            RecordAction((key, value) =>
            {
                FirebaseCrashlytics.Instance.SetCustomKey(key, value);
            }, action, keywords);
        }

        public override void AddLog(string log)
        {
            FirebaseCrashlytics.Instance.Log(log);
        }
    }
}
