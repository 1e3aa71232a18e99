/*
 * Messenger message reporting a new notification count. NotificationCountUpdated is its only type,
 * and the count may be null.
 */
using MvvmCross.Plugin.Messenger;

namespace NormeTix.LocalModels
{
    public class NotificationMessage : MvxMessage
    {
        public NotificationMessage(object sender) : base(sender)
        {
        }

        public MessageType NotificationMessageType { get; set; }

        public int? NotificationCount { get; set; }

        public enum MessageType
        {
            NotificationCountUpdated
        }
    }
}
