/*
 * Refreshes one binding on an element when the system time changes, so values bound to local time
 * are re-read and formatted again. It listens to SystemEvents.TimeChanged only while the element
 * is loaded. On each load it compares the local time zone with the last one seen, to catch a
 * change made while unloaded.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;
using Microsoft.Xaml.Behaviors;

namespace PelvaZo.Behaviors
{
	/// <summary>
	/// Updates a time-dependent value when the operating-system time is changed.
	/// </summary>
	public class TimeAwareBehavior : Behavior<FrameworkElement>
	{
		public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.Register(
			"PropertyName", typeof(string), typeof(TimeAwareBehavior), new PropertyMetadata(string.Empty));

		public string PropertyName
		{
			get => (string) GetValue(PropertyNameProperty);
			set => SetValue(PropertyNameProperty, value);
		}

		/// <summary>
		/// The local time zone seen at construction or at the last refresh; Loaded compares against
		/// it.
		/// </summary>
		private TimeZoneInfo _timeZoneInfo;

		public TimeAwareBehavior()
		{
			_timeZoneInfo = TimeZoneInfo.Local;
		}

		protected override void OnAttached()
		{
			base.OnAttached();
			// Weak handlers keep the element's events from holding this behavior alive.
			WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(AssociatedObject, "Loaded", Loaded);
			WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(AssociatedObject, "Unloaded", Unloaded);
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			WeakEventManager<FrameworkElement, RoutedEventArgs>.RemoveHandler(AssociatedObject, "Loaded", Loaded);
			WeakEventManager<FrameworkElement, RoutedEventArgs>.RemoveHandler(AssociatedObject, "Unloaded", Unloaded);
			SystemEvents.TimeChanged -= OnTimeChanged;
		}

		private void Loaded(object sender, RoutedEventArgs e)
		{
			SystemEvents.TimeChanged += OnTimeChanged;
			// Catches a time zone change that happened while unloaded, when no TimeChanged handler
			// was attached.
			if (!TimeZoneInfo.Local.Equals(_timeZoneInfo))
				OnTimeChanged(null, EventArgs.Empty);
		}

		private void Unloaded(object sender, RoutedEventArgs e)
		{
			SystemEvents.TimeChanged -= OnTimeChanged;
		}

		private void OnTimeChanged(object sender, EventArgs e)
		{
			_timeZoneInfo = TimeZoneInfo.Local;

			if (AssociatedObject == null)
				return;
			if (string.IsNullOrEmpty(PropertyName))
				return;

			// The property is found by name on the element's runtime type; UpdateTarget re-reads
			// the binding source so any converter runs again, and unbound properties are skipped
			// by the null check.
			var dpd = DependencyPropertyDescriptor.FromName(PropertyName, AssociatedObject.GetType(), AssociatedObject.GetType());
			AssociatedObject.GetBindingExpression(dpd.DependencyProperty)?.UpdateTarget();
		}
	}
}
