namespace NormeTix.ViewModels
{
    /// <summary>
    /// What the personal-details screen asks for.
    /// </summary>
    public enum ManageMyInformationViewModelPasswordMode
    {
        ChangePassword,
        ChangePasswordOnLogin,
        ChangeUsername,
        ConfirmWithServer
    }
}
