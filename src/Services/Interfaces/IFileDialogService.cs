namespace PelvaZo.Services.Interfaces
{
    public interface IFileDialogService
    {
        FileDialogResult OpenFileDialog(string title, string filter, string initialDirectory);
        /// <summary>Asks where to save a file, offering fileName.</summary>
        FileDialogResult SaveFileDialog(string fileName, string filter);
        Task SaveFileAsync(string filePath, string content);
    }
}
