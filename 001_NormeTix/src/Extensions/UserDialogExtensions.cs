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
        /// Shows a loading dialog that hides when disposed. If the dialog can't be shown, the work
        /// goes on without it and null is returned, so callers dispose it with ?. or using.
        /// </summary>
        public static IProgressDialog LoadingWithCatch(this IUserDialogs dialogs, string title = null, string cancelTitle = null, Action onCanceled = null,
            bool noUserInteraction = true, MaskType? maskType = null, bool showBackground = false)
        {
            try
            {
                return dialogs.Loading(title, onCancel: onCanceled, cancelText: cancelTitle, maskType: maskType ?? (noUserInteraction || showBackground ? MaskType.Black : MaskType.None));
            }
            catch (Exception)
            {
                return null;
            }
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

        public static void ClearLoadingStack(this IUserDialogs dialogs)
        {
            dialogs.HideLoading();
        }

        public static void StandardToast(this IUserDialogs dialogs, string message, TimeSpan? duration = null)
        {
            dialogs.Toast(new ToastConfig(message) { Duration = duration ?? TimeSpan.FromSeconds(3) });
        }
    }
}
