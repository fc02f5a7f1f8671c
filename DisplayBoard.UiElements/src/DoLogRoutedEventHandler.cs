/*
 * Signature for handlers that take the sender and a DoLogRoutedEventArgs.
 */
namespace DisplayBoard.UiElements
{
  public delegate void DoLogRoutedEventHandler(object sender, DoLogRoutedEventArgs e);
}
