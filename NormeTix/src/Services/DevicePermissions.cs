/*
 * Holds the permissions implementation, created from CrossPermissions.Current on first read unless
 * one was set.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace NormeTix.Services {
	public static class DevicePermissions {
		private static IPermissions _permissions;
		public static IPermissions Instance 
		{
			get => _permissions ?? (_permissions = CrossPermissions.Current);
			set => _permissions = value;
		}
	}
}
