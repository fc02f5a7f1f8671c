/*
 * Defines the two layout source modes, Folder and Package. The visibility converter parses its
 * parameter into this enum by member name.
 */
using System.Windows;
using System.Windows.Threading;
using DisplayBoard.Communication;
using BRARETEC.Logging;
using DisplayBoardServer.Pages;
using DisplayBoard.Core;
using DisplayBoardServer.Render.LayoutCache;
using DisplayBoardServer.Render.LayoutPackages;
using System.Windows.Controls;

namespace DisplayBoardServer;

public enum LayoutSourceMode
{
    Folder,
    Package
}
