/*
 * User session contract: switching users, unregistering or registering a device, logging out, and
 * recording ids for the switch list.
 */
using System;
using System.Threading.Tasks;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.ViewModels;
using MvvmCross.ViewModels;

namespace NormeTix.Services
{
    public interface IUserLoginService
    {
        /// <summary>
        /// Takes a plain password with optional tokens; progress goes to progressAction, and
        /// uploadFirst defaults to true.
        /// </summary>
        Task<SwitchAppUserResult> SwitchAppUser(
            string userName, 
            string password, 
            string refreshToken = null, 
            string accessToken = null,
            string emailHidden = null,
            string tokenScheme = null,
            Action<SwitchAppProgress> progressAction = null,
            bool uploadFirst = true, 
            SynchronisationCredentials credentials = null);

        Task<bool> UnregisterThisDevice(string userName);
        /// <summary>
        /// navigateToLogin defaults to true; the wait function is async and returns a bool.
        /// </summary>
        Task LogoutUser(
            Func<Task<bool>> waitUntilNotTopmost, 
            HomeViewModel homeViewModel,
            MvxViewModel currentViewModel,
            bool navigateToLogin = true);

        void AddSystemUserIdToSwitchUserList(int systemUserId);

        /// <summary>
        /// Takes a passwordHash and the current SystemUser, unlike the plain password that
        /// SwitchAppUser takes.
        /// </summary>
        Task<SwitchAppUserResult> RegisterDevice(
            string userName, 
            string passwordHash, 
            SystemUser currentUser, 
            string refreshToken = null, 
            string accessToken = null,
            string tokenScheme = null);
    }
}
