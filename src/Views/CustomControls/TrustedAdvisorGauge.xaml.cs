/*
 * Draws a 270-degree score gauge in code: a ring of colored segments up to the score, a background
 * overlay for the rest, and a thin inner arc. Score is clamped to 0–100 and rounded. When it
 * changes and an explicit Width and Height are set, Draw rebuilds every shape and ExecuteAnimation
 * animates Score from PreviousScore to the new value, whose ticks re-enter OnScoreChanged and
 * redraw each frame. Draw stores origin and radii in fields that the brush, point and overlay
 * helpers read, so those helpers only work after Draw has set them. Changes to StrokeThickness or
 * ProgressBackground redraw at the current Score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Point = System.Windows.Point;

namespace PelvaZo.Views.CustomControls;

public partial class TrustedAdvisorGauge : UserControl
{
    /// <summary>
    /// Registered without metadata, so it defaults to 0 and Draw then falls back to half the width;
    /// changing it does not trigger a redraw.
    /// </summary>
    public static readonly DependencyProperty RadiusProperty =
        DependencyProperty.Register("Radius", typeof(double), typeof(TrustedAdvisorGauge));

    public static readonly DependencyProperty StrokeThicknessProperty =
        DependencyProperty.Register(
            nameof(StrokeThickness),
            typeof(double),
            typeof(TrustedAdvisorGauge),
            new PropertyMetadata(DEFAULT_STROKE_THICKNESS, OnGaugePropertyChanged));

    /// <summary>
    /// Coercion clamps and rounds every value before OnScoreChanged sees it.
    /// </summary>
    public static readonly DependencyProperty ScoreProperty =
        DependencyProperty.Register(
            nameof(Score),
            typeof(double),
            typeof(TrustedAdvisorGauge),
            new PropertyMetadata(0.0, OnScoreChanged, CoerceScoreValue));

    /// <summary>
    /// Read only as the starting value of the score animation.
    /// </summary>
    public static readonly DependencyProperty PreviousScoreProperty =
        DependencyProperty.Register(
            nameof(PreviousScore),
            typeof(double),
            typeof(TrustedAdvisorGauge),
            new PropertyMetadata(0.0));

    public static readonly DependencyProperty ProgressBackgroundProperty =
        DependencyProperty.Register(
            nameof(ProgressBackground),
            typeof(Brush),
            typeof(TrustedAdvisorGauge),
            new PropertyMetadata(null, OnGaugePropertyChanged));

    /// <summary>
    /// When false, a score change redraws straight at the new value with no animation.
    /// </summary>
    public static readonly DependencyProperty RunAnimationProperty = DependencyProperty.Register("RunAnimation",
        typeof(bool), typeof(TrustedAdvisorGauge), new PropertyMetadata(true));

    private const double DEFAULT_STROKE_THICKNESS = 16.0;
    private const double DEFAULT_PATH_STROKE_THICKNESS = 2.0;
    private const double DEFAULT_OVERLAY_PATH_STROKE_THICKNESS = 1.5;
    /// <summary>
    /// Gauge angles are measured from the start of the dial. GetCircumferencePoint adds 135
    /// degrees, so 0 lands lower left and 270 lands at 405, that is lower right, in WPF's y-down
    /// coordinates, with angles growing clockwise on screen.
    /// </summary>
    private const double START_ANGLE = 0;
    private const double END_ANGLE = 270;
    private const double ANIMATION_DURATION = 0.5;
    /// <summary>
    /// 50 segments of 5.4 degrees cover exactly the 270-degree dial, so one segment equals two
    /// score points.
    /// </summary>
    private const int SEGMENTS_COUNT = 50;
    private const double SEGMENT_ANGLE = 5.4;

    private Point _origin;
    private double _gaugeRadius;
    private double _gaugeInnerRadius;
    private Path _progressPath;
    /// <summary>
    /// Set while a Score animation runs, so the animation's own ticks do not start another one.
    /// </summary>
    private bool _isAnimationInProgress;

    public TrustedAdvisorGauge()
    {
        InitializeComponent();
    }

    public double Radius
    {
        get => (double)GetValue(RadiusProperty);
        set => SetValue(RadiusProperty, value);
    }

    public double StrokeThickness
    {
        get => (double)GetValue(StrokeThicknessProperty);
        set => SetValue(StrokeThicknessProperty, value);
    }

    public double Score
    {
        get => (double)GetValue(ScoreProperty);
        set => SetValue(ScoreProperty, value);
    }

    public double PreviousScore
    {
        get => (double)GetValue(PreviousScoreProperty);
        set => SetValue(PreviousScoreProperty, value);
    }

    public Brush ProgressBackground
    {
        get => (Brush)GetValue(ProgressBackgroundProperty);
        set => SetValue(ProgressBackgroundProperty, value);
    }

    public bool RunAnimation
    {
        get => (bool)GetValue(RunAnimationProperty);
        set => SetValue(RunAnimationProperty, value);
    }

    private static void OnScoreChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Score changes are drawn only when Width and Height are set explicitly; property-driven
        // redraws go through Draw's ActualWidth fallback instead.
        if (d is not TrustedAdvisorGauge gauge || double.IsNaN(gauge.Width) || double.IsNaN(gauge.Height))
            return;

        gauge.Draw((double)e.NewValue);
        gauge.ExecuteAnimation((double)e.NewValue);
    }

    private static void OnGaugePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is TrustedAdvisorGauge gauge)
        {
            gauge.Draw(gauge.Score);
        }
    }

    /// <summary>
    /// Examples: -5 becomes 0, 130 becomes 100, 42.6 becomes 43. Math.Round rounds halves to even,
    /// so 42.5 becomes 42.
    /// </summary>
    private static object CoerceScoreValue(DependencyObject d, object value)
    {
        return value switch
        {
            double score when score < 0 => 0.0,
            double score when score > 100 => 100.0,
            _ => Math.Round((double)value)
        };
    }

    /// <summary>
    /// Converts a dial angle in degrees to a point on a circle of the given radius around origin.
    /// </summary>
    private Point GetCircumferencePoint(double angle, double radius, Point origin, double angleOffset = 135)
    {
        var radians = (angle + angleOffset) * Math.PI / 180;

        var x = origin.X + radius * Math.Cos(radians);
        var y = origin.Y + radius * Math.Sin(radians);
        return new Point { X = x, Y = y };
    }

    private void Draw(double score)
    {
        // Without ProgressBackground nothing is drawn at all, not even the colored segments.
        if (ProgressBackground is null) return;
        var width = !double.IsNaN(Width) ? Width : ActualWidth;
        var height = !double.IsNaN(Height) ? Height : ActualHeight;

        if (double.IsNaN(width) || double.IsNaN(height) || width == 0 || height == 0)
        {
            return;
        }

        // Each redraw discards every shape previously added to the container; InnerPath is a
        // separate element and is only updated.
        GaugeContainer.Children.Clear();
        _origin = new Point { X = width / 2, Y = height / 2 };
        _gaugeRadius = !double.IsNaN(Radius) && Radius > 0
            ? Radius
            : width / 2;
        var strokeThickness = !double.IsNaN(StrokeThickness)
            ? StrokeThickness
            : DEFAULT_STROKE_THICKNESS;
        // The ring is 4 units thinner than StrokeThickness: with the default 16 and a radius of
        // 100, the inner radius is 88.
        strokeThickness -= 4;
        _gaugeInnerRadius = _gaugeRadius - strokeThickness;

        var gradientStops = GetColorsForScore((int)score);

        // Number of segments to color, at least 2. Score 43 gives ceil(21.5) = 22, while scores 0
        // to 4 all give 2. The overlay then starts at 5.4 × 21 = 113.4 degrees.
        var segmentsCountForScore = (int)Math.Max(Math.Ceiling(score * SEGMENTS_COUNT / 100), 2);

        var angleUpTo = SEGMENT_ANGLE * (segmentsCountForScore - 1);
        // The overlay is added before the colored ring, so the ring's pieces sit on top of it.
        DrawProgress(score, ProgressBackground, angleUpTo, SEGMENT_ANGLE);

        // The inner arc sits 10 units inside the ring, for example at 78 for an inner radius of
        // 88.
        DrawInnerPath(_origin, _gaugeInnerRadius - 10);

        // At score 0 only the overlay, which then spans the whole track, and the inner arc remain.
        if (score <= 0) return;
        var brushes = GetIntermediateBrushes(gradientStops, segmentsCountForScore, SEGMENT_ANGLE);
        DrawGauge(_origin, _gaugeRadius, _gaugeInnerRadius, brushes, SEGMENT_ANGLE);
    }

    private void DrawGauge(
        Point origin,
        double radius,
        double innerRadius,
        IReadOnlyList<Brush> brushes,
        double angleOfSegment)
    {
        // Segment boundaries start one segment in. For 22 brushes the angles are 5.4, 10.8 …
        // 113.4, giving 21 points on each radius. With 2 brushes there is a single point, and only
        // the two caps are drawn.
        var angles = Enumerable.Range(1, brushes.Count - 1).Select(x => x * angleOfSegment).ToList();

        var points = GetPoints(radius, angles, origin);
        var innerPoints = GetPoints(innerRadius, angles, origin);

        if (angles.Count == 0 || points.Count == 0 || innerPoints.Count == 0) return;

        // The first brush colors the start cap and the last brush the end cap. The ring pieces
        // between them use brushes 1 to Count−2.
        DrawCap(innerPoints[0], points[0], brushes[0], true);
        DrawCap(innerPoints[innerPoints.Count - 1], points[points.Count - 1], brushes[^1]);
        const bool isLargeArc = false;

        // Each piece runs from outer point i−1 clockwise to outer point i, then to inner point i
        // and back to inner point i−1, closing the wedge between two consecutive angles.
        for (var i = points.Count - 1; i > 0; i--)
        {
            var end = points[i - 1];
            var rest = new[] { points[i], innerPoints[i], innerPoints[i - 1] };
            
            DrawPath(end, rest, radius, brushes[i], isLargeArc);
        }
    }

    private void DrawProgress(double score, Brush brush, double startAngle, double angleOfSegment)
    {
        DrawOverlay(
            _origin,
            _gaugeRadius + DEFAULT_OVERLAY_PATH_STROKE_THICKNESS,
            _gaugeInnerRadius - DEFAULT_OVERLAY_PATH_STROKE_THICKNESS,
            brush,
            startAngle,
            END_ANGLE - angleOfSegment,
            score);
    }

    private List<Point> GetPoints(double radius, IEnumerable<double> angles, Point origin)
    {
        return angles
            .Select(angle => GetCircumferencePoint(angle, radius, origin))
            .ToList();
    }

    /// <summary>
    /// Fill and the 2-unit stroke share one brush, so each piece extends one unit past its outline
    /// and overlaps its neighbors. Every edge is an arc sized to the given radius.
    /// </summary>
    private void DrawPath(Point start, Point[] rest, double radius, Brush brush, bool isLargeArc = false)
    {
        var pathSegmentCollection =
            new PathSegmentCollection(rest.Select(end => new ArcSegment
            {
                Size = new Size(radius, radius),
                Point = end,
                IsLargeArc = isLargeArc,
                SweepDirection = SweepDirection.Clockwise
            }));

        var path = new Path
        {
            StrokeThickness = DEFAULT_PATH_STROKE_THICKNESS,
            Stroke = brush,
            Fill = brush,
            Data = new PathGeometry
            {
                Figures =
                [
                    new PathFigure
                    {
                        StartPoint = start,
                        Segments = pathSegmentCollection
                    }
                ]
            }
        };
        GaugeContainer.Children.Add(path);
    }
    
    /// <summary>
    /// Builds a rounded end from the inner point to the outer one. A 1×1 arc cannot span that gap,
    /// so WPF scales it up to a half circle. The sweep direction flips between start and end so
    /// that each cap bulges outward past its own end of the ring.
    /// </summary>
    private void DrawCap(Point start, Point end, Brush brush, bool isStart = false)
    {
        var sweepDirection = isStart ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
        var arcSegment = new ArcSegment
        {
            Size = new Size(1, 1),
            Point = end,
            IsLargeArc = false,
            SweepDirection = sweepDirection,
        };
        var lineSegment = new LineSegment
        {
            Point = start
        };
        var pathSegmentCollection = new PathSegmentCollection
        {
            arcSegment,
            lineSegment
        };

        var path = new Path
        {
            StrokeThickness = DEFAULT_PATH_STROKE_THICKNESS,
            Stroke = brush,
            Fill = brush,
            Data = new PathGeometry
            {
                Figures =
                [
                    new PathFigure
                    {
                        StartPoint = start,
                        Segments = pathSegmentCollection
                    }
                ]
            }
        };
        GaugeContainer.Children.Add(path);
    }

    /// <summary>
    /// Spans the full dial from 0 to 270 degrees; IsLargeArc is required because the sweep exceeds
    /// 180.
    /// </summary>
    private void DrawInnerPath(Point origin, double radius)
    {
        var data = new PathGeometry();
        var pathFigure = new PathFigure { StartPoint = GetCircumferencePoint(0, radius, origin) };
        pathFigure.Segments.Add(new ArcSegment
        {
            Point = GetCircumferencePoint(END_ANGLE, radius, origin),
            Size = new Size(radius, radius),
            SweepDirection = SweepDirection.Clockwise,
            IsLargeArc = true
        });
        data.Figures.Add(pathFigure);

        InnerPath.Data = data;
    }

    private void DrawOverlay(
        Point origin,
        double radius,
        double innerRadius,
        Brush brush,
        double startAngle,
        double endAngle,
        double score)
    {
        if (_progressPath is not null)
        {
            GaugeContainer.Children.Remove(_progressPath);
        }

        // At 100 the ring is fully colored, so no overlay is added; the previous one has already
        // been removed.
        if (score >= 100)
        {
            return;
        }

        var data = new PathGeometry();
        // Traces the outer edge from startAngle to endAngle, a rounded cap down to the inner edge,
        // the inner edge back counterclockwise, and a cap back up to the start. With score 43 the
        // span is 113.4 to 264.6, or 151.2 degrees, so IsLargeArc is false; at score 0 it is 5.4
        // to 264.6, so it is true.
        var pathFigure = new PathFigure { StartPoint = GetCircumferencePoint(startAngle, radius, origin) };
        var outerArc = new ArcSegment
        {
            Point = GetCircumferencePoint(endAngle, radius, origin),
            Size = new Size(radius, radius),
            SweepDirection = SweepDirection.Clockwise,
            IsLargeArc = Math.Abs(startAngle - endAngle) > 180,
        };
        var endCap = new ArcSegment
        {
            Point = GetCircumferencePoint(endAngle, innerRadius, origin),
            Size = new Size(1, 1),
            SweepDirection = SweepDirection.Clockwise,
            IsLargeArc = Math.Abs(startAngle - endAngle) > 180,
        };
        var innerArc = new ArcSegment
        {
            Point = GetCircumferencePoint(startAngle, innerRadius, origin),
            Size = new Size(innerRadius, innerRadius),
            SweepDirection = SweepDirection.Counterclockwise,
            IsLargeArc = Math.Abs(startAngle - endAngle) > 180,
        };
        // At score 0 the start cap bulges backward like an outer end. Otherwise it curves into the
        // overlay, leaving room for the colored ring's rounded end cap at the same angle.
        var startCapSweepDirection =
            score <= 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
        var startCap = new ArcSegment
        {
            Point = GetCircumferencePoint(startAngle, radius, origin),
            Size = new Size(1, 1),
            SweepDirection = startCapSweepDirection,
            IsLargeArc = Math.Abs(startAngle - endAngle) > 180,
        };

        pathFigure.Segments.Add(outerArc);
        pathFigure.Segments.Add(endCap);
        pathFigure.Segments.Add(innerArc);
        pathFigure.Segments.Add(startCap);
        data.Figures.Add(pathFigure);
        // Kept in a field so the next overlay can remove it.
        _progressPath = new Path { Fill = brush, Data = data };
        GaugeContainer.Children.Add(_progressPath
        );
    }

    private void ExecuteAnimation(double score)
    {
        // The animation is also skipped when the new score equals PreviousScore.
        if (_isAnimationInProgress || !RunAnimation) return;

        var previous = PreviousScore;
        if (previous == score)
        {
            return;
        }

        _isAnimationInProgress = true;
        // A jump of 50 points or more takes twice as long: 20 to 85 animates over 1 second, 20 to
        // 60 over 0.5 seconds.
        var animationDuration = Math.Abs(score - previous) >= 50
            ? ANIMATION_DURATION * 2
            : ANIMATION_DURATION;
        EventHandler onCompleted = null;
        var animation = new DoubleAnimation(previous, score, TimeSpan.FromSeconds(animationDuration));
        onCompleted = (_, _) =>
        {
            // The handler unsubscribes itself, so the captured animation does not call it again.
            animation.Completed -= onCompleted;
            // Removing the animation returns Score to its base value. The animation ended on that
            // same value, so nothing visibly jumps; a value set meanwhile animates from here, as
            // the flag is cleared first.
            _isAnimationInProgress = false;
            BeginAnimation(ScoreProperty, null);
        };

        animation.Completed += onCompleted;
        // Compose hands off from any current Score animation. Each tick changes Score and
        // re-enters OnScoreChanged, which redraws while the flag blocks a nested animation.
        BeginAnimation(ScoreProperty, animation, HandoffBehavior.Compose);
    }

    private IReadOnlyList<Brush> GetIntermediateBrushes(Color[] gradientStops, int count = SEGMENTS_COUNT,
        double angleOfSegment = SEGMENT_ANGLE)
    {
        // Gives one brush per segment, each a gradient along the chord of its 5.4-degree slice on
        // the outer radius, colored from its share of the colored length. With count 22, brush 10
        // runs from offset 10/22 ≈ 0.455 to 11/22 = 0.5, so the full color range spreads over the
        // colored part whatever the score.
        var res = new List<Brush>();
        // The index is a float, so index / count divides in floating point. Integer division would
        // make every startOffset equal 0.
        for (float index = 0; index <= count - 1; index++)
        {
            var startOffset = index / count;
            var endOffset = (index + 1) / count;

            var startColor = ComputeGradient(gradientStops, startOffset);
            var endColor = ComputeGradient(gradientStops, endOffset);

            var start = GetCircumferencePoint(angleOfSegment * index, _gaugeRadius, _origin);
            var end = GetCircumferencePoint(angleOfSegment * (index + 1), _gaugeRadius, _origin);
            res.Add(new LinearGradientBrush(startColor, endColor, start, end) { MappingMode = BrushMappingMode.Absolute });
        }

        return res;
    }

    /// <summary>
    /// Interpolates linearly between evenly spaced stops. With three stops the step is 0.5, so
    /// value 0.75 scales to 1.5: index 1, halfway from the middle color to the end color. Value 1
    /// lands on the last index and returns that color directly, which avoids reading index + 1 past
    /// the end. Color arithmetic applies per channel, alpha included.
    /// </summary>
    private Color ComputeGradient(Color[] stopColors, float value)
    {
        float step = 1.0f / (stopColors.Length - 1);
        float scaledValue = value / step;
        int index = (int)Math.Floor(scaledValue);

        if (index == stopColors.Length - 1)
        {
            return stopColors[^1];
        }

        float interpolation = scaledValue % 1.0f;
        Color a = stopColors[index];
        Color b = stopColors[index + 1];

        return a + (b - a) * interpolation;
    }

    /// <summary>
    /// Scores up to 69 use the two Poor colors, 70 to 79 the two Fair colors, and 80 or more the
    /// three Good colors, all read from application resources.
    /// </summary>
    private Color[] GetColorsForScore(int score)
    {
        return score switch
        {
            <= 69 =>
            [
                (Application.Current.Resources["MB.Gauge.Poor.Start"] as SolidColorBrush).Color,
                (Application.Current.Resources["MB.Gauge.Poor.End"] as SolidColorBrush).Color
            ],
            >= 70 and <= 79 =>
            [
                (Application.Current.Resources["MB.Gauge.Fair.Start"] as SolidColorBrush).Color,
                (Application.Current.Resources["MB.Gauge.Fair.End"] as SolidColorBrush).Color
            ],
            _ =>
            [
                (Application.Current.Resources["MB.Gauge.Good.Start"] as SolidColorBrush).Color,
                (Application.Current.Resources["MB.Gauge.Good.Middle"] as SolidColorBrush).Color,
                (Application.Current.Resources["MB.Gauge.Good.End"] as SolidColorBrush).Color
            ]
        };
    }
}
