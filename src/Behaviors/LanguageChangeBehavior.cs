/*
 * Refreshes one binding on an element whenever the display language reported by a policies service
 * changes, so the bound value is read again in the new language. The behavior subscribes to the
 * service while the element is loaded, unsubscribes when it unloads, and pushes the current
 * language once on each load. A language that differs from the last one seen queues a dispatcher
 * callback that finds the dependency property named by PropertyName and calls UpdateTarget on its
 * binding expression.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using PelvaZo.Services.Interfaces;
using Microsoft.Xaml.Behaviors;

namespace PelvaZo.Behaviors
{
    public class LanguageChangeBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Name of a dependency property on the attached element; while it is empty or null,
        /// language changes refresh nothing.
        /// </summary>
        public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.Register(
            "PropertyName", typeof(string), typeof(LanguageChangeBehavior), new PropertyMetadata(string.Empty));

        public string PropertyName
        {
            get { return (string)GetValue(PropertyNameProperty); }
            set { SetValue(PropertyNameProperty, value); }
        }

        public static readonly DependencyProperty PoliciesServiceProperty = DependencyProperty.Register(
            "PoliciesService", typeof(IPoliciesService), typeof(LanguageChangeBehavior));

        public IPoliciesService PoliciesService
        {
            get { return (IPoliciesService)GetValue(PoliciesServiceProperty); }
            set { SetValue(PoliciesServiceProperty, value); }
        }

        private string _languageCode;

        protected override void OnAttached()
        {
            base.OnAttached();
            // Weak subscriptions, so the element's Loaded and Unloaded events do not keep this
            // behavior alive.
            WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(AssociatedObject, nameof(AssociatedObject.Loaded), OnLoaded);
            WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(AssociatedObject, nameof(AssociatedObject.Unloaded), OnUnloaded);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            WeakEventManager<FrameworkElement, RoutedEventArgs>.RemoveHandler(AssociatedObject, nameof(AssociatedObject.Loaded), OnLoaded);
            WeakEventManager<FrameworkElement, RoutedEventArgs>.RemoveHandler(AssociatedObject, nameof(AssociatedObject.Unloaded), OnUnloaded);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject == null || PoliciesService == null)
            {
                return;
            }

            // An ordinary event subscription: the service holds a reference to this behavior until
            // Unloaded removes the handler.
            PoliciesService.DisplayLanguageChanged += OnDisplayLanguageChanged;
            OnDisplayLanguageChanged(PoliciesService.DisplayLanguage);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject == null || PoliciesService == null)
            {
                return;
            }

            PoliciesService.DisplayLanguageChanged -= OnDisplayLanguageChanged;
        }

        private void OnDisplayLanguageChanged(string languageCode)
        {
            // The comparison ignores case, so "EN-us" after "en-US" is skipped. The remembered
            // code survives unloading, so reloading with an unchanged language triggers no
            // refresh.
            if (string.Equals(languageCode, _languageCode, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _languageCode = languageCode;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (AssociatedObject == null)
                {
                    return;
                }

                if (string.IsNullOrEmpty(PropertyName))
                {
                    return;
                }

                // PropertyName must name a dependency property registered for the element's
                // runtime type; UpdateTarget runs only when that property currently holds a
                // binding.
                var descriptor = DependencyPropertyDescriptor.FromName(PropertyName, AssociatedObject.GetType(), AssociatedObject.GetType());
                BindingOperations.GetBindingExpression(AssociatedObject, descriptor.DependencyProperty)?.UpdateTarget();
            }));
        }
    }
}
