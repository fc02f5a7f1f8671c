/*
 * Names two placements, Top and Left, for positioning an image.
 */
using System.Windows;
using System.Windows.Controls;

namespace BRARETEC.WPF.Controls
{
  public enum ImagePosition { Top, Left }
}
