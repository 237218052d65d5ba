// Small working replacement of Prism (stand-in for the outside library, not served here), written
// for this project from its callers in src: the event aggregator and PubSubEvent. Subscribers are
// held by strong references until they unsubscribe or dispose their token. ThreadOption.UIThread
// posts to the SynchronizationContext captured when the aggregator was built (or, if there was none,
// when the subscription was made) and calls directly when there is none; no WPF type is touched.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new();
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType { SynchronizationContext = _context };
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public sealed class SubscriptionToken : IDisposable
    {
        private Action<SubscriptionToken> _unsubscribe;
        public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction) => _unsubscribe = unsubscribeAction;


        public void Dispose()
        {
            _unsubscribe?.Invoke(this);
            _unsubscribe = null;
        }
    }

    public abstract class EventBase
    {
        // One subscription: the delegate as given (for Unsubscribe), how to run it, its token.
        protected sealed class Subscription
        {
            public Delegate Action;
            public Action<object> Invoke;
            public ThreadOption ThreadOption;
            public SynchronizationContext Context;
            public SubscriptionToken Token;
        }

        private readonly List<Subscription> _subscriptions = new();

        public SynchronizationContext SynchronizationContext { get; set; }

        protected SubscriptionToken InternalSubscribe(Delegate action, Action<object> invoke, ThreadOption threadOption)
        {
            // Prism throws InvalidOperationException for a UIThread subscription when the
            // aggregator was built without a SynchronizationContext; here the context current at
            // subscription is taken instead, and if that is null too, publishing calls the
            // subscriber directly.
            var subscription = new Subscription
            {
                Action = action,
                Invoke = invoke,
                ThreadOption = threadOption,
                Context = SynchronizationContext ?? SynchronizationContext.Current,
                Token = new SubscriptionToken(Unsubscribe)
            };
            lock (_subscriptions) _subscriptions.Add(subscription);
            return subscription.Token;
        }

        protected void InternalPublish(object payload)
        {
            Subscription[] snapshot;
            lock (_subscriptions) snapshot = _subscriptions.ToArray();
            foreach (var subscription in snapshot)
            {
                var invoke = subscription.Invoke;
                switch (subscription.ThreadOption)
                {
                    case ThreadOption.UIThread when subscription.Context != null:
                        subscription.Context.Post(_ => invoke(payload), null);
                        break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => invoke(payload));
                        break;
                    default:
                        invoke(payload);
                        break;
                }
            }
        }

        protected void InternalUnsubscribe(Delegate action)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => Equals(s.Action, action));
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Token == token);
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread);

        /// <summary>
        /// keepSubscriberReferenceAlive is ignored: Prism holds the subscriber weakly when it is
        /// false, the default, while this stub always keeps a strong reference until Unsubscribe or
        /// the token's Dispose.
        /// </summary>
        public virtual SubscriptionToken Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive = false)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            return InternalSubscribe(action, _ => action(), threadOption);
        }

        public virtual void Publish() => InternalPublish(null);
        public virtual void Unsubscribe(Action subscriber) => InternalUnsubscribe(subscriber);
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);
        /// <summary>
        /// As in the overload without payload, keepSubscriberReferenceAlive is ignored and the
        /// reference is always strong.
        /// </summary>
        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive = false)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            return InternalSubscribe(action, payload => action((TPayload)payload), threadOption);
        }

        public virtual void Publish(TPayload payload) => InternalPublish(payload);
        public virtual void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);
    }
}
