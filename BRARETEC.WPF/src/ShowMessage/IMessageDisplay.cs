/*
 * Abstracts showing plain, warning and error messages to the user.
 */
namespace BRARETEC.WPF.ShowMessage
{
  public interface IMessageDisplay
  {
    void ShowMessage(string message);
    void ShowWarning(string message);
    void ShowError(string message);
  }
}
