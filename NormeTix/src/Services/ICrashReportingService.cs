/*
 * Records actions, optionally tagged with one or more keywords, and free logs for crash reporting.
 * Environment, user id and device id are write-only.
 */
using System.Collections.Generic;

namespace NormeTix.Services
{
    public interface ICrashReportingService
    {
        int NumberOfActionsToRecord { get; set; }
        List<string> VerboseKeywords { get; set; }
        string Environment { set; }
        int UserId { set; }
        string DeviceId { set; }
        void SetVerboseKeywords(string keywords);
        void RecordAction(string action, string keyword = null);
        void RecordAction(string action, List<string> keyword);
        void AddLog(string log);
    }
}
