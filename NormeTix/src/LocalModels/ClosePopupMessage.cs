/*
 * Payload-free MvvmCross messenger message carrying only its sender.
 */
using MvvmCross.Plugin.Messenger;

namespace NormeTix.LocalModels
{
    public class ClosePopupMessage : MvxMessage
    {
        public ClosePopupMessage(object sender)
            : base(sender) { }
    }
}
