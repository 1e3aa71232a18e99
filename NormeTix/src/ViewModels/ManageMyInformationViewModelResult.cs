using NormeTix.Models;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    using NormeTix.Data.Repository;

    using MvvmCross.Navigation;

    /// <summary>
    /// Class ManageMyInformationViewModelResult.
    /// </summary>
    public class ManageMyInformationViewModelResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ManageMyInformationViewModelResult" /> is success.
        /// </summary>
        /// <value><c>true</c> if success; otherwise, <c>false</c>.</value>
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets the current password.
        /// </summary>
        /// <value>The current password.</value>
        public string CurrentPassword { get; set; }

        /// <summary>
        /// Gets or sets the new password.
        /// </summary>
        /// <value>The new password.</value>
        public string NewPassword { get; set; }
    }
}
