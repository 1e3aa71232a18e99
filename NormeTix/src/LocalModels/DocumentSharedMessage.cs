/*
 * Messenger message carrying the path of a shared document in SourcePath.
 */
using MvvmCross.Plugin.Messenger;

namespace NormeTix.LocalModels
{
    public class DocumentSharedMessage : MvxMessage
    {
        public DocumentSharedMessage(object sender) : base(sender) { }
        public string SourcePath { get; set; }
    }
}
