/*
 * Messenger message asking a subscriber to change an inspection's status. The inspection can be
 * named by unique or numeric ID, with an optional async callback and a prompt flag for the handler
 * to use.
 */
using MvvmCross.Plugin.Messenger;
using System;
using NormeTix;
using System.Threading.Tasks;

namespace NormeTix.LocalModels
{
    public class ChangingStatusMessage : MvxMessage
    {
        public ChangingStatusMessage(object sender)
            : base(sender) { }
        public string InspectionUniqueIDToStart { get; set; }
        public int? InspectionIDToStart { get; set; }
        public DatabaseValue.InspectionStatus? InspectionStatusToChange { get; set; }
        public Func<Task> AfterStatusChange { get; set; }
        public bool PromptToStart { get; set; }
    }
}
