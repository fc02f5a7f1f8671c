/*
 * Abstracts a yes/no prompt so callers get a boolean answer.
 */
namespace BRARETEC.WPF.ShowDialogMessage
{
  public interface IDialogMessageDisplay
  {
    bool ShowYesNo(string message, string title = null);
  }
}
