/*
 * Payload-free MvvmCross messenger message; subscribers receive only the sender.
 */
using MvvmCross.Plugin.Messenger;

namespace NormeTix.LocalModels
{
    public class AutoPilotUploadedMessage : MvxMessage
    {
        public AutoPilotUploadedMessage(object sender)
            : base(sender) { }
    }
}
