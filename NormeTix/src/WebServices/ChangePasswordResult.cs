/*
 * A numeric result code and message for the outcome of a password change.
 */
namespace NormeTix.WebServices
{
    public class ChangePasswordResult
    {
        public int ResultCode { get; set; }
        public string ResultMessage { get; set; }

        public ChangePasswordResult()
        {
        }
    }
}
