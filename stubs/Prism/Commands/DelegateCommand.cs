// Small working replacement of Prism (stand-in for the outside library, not served here), written
// for this project from its callers in src: DelegateCommand, DelegateCommand<T> and
// ObservesCanExecute. CanExecuteChanged never needs a WPF Dispatcher: it is raised directly, or
// posted to the SynchronizationContext the command was built on when raised from another thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private readonly List<PropertyObserver> _observers = new();
        public event EventHandler CanExecuteChanged;

        protected virtual void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null) return;
            if (_context != null && _context != SynchronizationContext.Current)
                _context.Post(_ => handler(this, EventArgs.Empty), null);
            else
                handler(this, EventArgs.Empty);
        }

        public void RaiseCanExecuteChanged() => OnCanExecuteChanged();

        void ICommand.Execute(object parameter) => Execute(parameter);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

        protected abstract void Execute(object parameter);
        protected abstract bool CanExecute(object parameter);

        /// <summary>
        /// Unlike Prism, which throws an ArgumentException when the same property expression is
        /// observed twice on one command, this stub adds another observer each time, so
        /// CanExecuteChanged is then raised once per copy.
        /// </summary>
        protected internal void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
            => _observers.Add(new PropertyObserver(propertyExpression.Body, RaiseCanExecuteChanged));
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _executeMethod;
        private Func<bool> _canExecuteMethod;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute() => _executeMethod();
        public bool CanExecute() => _canExecuteMethod();
        protected override void Execute(object parameter) => Execute();
        protected override bool CanExecute(object parameter) => CanExecute();

        public DelegateCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            _canExecuteMethod = canExecuteExpression.Compile();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeMethod;
        private Func<T, bool> _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true) { }

        /// <summary>
        /// Prism's constructor throws InvalidCastException when T is a value type that is not
        /// Nullable; this stub has no such check, so a null parameter reaches the delegates as
        /// default(T).
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute(T parameter) => _executeMethod(parameter);
        public bool CanExecute(T parameter) => _canExecuteMethod(parameter);
        protected override void Execute(object parameter) => Execute(Convert(parameter));
        protected override bool CanExecute(object parameter) => CanExecute(Convert(parameter));

        /// <summary>
        /// Prism casts the parameter straight to T and throws InvalidCastException on a mismatch;
        /// this stub converts instead, e.g. the string "2" with T = int gives 2 through ChangeType,
        /// and a string or number for an enum T goes through Enum.Parse or Enum.ToObject.
        /// </summary>
        private static T Convert(object parameter)
        {
            if (parameter is T value) return value;
            if (parameter == null) return default;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum) return (T)(parameter is string s ? Enum.Parse(target, s) : Enum.ToObject(target, parameter));
            return (T)System.Convert.ChangeType(parameter, target, System.Globalization.CultureInfo.InvariantCulture);
        }

        public DelegateCommand<T> ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            var canExecute = canExecuteExpression.Compile();
            _canExecuteMethod = _ => canExecute();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }
    }

    // Watches a chain of members such as `() => Prop` or `() => Model.Prop`: each link whose owner
    // implements INotifyPropertyChanged is listened to, and the chain is re-hooked when a link changes.
    internal sealed class PropertyObserver
    {
        private readonly object _root;
        private readonly MemberInfo[] _chain;
        private readonly Action _onChanged;
        private readonly List<(INotifyPropertyChanged Owner, PropertyChangedEventHandler Handler)> _hooks = new();

        public PropertyObserver(Expression body, Action onChanged)
        {
            while (body is UnaryExpression unary) body = unary.Operand;
            var members = new List<MemberInfo>();
            while (body is MemberExpression member)
            {
                members.Insert(0, member.Member);
                body = member.Expression;
            }
            if (members.Count == 0 || body is not ConstantExpression constant)
                throw new NotSupportedException("Only member access expressions on an instance can be observed.");
            _root = constant.Value;
            _chain = members.ToArray();
            _onChanged = onChanged;
            Hook();
        }

        private void Hook()
        {
            foreach (var (owner, handler) in _hooks) owner.PropertyChanged -= handler;
            _hooks.Clear();
            var current = _root;
            for (var i = 0; i < _chain.Length && current != null; i++)
            {
                var member = _chain[i];
                if (current is INotifyPropertyChanged notifier)
                {
                    var name = member.Name;
                    PropertyChangedEventHandler handler = (_, e) =>
                    {
                        if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != name) return;
                        Hook();
                        _onChanged();
                    };
                    notifier.PropertyChanged += handler;
                    _hooks.Add((notifier, handler));
                }
                if (i == _chain.Length - 1) break;
                current = member switch
                {
                    PropertyInfo property => property.GetValue(current),
                    FieldInfo field => field.GetValue(current),
                    _ => null
                };
            }
        }
    }
}
