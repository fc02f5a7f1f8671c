/*
 * Abstracts presenting a settings object, with an optional title.
 */
namespace BRARETEC.WPF.ShowSettings
{
  public interface ISettingsDisplay
  {
    void ShowSettings(object settings, string title = null);
  }
}
