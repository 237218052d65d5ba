/*
 * Code-behind of the application's main window; it only loads its XAML.
 */
using System.Windows;

namespace PelvaZo.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
