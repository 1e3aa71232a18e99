/*
 * Messenger message that carries a DatabaseModificationStatus, which is set after construction
 * from the sender.
 */
using MvvmCross.Plugin.Messenger;

namespace NormeTix.ViewModels
{
    public class DatabaseModificationMessage : MvxMessage
    {
        public DatabaseModificationMessage(object sender) : base(sender)
        {

        }

        public DatabaseModificationStatus Status { get; set; }
    }
}
