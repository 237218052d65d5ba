// Small working replacement of the XAML behaviours library (Microsoft.Xaml.Behaviors.Wpf is not
// served here), written for this project from its callers in src/Behaviors: a behaviour is
// attached to one element through Interaction.Behaviors and is told when it is attached and
// detached.
using System;
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior : Freezable
    {
        private readonly Type _associatedType;

        protected Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected DependencyObject AssociatedObjectBase { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObjectBase)
                return;
            if (AssociatedObjectBase != null)
                throw new InvalidOperationException("The behaviour is already attached to another element.");
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"The behaviour needs a {_associatedType.Name}.");
            AssociatedObjectBase = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObjectBase = null;
        }

        // A Freezable in the element's behaviour collection takes the element's DataContext, so
        // bindings on a behaviour's properties resolve.
        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected T AssociatedObject => (T)AssociatedObjectBase;
    }

    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        public BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (_, e) => OnCollectionChanged(e);
        }

        internal DependencyObject Owner { get; set; }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Clear raises a Reset change with no OldItems, so in this stub cleared behaviours
            // stay attached, unlike the library, which detaches every behaviour the collection
            // held on Reset.
            if (e.OldItems != null)
                foreach (Behavior behavior in e.OldItems)
                    behavior.Detach();
            if (e.NewItems != null && Owner != null)
                foreach (Behavior behavior in e.NewItems)
                    behavior.Attach(Owner);
        }
    }

    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj.GetValue(BehaviorsProperty) is not BehaviorCollection behaviors)
            {
                behaviors = new BehaviorCollection { Owner = obj };
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
