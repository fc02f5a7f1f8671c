/*
 * Signature for handlers that take the sender and a FinishedRoutedEventArgs.
 */
namespace DisplayBoard.UiElements
{
  public delegate void FinishedRoutedEventHandler(object sender, FinishedRoutedEventArgs e);
}
