/*
 * Draws a circular progress ring and countdown. ProgressValue moves the end point of an arc
 * segment around a circle of radius 15 centered at 16,16. SecondsValue writes the remaining time
 * as text and recolors the ring, the arc and the text from application-level brushes, depending on
 * how much time is left. Both properties act only through their change callbacks, so nothing is
 * redrawn until a binding or setter gives them a new value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelvaZo.Views
{
    /// <summary>
    /// Interaction logic for CircleProgressAnimation.xaml
    /// </summary>
    public partial class CircleProgressAnimation : UserControl
    {
        /// <summary>
        /// Treated as a percentage from 0 to 100. The change callback does not run for the default,
        /// so the arc keeps its markup geometry until the first new value arrives.
        /// </summary>
        public static readonly DependencyProperty ProgressValueProperty = DependencyProperty.Register(
            nameof(ProgressValue),
            typeof(double),
            typeof(CircleProgressAnimation),
            new PropertyMetadata(0.0, OnProgressValueChanged)
        );

        /// <summary>
        /// Only TimeSpan values have any effect, because the callback ignores values of any other
        /// type, including this double default.
        /// </summary>
        public static readonly DependencyProperty SecondsValueProperty = DependencyProperty.Register(
            nameof(SecondsValue),
            typeof(object),
            typeof(CircleProgressAnimation),
            new PropertyMetadata(0.0, OnSecondsValueChanged)
        );

        public double ProgressValue
        {
            get => (double)GetValue(ProgressValueProperty);
            set => SetValue(ProgressValueProperty, value);
        }

        /// <summary>
        /// An object like its property, so a bound TimeSpan can be read and set here.
        /// </summary>
        public object SecondsValue
        {
            get => GetValue(SecondsValueProperty);
            set => SetValue(SecondsValueProperty, value);
        }

        private static void OnProgressValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            CircleProgressAnimation cpa = dependencyObject as CircleProgressAnimation;

            if (cpa != null)
            {
                // The end point is computed in the same coordinates as the arc segment, so these
                // values set the circle's center and radius.
                double arcRadius = 15;
                double arcCenterX = 16;
                double arcCenterY = 16;
                cpa.ArcSeg.Size = new Size(arcRadius, arcRadius);

                // angle / 360 = percentage / 100, -> angle = percentage / 100 * 360
                // then subtracted from 90 so that the arc begins at the top; 100 stops just short
                // of the start point, since an arc that ends where it starts draws nothing
                double arcAngleDegrees = (90 - (Math.Min((double)e.NewValue, 99.99) / 100 * 360));
                // Math.Cos and Math.Sin take radians.
                double arcAngle = arcAngleDegrees * Math.PI / 180;

                // Y is subtracted because screen Y grows downward, so a positive sine moves the
                // point up. For example, 25% gives 90 - 90 = 0 degrees, and the point is (31, 16).
                double pointX = arcCenterX + (arcRadius * Math.Cos(arcAngle));
                double pointY = arcCenterY - (arcRadius * Math.Sin(arcAngle));

                if (cpa.ArcSeg != null)
                {
                    // A sweep of half the circle or more needs the large-arc flag. 50% gives true
                    // and the point (16, 31). This test uses the unclamped value, so 100 also
                    // gives true.
                    cpa.ArcSeg.IsLargeArc = ((double)e.NewValue / 100) >= 0.5;
                    cpa.ArcSeg.Point = new Point(pointX, pointY);
                }
            }
        }

        private static void OnSecondsValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            CircleProgressAnimation cpa = dependencyObject as CircleProgressAnimation;

            if (cpa != null)
            {
                if(e.NewValue is TimeSpan)
                {
                    TimeSpan timeSpan = (TimeSpan)e.NewValue;
                    // The m specifier is the minutes component only, so 65 seconds shows as 1:05
                    // and any whole hours are not shown.
                    cpa.TextPart.Text = timeSpan.ToString(@"m\:ss");

                    // There are three bands: more than 10 seconds uses the normal colors, exactly
                    // zero changes only the ring, and everything else uses error colors.
                    if (timeSpan.TotalSeconds > 10)
                    {
                        cpa.EllipsePart.Stroke = (Brush)Application.Current.Resources["MB5.Brushes.Brand"];
                        cpa.ArcPath.Stroke = (Brush)Application.Current.Resources["MB5.Brushes.Background.Secondary"];
                        cpa.TextPart.Foreground = (Brush)Application.Current.Resources["MB5.Brushes.Font.Primary.OnPrimaryBackground"];
                    }
                    else if (timeSpan.TotalSeconds == 0)
                    {
                        // Only the ring is recolored here, so the arc and the text keep whatever
                        // brushes they had before.
                        cpa.EllipsePart.Stroke = (Brush)Application.Current.Resources["MB5.Brushes.Background.Secondary"];
                    }
                    else
                    {
                        // This covers values above 0 and up to 10 seconds, and also negative
                        // spans.
                        cpa.EllipsePart.Stroke = (Brush)Application.Current.Resources["MB5.Brushes.Font.Status.Error.OnPrimaryBackground"];
                        cpa.ArcPath.Stroke = (Brush)Application.Current.Resources["MB5.Brushes.Background.Secondary"];
                        cpa.TextPart.Foreground = (Brush)Application.Current.Resources["MB5.Brushes.Font.Status.Error.OnPrimaryBackground"];
                    }
                }
            }
        }

        public CircleProgressAnimation()
        {
            InitializeComponent();
        }
    }
}
