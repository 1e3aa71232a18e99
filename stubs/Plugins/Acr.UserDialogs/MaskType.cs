// Stand-in for Acr.UserDialogs: how a loading dialog covers the screen.
namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black
    }
}
