/*
 * Shows a progress dialog and returns a handle for closing it.
 */
using Acr.UserDialogs;

namespace NormeTix.Services
{
  public interface IDialogService
  {
    IDialogHandle ShowProgress(string title, string message);
  }
}
