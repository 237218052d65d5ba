using System.Windows.Media;

namespace PelvaZo.Core.Models
{
    /// <summary>
    /// A running application offered in a process picker.
    /// </summary>
    public class ProcessDetailsWithIcon
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public ImageSource Icon { get; set; }
    }
}
