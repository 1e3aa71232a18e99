using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace NormeTix.Extensions
{
    public static class UserDialogExtensions
    {
        /// <summary>
        /// The loading dialog, or null when the device cannot show one, so a dialog never stops
        /// the work it covers.
        /// </summary>
        public static IProgressDialog LoadingWithCatch(this IUserDialogs userDialogs, string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            try
            {
                return userDialogs.Loading(title, onCancel, cancelText, show, maskType);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void ClearLoadingStack(this IUserDialogs dialogs)
        {
            dialogs.HideLoading();
        }

        public static void StandardToast(this IUserDialogs dialogs, string message, TimeSpan? duration = null)
        {
            dialogs.Toast(new ToastConfig(message) { Duration = duration ?? TimeSpan.FromSeconds(3) });
        }

        /// <summary>
        /// An action sheet of objects, each shown as its ToString; gives back the object chosen, or
        /// cancel when none is.
        /// </summary>
        public static async Task<T> ActionSheetAsync<T>(this IUserDialogs userDialogs, string title, T cancel, T destructive = null, CancellationToken? cancelToken = null, params T[] actions) where T : class
        {
            var chosen = await userDialogs.ActionSheetAsync(title, cancel?.ToString(), destructive?.ToString(), cancelToken, actions.Select(action => action.ToString()).ToArray());
            if (destructive != null && chosen == destructive.ToString())
                return destructive;

            return actions.FirstOrDefault(action => action.ToString() == chosen) ?? cancel;
        }
    }
}
