// Stand-in for Acr.UserDialogs: the answer to a text prompt.
namespace Acr.UserDialogs
{
    public class PromptResult : AbstractStandardDialogResult<string>
    {
        public PromptResult(bool ok, string text) : base(ok, text)
        {
        }

        public string Text => Value;
    }
}
