// Stand-in for Acr.UserDialogs: its shared instance.
namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ConsoleUserDialogs();
    }
}
