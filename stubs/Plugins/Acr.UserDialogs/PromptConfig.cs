// Stand-in for Acr.UserDialogs: what a text prompt asks.
namespace Acr.UserDialogs
{
    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string Text { get; set; }
        public InputType InputType { get; set; }
    }
}
