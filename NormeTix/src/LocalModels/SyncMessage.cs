/*
 * Messenger message for synchronisation events. SyncMessageType names the event, and each details
 * property carries the data for one kind: step progress, sub-step progress, a downloaded table
 * with its item count, an alert, a downloaded record, or an uploaded record. Finished has no
 * details property of its own. The message does not tie the properties to the type, so subscribers
 * read the one matching SyncMessageType.
 */
using NormeTix.Models;
using MvvmCross.Plugin.Messenger;

namespace NormeTix.LocalModels
{
    public class SyncMessage : MvxMessage
    {
        public SyncMessage(object sender) : base(sender)
        {
        }

        public MessageType SyncMessageType { get; set; }

        public SyncMessageTableDownloaded TableDownloadedDetails { get; set; }

        public SyncMessageProgress ProgressDetails { get; set; }

        public SyncMessageSubProgress SubProgressDetails { get; set; }

        public SyncAlert AlertDetails { get; set; }

        public SyncRecordDownload RecordDownloadDetails { get; set; }

        public SyncRecordUpload RecordUploadDetails { get; set; }

        public class SyncMessageProgress
        {
            /// <summary>
            /// Overall progress as CurrentStep of TotalSteps, with IncludesUpload flagging whether
            /// the run includes uploading.
            /// </summary>
            public int CurrentStep { get; set; }

            public int TotalSteps { get; set; }
            
            public bool IncludesUpload { get; set; }
        }

        public class SyncMessageSubProgress
        {
            /// <summary>
            /// Both counts are nullable, so a sub-step can report only a Description.
            /// </summary>
            public int? CurrentStep { get; set; }

            public int? TotalSteps { get; set; }

            public string Description { get; set; }
        }

        public class SyncMessageTableDownloaded
        {
            public string Table { get; set; }

            public int ItemCount { get; set; }
        }

        public class SyncAlert
        {
            /// <summary>
            /// Error tells a failure alert apart from an informational one, and HumanMessage holds
            /// its readable text.
            /// </summary>
            public bool Error { get; set; }

            public string HumanMessage { get; set; }
        }

        public class SyncRecordDownload
        {
            public ITable Item { get; set; }
        }

        /// <summary>
        /// OriginalId and NewId let subscribers map the record's id before upload to the id it has
        /// afterwards.
        /// </summary>
        public class SyncRecordUpload
        {
            public ITable Item { get; set; }
            public int OriginalId { get; set; }
            public int NewId { get; set; }
        }

        public enum MessageType
        {
            Progress,
            SubProgress,
            RecordDownloaded,
            RecordUploaded,
            TableDownloaded,
            Finished,
            Alert
        }
    }
}
