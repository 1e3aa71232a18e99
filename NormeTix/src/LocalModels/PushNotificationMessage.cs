/*
 * Messenger message telling subscribers whether a push notification alert is being shown.
 */
using MvvmCross.Plugin.Messenger;

namespace NormeTix.LocalModels
{
    public class PushNotificationMessage : MvxMessage
    {
        public PushNotificationMessage(object sender) : base(sender)
        {
        }

        public bool AlertShowing { get; set; }
    }
}
