/*
 * Signature for handlers that take the sender and a PaginationInfoRoutedEventArgs.
 */
namespace DisplayBoard.UiElements
{
  public delegate void PaginationInfoRoutedEventHandler(object sender, PaginationInfoRoutedEventArgs e);
}
