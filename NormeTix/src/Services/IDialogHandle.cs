/*
 * Handle for an open dialog; Close dismisses it.
 */
namespace NormeTix.Services
{
  public interface IDialogHandle
  {
    void Close();
  }
}
