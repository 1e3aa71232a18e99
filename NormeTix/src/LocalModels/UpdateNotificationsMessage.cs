/*
 * Messenger message with no payload, so only its arrival and sender carry meaning.
 */
using MvvmCross.Plugin.Messenger;

namespace NormeTix.LocalModels
{
    public class UpdateNotificationsMessage : MvxMessage
    {
        public UpdateNotificationsMessage(object sender) : base(sender)
        {
        }
    }
}
