/*
 * Window for Prism's dialog service; Result holds the result of the dialog shown in it.
 */
using System.Windows;
using Prism.Services.Dialogs;

namespace PelvaZo.Dialogs
{
    public partial class DialogWindow : Window, IDialogWindow
    {
        public DialogWindow()
        {
            InitializeComponent();
        }

        public IDialogResult Result { get; set; }
    }
}
