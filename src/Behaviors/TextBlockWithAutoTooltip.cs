using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelvaZo.Behaviors
{
	/// <summary>
	/// Exposes IsTextTrimmed, read-only to callers and set only by this class, to report whether
	/// the text is cut off.
	/// </summary>
	public class TextBlockWithAutoTooltip : TextBlock
	{
		// Create a key for the IsTextTrimmed property which is readonly
		public static readonly DependencyPropertyKey IsTextTrimmedKey = DependencyProperty.RegisterAttachedReadOnly(
			"IsTextTrimmed", 
			typeof(bool), 
			typeof(TextBlockWithAutoTooltip), 
			new PropertyMetadata(false)
		);

		// Create the IsTextTrimmed property
		public static readonly DependencyProperty IsTextTrimmedProperty = IsTextTrimmedKey.DependencyProperty;

		// Create the AutomaticToolTipEnabled property
		public static readonly DependencyProperty AutomaticToolTipEnabledProperty = DependencyProperty.RegisterAttached(
			"AutomaticToolTipEnabled", typeof(bool), typeof(TextBlockWithAutoTooltip),
			new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits)
		);

		/// <summary>
		/// The handler is registered once, for every TextBlock, not just this type, so any TextBlock
		/// gets IsTextTrimmed updated when the mouse enters it.
		/// </summary>
		static TextBlockWithAutoTooltip()
		{
			// Register the RoutedEventHandler function
			EventManager.RegisterClassHandler(typeof(TextBlock), MouseEnterEvent, new RoutedEventHandler(OnTextBlockMouseEnter));
		}

		[AttachedPropertyBrowsableForType(typeof(TextBlock))]
		public static bool GetIsTextTrimmed(TextBlock target)
		{
			return (bool) target.GetValue(IsTextTrimmedProperty);
		}

		[AttachedPropertyBrowsableForType(typeof(DependencyObject))]
		public static bool GetAutomaticToolTipEnabled(DependencyObject element)
		{
			return (bool) element.GetValue(AutomaticToolTipEnabledProperty);
		}

		public static void SetAutomaticToolTipEnabled(DependencyObject element, bool value)
		{
			element.SetValue(AutomaticToolTipEnabledProperty, value);
		}

		private static void OnTextBlockMouseEnter(object sender, RoutedEventArgs e)
		{
			TriggerTextRecalculation(sender);
			// Marking the event handled hides MouseEnter from instance handlers on that TextBlock
			// that do not ask for handled events.
			e.Handled = true;
		}

		private static void TriggerTextRecalculation(object sender)
		{
			if (sender is not TextBlock textBlock)
			{
				return;
			}

			// Check text trimming (To not run calculations if text is not trimmed with an ellipsis)
			if (textBlock.TextTrimming == TextTrimming.None)
			{
				textBlock.SetValue(IsTextTrimmedKey, false);
				return;
			}

			// Call a function that runs on the main UI thread
			var textTrimmed = textBlock.Dispatcher.Invoke(() => CalculateIsTextTrimmed(textBlock));
			textBlock.SetValue(IsTextTrimmedKey, textTrimmed);
		}

		/// <summary>
		/// Measures the full text wrapped to the TextBlock's width. It counts as trimmed when the
		/// wrapped height exceeds the actual height, or when MinWidth, the width of the longest
		/// unbreakable run, exceeds the width. Both sides are rounded to whole units first, so a
		/// height of 20.4 against 20 still counts as fitting.
		/// </summary>
		private static bool CalculateIsTextTrimmed(TextBlock textBlock)
		{
			// Check arrange state to ensure correct size is returned (GetIsTextTrimmed fallback)
			if (!textBlock.IsArrangeValid)
			{
				return GetIsTextTrimmed(textBlock);
			}

			var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);

			// FormattedText is used to measure the whole width of the text held up by TextBlock container
			var formattedText = new FormattedText(
				textBlock.Text,
				System.Threading.Thread.CurrentThread.CurrentUICulture,
				textBlock.FlowDirection,
				typeface,
				textBlock.FontSize,
				textBlock.Foreground,
				VisualTreeHelper.GetDpi(textBlock).PixelsPerDip
			);

			// When unconstrained, MinWidth will be equal to the original width of the single-line text
			// Constrain the FormattedText to the width of the TextBlock
			formattedText.MaxTextWidth = textBlock.ActualWidth;

			// Return true when TextBlock size is smaller than the whole text width or height
			return Convert.ToInt32(formattedText.Height) > Convert.ToInt32(textBlock.ActualHeight) ||
			       Convert.ToInt32(formattedText.MinWidth) > Convert.ToInt32(formattedText.MaxTextWidth);
		}
	}
}
