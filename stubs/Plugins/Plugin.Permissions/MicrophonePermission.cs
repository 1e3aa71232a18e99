// Stand-in for Plugin.Permissions: the microphone permission.
namespace Plugin.Permissions
{
    public class MicrophonePermission : BasePermission
    {
    }
}
