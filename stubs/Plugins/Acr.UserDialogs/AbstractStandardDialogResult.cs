// Stand-in for Acr.UserDialogs: the answer to a prompt, and whether it was given.
namespace Acr.UserDialogs
{
    public abstract class AbstractStandardDialogResult<T>
    {
        protected AbstractStandardDialogResult(bool ok, T value)
        {
            Ok = ok;
            Value = value;
        }

        public bool Ok { get; }
        public T Value { get; }
    }
}
