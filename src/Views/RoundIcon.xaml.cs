/*
 * Defines four dependency properties on the icon control: an untyped Status, a width and height
 * that both default to 22, and a corner radius that defaults to 90 on every corner. None of them
 * has a change callback, so the code-behind never acts on their values itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelvaZo.Views
{
    /// <summary>
    /// Interaction logic for RoundIcon.xaml
    /// </summary>
    public partial class RoundIcon : UserControl
    {
        /// <summary>
        /// Typed as object so that a value of any type can be assigned. It defaults to null.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register(nameof(Status), typeof(object), typeof(RoundIcon), new UIPropertyMetadata(null));

        public static readonly DependencyProperty IconWidthProperty =
            DependencyProperty.Register(nameof(IconWidth), typeof(double), typeof(RoundIcon), new UIPropertyMetadata(22.0));

        public static readonly DependencyProperty IconHeightProperty =
            DependencyProperty.Register(nameof(IconHeight), typeof(double), typeof(RoundIcon), new UIPropertyMetadata(22.0));

        /// <summary>
        /// A radius of 90 on every corner is far more than half of the default 22 size.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(RoundIcon), new FrameworkPropertyMetadata(new CornerRadius(90.0)));

        public object Status
        {
            get { return GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        public double IconWidth
        {
            get { return (double)GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }

        public double IconHeight
        {
            get { return (double)GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public RoundIcon()
        {
            InitializeComponent();
        }
    }
}
