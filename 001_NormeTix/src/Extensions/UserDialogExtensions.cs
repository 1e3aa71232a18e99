using System;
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
                return dialogs.Loading(title, onCancel: onCanceled, cancelText: cancelTitle, maskType: maskType ?? (noUserInteraction || showBackground ? MaskType.Black : (MaskType?)null));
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
    }
}
