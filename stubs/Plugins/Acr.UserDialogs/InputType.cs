// Stand-in for Acr.UserDialogs: the kind of text a prompt takes.
namespace Acr.UserDialogs
{
    public enum InputType
    {
        Default,
        Email
    }
}
