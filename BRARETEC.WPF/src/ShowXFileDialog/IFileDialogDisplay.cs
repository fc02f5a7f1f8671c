/*
 * Abstracts open and save file dialogs, each taking offered file types, a default type, file name
 * and starting folder, and returning a FileDialogResult.
 */
using System.Collections.Generic;

namespace BRARETEC.WPF.ShowXFileDialog
{
  public interface IFileDialogDisplay
  {
    FileDialogResult ShowOpenFileDialog(IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName, string initialDirectory);
    FileDialogResult ShowSaveFileDialog(IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName, string initialDirectory);
  }
}
