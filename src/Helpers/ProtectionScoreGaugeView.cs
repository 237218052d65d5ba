/*
 * Draws a ring-shaped score gauge as filled Path segments added to the template's root grid. It
 * then places a pointer image, and when unlicensed a lock icon, along the ring with translate
 * transforms. Score points map linearly to angles at 2 degrees per point from 170 degrees, so
 * scores 0 to 100 span 170 to 370 degrees; screen Y grows downward, so rising angles run clockwise
 * over the top. Applying the template, or changing licensing, radius, thickness or a segment
 * brush, redraws everything through RefreshScale and DrawGauge. A score change only moves the
 * pointer, and a background change only restrokes the existing paths.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using PelvaZo.Core;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using TranslateTransform = System.Windows.Media.TranslateTransform;

namespace PelvaZo.Helpers
{
    [TemplatePart(Name = ROOT_GRID, Type = typeof(Grid))]
    [TemplatePart(Name = PROTECTION_POINTER, Type = typeof(Image))]
    [TemplatePart(Name = LOCK_ICON, Type = typeof(Grid))]
    public class ProtectionScoreGaugeView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Changing it redraws every segment, because the score ranges from UiUtils and the
        /// presence of the locked segment both depend on the licence state.
        /// </summary>
        public static readonly DependencyProperty IsLicensedProperty = DependencyProperty.Register(
            "IsLicensed", typeof(bool), typeof(ProtectionScoreGaugeView), new PropertyMetadata(OnIsLicensedChanged));

        /// <summary>
        /// Defaults to 50. A change only repositions the pointer, and only once the template has
        /// supplied the pointer image.
        /// </summary>
        public static readonly DependencyProperty ScoreProperty = DependencyProperty.Register(
            "Score", typeof(double), typeof(ProtectionScoreGaugeView), new PropertyMetadata(50.0, OnScorePropertyChanged));

        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register(
            "Status", typeof(string), typeof(ProtectionScoreGaugeView));

        /// <summary>
        /// Outer radius of the ring. It is also the centre offset: GetCircumferencePoint places the
        /// circle's centre at (Radius, Radius) in grid coordinates.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register(
            "Radius", typeof(double), typeof(ProtectionScoreGaugeView), new PropertyMetadata(80.0, OnPropertyChanged));

        /// <summary>
        /// Ring width. The inner radius is Radius minus Thickness, so the defaults give 80 - 9 =
        /// 71.
        /// </summary>
        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
            "Thickness", typeof(double), typeof(ProtectionScoreGaugeView), new PropertyMetadata(9.0, OnPropertyChanged));

        /// <summary>
        /// The four segment brushes become Path.Fill. OnPropertyChanged ignores a null new value,
        /// so clearing a brush leaves the old drawing in place.
        /// </summary>
        public static readonly DependencyProperty CriticalColorProperty = DependencyProperty.Register(
            "CriticalColor", typeof(SolidColorBrush), typeof(ProtectionScoreGaugeView), new PropertyMetadata(OnPropertyChanged));

        public static readonly DependencyProperty MediumColorProperty = DependencyProperty.Register(
            "MediumColor", typeof(SolidColorBrush), typeof(ProtectionScoreGaugeView), new PropertyMetadata(OnPropertyChanged));

        public static readonly DependencyProperty StrongColorProperty = DependencyProperty.Register(
            "StrongColor", typeof(SolidColorBrush), typeof(ProtectionScoreGaugeView), new PropertyMetadata(OnPropertyChanged));

        public static readonly DependencyProperty LockedColorProperty = DependencyProperty.Register(
            "LockedColor", typeof(SolidColorBrush), typeof(ProtectionScoreGaugeView), new PropertyMetadata(OnPropertyChanged));

        public static readonly DependencyProperty ScorePointerColorProperty = DependencyProperty.Register(
            "ScorePointerColor", typeof(SolidColorBrush), typeof(ProtectionScoreGaugeView));

        /// <summary>
        /// Used as the outline stroke of every segment. Its change handler restrokes the existing
        /// paths without redrawing them.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register(
            "BackgroundColor", typeof(SolidColorBrush), typeof(ProtectionScoreGaugeView), new PropertyMetadata(OnBackgroundColorChanged));

        /// <summary>
        /// Names of the template parts looked up by GetTemplateChild. The template must contain a
        /// Grid with this name, because DrawSegment adds to it without a null check.
        /// </summary>
        private const string ROOT_GRID = "ProtectionGauge";
        private const string PROTECTION_POINTER = "ProtectionPointer";
        private const string LOCK_ICON = "LockIcon";
        /// <summary>
        /// Expressed in score points, not degrees: 35 points maps to 170 + 2 × 35 = 240 degrees, up
        /// and to the left of the centre.
        /// </summary>
        private const double LOCK_ICON_POSITION_ON_GAUGE = 35;
        /// <summary>
        /// Angles are in degrees in screen coordinates. 170 is just below the left horizontal, and
        /// the end at 170 + 200 = 370 is the same direction as 10 degrees, just below the right
        /// horizontal.
        /// </summary>
        private const double START_ANGLE = 170;
        private const double SWEEP_ANGLE = 200;
        /// <summary>
        /// Used as the degrees-to-radians divisor (180 degrees equals pi radians).
        /// </summary>
        private const double ARC_OF_SEMICIRCLE = 180;
        private const double MAX_VALUE = 100;
        /// <summary>
        /// 100 points × 2 degrees = 200 degrees, which equals SWEEP_ANGLE, so a full score reaches
        /// the end of the ring.
        /// </summary>
        private const double DEGREES_PER_POINT = 2;
        private Grid _rootGrid;
        private Image _protectionPointer;
        private Grid _lockIcon;
        /// <summary>
        /// Kept so that RefreshGaugeBackgroundColor can restroke the segments without redrawing
        /// them.
        /// </summary>
        private Path _protectionStrong;
        private Path _protectionMedium;
        private Path _protectionWeak;
        private Path _protectionLocked;
        /// <summary>
        /// Cached by DrawGauge and read by the segment-drawing methods, which must therefore run
        /// after these fields are set.
        /// </summary>
        private double _outerRadius;
        private double _innerRadius;
        private double _mediumStartAngle;
        private double _mediumEndAngle;
        private double _strongEndAngle;
        private double _endAngle;

        public bool IsLicensed
        {
            get => (bool)GetValue(IsLicensedProperty);
            set => SetValue(IsLicensedProperty, value);
        }

        public double Score
        {
            get => (double)GetValue(ScoreProperty);
            set => SetValue(ScoreProperty, value);
        }

        public string Status
        {
            get => (string)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        public double Thickness
        {
            get => (double)GetValue(ThicknessProperty);
            set => SetValue(ThicknessProperty, value);
        }

        public SolidColorBrush CriticalColor
        {
            get => (SolidColorBrush)GetValue(CriticalColorProperty);
            set => SetValue(CriticalColorProperty, value);
        }

        public SolidColorBrush MediumColor
        {
            get => (SolidColorBrush)GetValue(MediumColorProperty);
            set => SetValue(MediumColorProperty, value);
        }

        public SolidColorBrush StrongColor
        {
            get => (SolidColorBrush)GetValue(StrongColorProperty);
            set => SetValue(StrongColorProperty, value);
        }

        public SolidColorBrush LockedColor
        {
            get => (SolidColorBrush)GetValue(LockedColorProperty);
            set => SetValue(LockedColorProperty, value);
        }

        public SolidColorBrush ScorePointerColor
        {
            get => (SolidColorBrush)GetValue(ScorePointerColorProperty);
            set => SetValue(ScorePointerColorProperty, value);
        }

        public SolidColorBrush BackgroundColor
        {
            get => (SolidColorBrush)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        /// <summary>
        /// Overriding the default style key makes WPF look up a theme style keyed by this type.
        /// That style is expected to supply the template with the named parts.
        /// </summary>
        static ProtectionScoreGaugeView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProtectionScoreGaugeView), new FrameworkPropertyMetadata(typeof(ProtectionScoreGaugeView)));
        }

        /// <summary>
        /// The "as" casts yield null for a missing or mistyped part. The pointer and lock icon
        /// tolerate null, but the root grid does not, because DrawGauge adds paths to it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _rootGrid = GetTemplateChild(ROOT_GRID) as Grid;
            _protectionPointer = GetTemplateChild(PROTECTION_POINTER) as Image;
            _lockIcon = GetTemplateChild(LOCK_ICON) as Grid;

            DrawGauge();
        }

        private static void OnIsLicensedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ProtectionScoreGaugeView gauge)
            {
                gauge.RefreshScale();
            }
        }

        /// <summary>
        /// Before the template is applied the pointer is null and nothing happens here; DrawGauge
        /// positions the pointer later from the current Score.
        /// </summary>
        private static void OnScorePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ProtectionScoreGaugeView gauge && gauge._protectionPointer != null)
            {
                gauge.UpdateProtectionPointerPosition();
            }
        }

        /// <summary>
        /// Shared by Radius, Thickness and the four segment brushes; any accepted change rebuilds
        /// the whole gauge.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ProtectionScoreGaugeView gauge && e.NewValue != null && e.OldValue != e.NewValue)
            {
                gauge.RefreshScale();
            }
        }

        private static void OnBackgroundColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ProtectionScoreGaugeView gauge && e.NewValue != null && e.OldValue != e.NewValue)
            {
                gauge.RefreshGaugeBackgroundColor();
            }
        }

        /// <summary>
        /// Re-fetches the root grid because this can run before the template exists, in which case
        /// GetTemplateChild returns null and nothing is drawn. It removes every Path child,
        /// including any declared in the template, while the pointer image and lock icon grid stay.
        /// It then re-runs OnApplyTemplate to redraw.
        /// </summary>
        private void RefreshScale()
        {
            _rootGrid = GetTemplateChild(ROOT_GRID) as Grid;
            if (_rootGrid != null)
            {
                // Iterates backwards so that removing a child does not shift the indices still to
                // be visited.
                for (int i = _rootGrid.Children.Count - 1; i >= 0; i--)
                {
                    if (_rootGrid.Children[i] is Path)
                    {
                        _rootGrid.Children.Remove(_rootGrid.Children[i]);
                    }
                }

                OnApplyTemplate();
            }
        }

        private void RefreshGaugeBackgroundColor()
        {
            // The segment fields are null until the first draw, so a background change before then
            // is simply held in the property and used by DrawSegment later.
            if (_protectionStrong != null && _protectionMedium != null && _protectionWeak != null)
            {
                _protectionStrong.Stroke = BackgroundColor;
                _protectionMedium.Stroke = BackgroundColor;
                _protectionWeak.Stroke = BackgroundColor;
            }

            if (_protectionLocked != null)
            {
                _protectionLocked.Stroke = BackgroundColor;
            }
        }

        /// <summary>
        /// Returns an absolute point in grid coordinates. For example, with Radius 80, an angle of
        /// 270 degrees and radius 80 gives (80 + 0, 80 − 80) = (80, 0), the top centre.
        /// </summary>
        private Point GetCircumferencePoint(double angle, double radius)
        {
            // Degrees to radians: a semicircle is 180 degrees or pi radians.
            double angleInRadians = (angle * Math.PI) / ARC_OF_SEMICIRCLE;
            return new Point
            {
                X = Radius + radius * Math.Cos(angleInRadians),
                Y = Radius + radius * Math.Sin(angleInRadians)
            };
        }

        private void DrawGauge()
        {
            // Supplies the score boundaries of the weak, medium, strong and locked bands for the
            // current licence state.
            var protectionScoreRanges = UiUtils.GetProtectionScoreRanges(IsLicensed);

            // Each boundary score becomes an angle; for example, a boundary of 40 points gives 170
            // + 2 × 40 = 250 degrees.
            _mediumStartAngle = START_ANGLE + (DEGREES_PER_POINT * protectionScoreRanges.MediumStartValue);
            _mediumEndAngle = START_ANGLE + (DEGREES_PER_POINT * protectionScoreRanges.MediumEndValue);
            _strongEndAngle = START_ANGLE + (DEGREES_PER_POINT * protectionScoreRanges.StrongEndValue);
            _endAngle = START_ANGLE + SWEEP_ANGLE;

            _outerRadius = Radius;
            _innerRadius = Radius - Thickness;

            // Each band starts where the previous one ended, so the three segments tile the ring
            // from START_ANGLE to _strongEndAngle.
            DrawWeakProtectionSegment();
            DrawMediumProtectionSegment();
            DrawStrongProtectionSegment();

            if (!IsLicensed)
            {
                // Drawn after the other bands and with the same ZIndex, so it paints over them
                // from LockedStartValue to the end of the ring.
                DrawLockedProtectionSegment(protectionScoreRanges.LockedStartValue);
                UpdateLockIconPosition();
            }

            // The pointer is placed last, using radii computed in this pass.
            UpdateProtectionPointerPosition();
        }

        private void UpdateProtectionPointerPosition()
        {
            if (_protectionPointer != null)
            {
                _protectionPointer.RenderTransform = GetPositionOnGauge(Score);
            }
        }

        private void UpdateLockIconPosition()
        {
            if (_lockIcon != null)
            {
                _lockIcon.RenderTransform = GetPositionOnGauge(LOCK_ICON_POSITION_ON_GAUGE);
            }
        }

        /// <summary>
        /// Returns an offset from the element's laid-out position, not an absolute point: no Radius
        /// is added, unlike in GetCircumferencePoint. The distance used is the middle of the ring.
        /// For example, Score 50 gives 270 degrees and 80 − 4.5 = 75.5, so the translation is X 0
        /// and Y −75, which is straight up. The casts to int truncate toward zero.
        /// </summary>
        private TranslateTransform GetPositionOnGauge(double relativeValue)
        {
            var angleFromValue = START_ANGLE + (DEGREES_PER_POINT * relativeValue);
            var pointerPositionRadial = Radius - (Thickness / 2);
            double angleInRadians = (angleFromValue * Math.PI) / ARC_OF_SEMICIRCLE;

            return new TranslateTransform
            {
                X = (int)(pointerPositionRadial * Math.Cos(angleInRadians)),
                Y = (int)(pointerPositionRadial * Math.Sin(angleInRadians))
            };
        }

        /// <summary>
        /// Covers the range from START_ANGLE to the medium band's start, filled with CriticalColor.
        /// </summary>
        private void DrawWeakProtectionSegment()
        {
            Point outerArcStartPoint = GetCircumferencePoint(START_ANGLE, _outerRadius);
            Point innerArcStartPoint = GetCircumferencePoint(START_ANGLE, _innerRadius);
            Point innerArcEndPoint = GetCircumferencePoint(_mediumStartAngle, _innerRadius);
            Point outerArcEndPoint = GetCircumferencePoint(_mediumStartAngle, _outerRadius);

            _protectionWeak = DrawSegment(
                outerArcStartPoint,
                innerArcStartPoint,
                innerArcEndPoint,
                outerArcEndPoint,
                SweepDirection.Counterclockwise,
                SweepDirection.Clockwise,
                CriticalColor
            );
        }

        /// <summary>
        /// Covers the range from the medium band's start to its end, filled with MediumColor.
        /// </summary>
        private void DrawMediumProtectionSegment()
        {
            Point outerArcStartPoint = GetCircumferencePoint(_mediumStartAngle, _outerRadius);
            Point innerArcStartPoint = GetCircumferencePoint(_mediumStartAngle, _innerRadius);
            Point innerArcEndPoint = GetCircumferencePoint(_mediumEndAngle, _innerRadius);
            Point outerArcEndPoint = GetCircumferencePoint(_mediumEndAngle, _outerRadius);

            _protectionMedium = DrawSegment(
                outerArcStartPoint,
                innerArcStartPoint,
                innerArcEndPoint,
                outerArcEndPoint,
                SweepDirection.Counterclockwise,
                SweepDirection.Counterclockwise,
                MediumColor
            );
        }

        /// <summary>
        /// Covers the range from the medium band's end to _strongEndAngle, filled with StrongColor.
        /// </summary>
        private void DrawStrongProtectionSegment()
        {
            Point outerArcStartPoint = GetCircumferencePoint(_mediumEndAngle, _outerRadius);
            Point innerArcStartPoint = GetCircumferencePoint(_mediumEndAngle, _innerRadius);
            Point innerArcEndPoint = GetCircumferencePoint(_strongEndAngle, _innerRadius);
            Point outerArcEndPoint = GetCircumferencePoint(_strongEndAngle, _outerRadius);

            _protectionStrong = DrawSegment(
                outerArcStartPoint,
                innerArcStartPoint,
                innerArcEndPoint,
                outerArcEndPoint,
                SweepDirection.Clockwise,
                SweepDirection.Counterclockwise,
                StrongColor
            );
        }

        /// <summary>
        /// Spans from the locked start score to _endAngle, so it always reaches the end of the
        /// ring.
        /// </summary>
        private void DrawLockedProtectionSegment(double lockedStartValue)
        {
            var lockedStartAngle = START_ANGLE + (DEGREES_PER_POINT * lockedStartValue);
            Point outerArcStartPoint = GetCircumferencePoint(lockedStartAngle, _outerRadius);
            Point innerArcStartPoint = GetCircumferencePoint(lockedStartAngle, _innerRadius);
            Point innerArcEndPoint = GetCircumferencePoint(_endAngle, _innerRadius);
            Point outerArcEndPoint = GetCircumferencePoint(_endAngle, _outerRadius);

            _protectionLocked = DrawSegment(
                outerArcStartPoint,
                innerArcStartPoint,
                innerArcEndPoint,
                outerArcEndPoint,
                SweepDirection.Clockwise,
                SweepDirection.Counterclockwise,
                LockedColor
            );
        }

        /// <summary>
        /// Traces one closed band. It starts at p1 (outer start), draws a cap arc to p2 (inner
        /// start), follows the inner arc clockwise to p3 (inner end), draws a cap arc to p4 (outer
        /// end), and returns along the outer arc counterclockwise to p1. IsLargeArc is left false,
        /// so each band must span less than 180 degrees, or the arcs take the shorter way round.
        /// </summary>
        private Path DrawSegment(Point p1, Point p2, Point p3, Point p4, SweepDirection startSweepDirection, SweepDirection endSweepDirection, SolidColorBrush color)
        {
            var segment = new PathSegmentCollection
            {
                new ArcSegment()
                {
                    // A 1×1 radius is smaller than half the Thickness gap between the points. WPF
                    // scales such radii up until the arc reaches its endpoint, which makes each
                    // cap a half circle. The sweep directions passed in decide which way each cap
                    // bulges.
                    Size = new Size(1, 1),
                    Point = p2,
                    SweepDirection = startSweepDirection
                },
                new ArcSegment()
                {
                    Size = new Size(_innerRadius, _innerRadius),
                    Point = p3,
                    SweepDirection = SweepDirection.Clockwise
                },
                new ArcSegment()
                {
                    Size = new Size(1, 1),
                    Point = p4,
                    SweepDirection = endSweepDirection
                },
                new ArcSegment()
                {
                    Size = new Size(_outerRadius, _outerRadius),
                    Point = p1,
                    SweepDirection = SweepDirection.Counterclockwise
                }
            };

            var path = new Path
            {
                StrokeLineJoin = PenLineJoin.Round,
                Fill = color,
                Opacity = 1,
                StrokeThickness = 1,
                Stroke = BackgroundColor,
                Data = new PathGeometry
                {
                    Figures = new PathFigureCollection
                    {
                        new PathFigure
                        {
                            // Closing the figure joins the last outer arc back to p1 so the fill
                            // is bounded.
                            IsClosed = true,
                            StartPoint = p1,
                            Segments = segment
                        }
                    }
                }
            };

            // All segments share ZIndex 1. Among themselves, children added later paint on top,
            // which is how the locked band covers the others.
            path.SetValue(Panel.ZIndexProperty, 1);
            // Segments live only as Path children of the root grid; RefreshScale finds them by
            // that type to remove them.
            _rootGrid.Children.Add(path);

            return path;
        }
    }
}
