/*
 * Shared flag object: Cancel sets Cancelled, and callers set CancelCompleted and the untyped Tag
 * themselves.
 */
namespace NormeTix
{
    public class TaskCancel
    {
        public bool Cancelled { get; set; } = false;
        public void Cancel()
        {
            Cancelled = true;
        }

        public object Tag { get; set; } = null;

        public bool CancelCompleted { get; set; }


    }
}
