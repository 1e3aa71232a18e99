/*
 * Exposes the app name, version, build, store link and platform, with a version refresh and an
 * asynchronous small-device check.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using Plugin.Permissions.Abstractions;

namespace NormeTix.Services
{
  public interface IAppInfoService
  {
    string Name { get; }
    string Version { get; }
    string Build { get; }
    string AppStoreUrl { get; }
    Platform Platform { get; }

    void RefreshVersion();
    Task<bool> IsSmallDevice();
  }
}
