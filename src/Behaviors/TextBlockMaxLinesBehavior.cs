/*
 * Caps a TextBlock's height at a whole number of lines, computed from its LineHeight, and lifts
 * the cap while IsExpanded is true. The cap is computed on attach and again whenever IsExpanded
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace PelvaZo.Behaviors
{
	/// <summary>
	/// Attached to a TextBlock to limit the max number of lines displayed.
	/// </summary>
	public class TextBlockMaxLinesBehavior : Behavior<TextBlock>
	{
		public static readonly DependencyProperty MaxLinesProperty = DependencyProperty.Register(
			"MaxLines", typeof(double), typeof(TextBlockMaxLinesBehavior));

		public double MaxLines
		{
			get => (double) GetValue(MaxLinesProperty);
			set => SetValue(MaxLinesProperty, value);
		}

		public static readonly DependencyProperty IsExpandedProperty =
			DependencyProperty.Register("IsExpanded", typeof(bool), typeof(TextBlockMaxLinesBehavior),
				new FrameworkPropertyMetadata((s, dp) =>
				{
					((TextBlockMaxLinesBehavior) s).ComputeMaxHeight((bool) dp.NewValue);
				})
			);

		public bool IsExpanded
		{
			get => (bool) GetValue(IsExpandedProperty);
			set => SetValue(IsExpandedProperty, value);
		}

		protected override void OnAttached()
		{
			base.OnAttached();
			ComputeMaxHeight(IsExpanded);
		}

		private void ComputeMaxHeight(bool isExpanded)
		{
			// LineHeight defaults to NaN (automatic), and in that case no cap is applied.
			if (AssociatedObject == null || double.IsNaN(AssociatedObject.LineHeight))
			{
				return;
			}

			// Example: a LineHeight of 16.5 and MaxLines of 3 give ceil(49.5) = 50; positive
			// infinity removes the limit.
			AssociatedObject.MaxHeight = isExpanded ? double.PositiveInfinity : Math.Ceiling(AssociatedObject.LineHeight * MaxLines);
		}
	}
}
