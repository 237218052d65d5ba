/*
 * Pairs a Windows Forms dialog outcome with the chosen file name.
 */
using System.Windows.Forms;

namespace PelvaZo.Services
{
    public class FileDialogResult
    {
        public DialogResult DialogResult { get; set; }
        public string FileName { get; set; }
    }
}
