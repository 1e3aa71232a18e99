/*
 * Parameters for creating a job: contract, asset types, default asset, intervention, comment, GPS
 * position with a distance buffer, photo references or raw photo bytes, and speech and keyword
 * settings. Two Job callbacks run, one before saving and one after the save and recording finish.
 */
using System;
using System.Collections.Generic;
using NormeTix.Models;
using static NormeTix.DatabaseValue;

namespace NormeTix.Services
{
    public interface ICreateJobParameters
    {
        int? ContractId { get; set; }
        List<int> AssetTypeIds { get; set; }
        int? DefaultAssetId { get; set; }
        int? InterventionId { get; set; }
        string Comment { get; set; }
        decimal? GpsLat { get; set; }
        decimal? GpsLong { get; set; }
        int? DistanceBuffer { get; set; }
        int? PhotoId { get; set; }
        string PhotoUniqueId { get; set; }
        List<byte[]> PhotoBytes { get; set; }
        bool CanSpeechToText { get; set; }
        CoPilotKeywordDetectionMode KeywordDetectionMode { get; set; }
        bool ShowResultToast { get; set; }
        Action<Job> PreSave { get; set; }
        Action<Job> AfterJobSavedAndRecordingFinished { get; set; }
    }
}
