/*
 * Messenger message for quick-job events. Message names the event, and the matching details
 * property carries its data: a recording duration, a stop success flag, or the saved or updated
 * Job. The details properties are independent, and the message neither fills them nor checks them
 * against Message, so subscribers must read the one that fits.
 */
using NormeTix.Models;
using MvvmCross.Plugin.Messenger;

namespace NormeTix.LocalModels
{
    public class QuickJobMessage : MvxMessage
    {
        public QuickJobMessage(object sender) : base(sender)
        {
        }

        public MessageType Message { get; set; }

        public VoiceRecordingStart VoiceRecordingStartDetails { get; set; }

        public VoiceRecordingStop VoiceRecordingStopDetails { get; set; }

        public JobSaved JobSavedDetails { get; set; }

        public JobUpdated JobUpdatedDetails { get; set; }
    
        public class VoiceRecordingStart
        {
            public int RecordingDuration { get; set; }
        }

        public class VoiceRecordingStop
        {
            public bool Success { get; set; }
        }
    
        public class JobSaved
        {
            public Job Job { get; set; }
        }
    
        public class JobUpdated
        {
            public Job Job { get; set; }
        }

        public enum MessageType
        {
            VoiceRecordingStart,
            VoiceRecordingStop,
            JobSaved,
            JobUpdated
        }
    }
}
