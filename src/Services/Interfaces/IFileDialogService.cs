namespace PelvaZo.Services.Interfaces
{
    public interface IFileDialogService
    {
        FileDialogResult OpenFileDialog(string title, string filter, string initialDirectory);
        Task SaveFileAsync(string filePath, string content);
    }
}
