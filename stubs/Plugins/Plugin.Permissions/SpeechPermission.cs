// Stand-in for Plugin.Permissions: the speech permission.
namespace Plugin.Permissions
{
    public class SpeechPermission : BasePermission
    {
    }
}
