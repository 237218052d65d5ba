/*
 * Wraps the Windows Forms open and save dialogs and returns the button the user pressed together
 * with the chosen path. Each dialog is created, shown modally and disposed within one call, and
 * writing the file is left to a separate SaveFileAsync call.
 */
using System.IO;
using WinForms = System.Windows.Forms;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>The Windows open and save dialogs, and writing a text file.</summary>
    public class FileDialogService : IFileDialogService
    {
        public FileDialogResult OpenFileDialog(string title, string filter, string initialDirectory)
        {
            using var dialog = new WinForms.OpenFileDialog { Title = title, Filter = filter, InitialDirectory = initialDirectory ?? string.Empty };
            return new FileDialogResult { DialogResult = dialog.ShowDialog(), FileName = dialog.FileName };
        }

        public FileDialogResult SaveFileDialog(string fileName, string filter)
        {
            // AddExtension makes the dialog append the selected filter's extension when the user
            // types a name without one, such as .txt for the report filter.
            using var dialog = new WinForms.SaveFileDialog { FileName = fileName, Filter = filter, AddExtension = true };
            return new FileDialogResult { DialogResult = dialog.ShowDialog(), FileName = dialog.FileName };
        }

        public Task SaveFileAsync(string filePath, string content) => File.WriteAllTextAsync(filePath, content);
    }
}
