// Small working replacement of Prism (stand-in for the outside library, not served here), written
// for this project from its callers in src: the key/value parameters passed to navigation and
// dialogs. Keys compare ordinally; a value is converted on read when it is not already of the
// asked type (enums from names or numbers, IConvertible values through Convert.ChangeType).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Prism.Common
{
    /// <summary>
    /// Unlike Prism's parameters classes, this stub has no constructor that parses a query string,
    /// so entries come only from Add or the indexer.
    /// </summary>
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new();

        public object this[string key]
        {
            get => TryFind(key, out var value) ? value : null;
            set
            {
                var index = _entries.FindIndex(e => e.Key == key);
                if (index >= 0) _entries[index] = new KeyValuePair<string, object>(key, value);
                else Add(key, value);
            }
        }

        public int Count => _entries.Count;
        public IEnumerable<string> Keys => _entries.Select(e => e.Key);
        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));
        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);
        public T GetValue<T>(string key) => TryFind(key, out var value) ? ConvertValue<T>(value) : default;

        public bool TryGetValue<T>(string key, out T value)
        {
            value = default;
            if (!TryFind(key, out var raw)) return false;
            try
            {
                value = ConvertValue<T>(raw);
                return true;
            }
            catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException or ArgumentException)
            {
                return false;
            }
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private bool TryFind(string key, out object value)
        {
            foreach (var entry in _entries)
            {
                if (entry.Key != key) continue;
                value = entry.Value;
                return true;
            }
            value = null;
            return false;
        }

        private static T ConvertValue<T>(object value)
        {
            if (value is T typed) return typed;
            if (value == null) return default;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
                return (T)(value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, value));
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            throw new InvalidCastException($"Cannot convert parameter value of type {value.GetType()} to {typeof(T)}.");
        }
    }
}

namespace Prism.Regions
{
    public class NavigationParameters : Common.ParametersBase
    {
    }
}

namespace Prism.Services.Dialogs
{
    public interface IDialogParameters
    {
        int Count { get; }
        IEnumerable<string> Keys { get; }
        void Add(string key, object value);
        bool ContainsKey(string key);
        T GetValue<T>(string key);
        bool TryGetValue<T>(string key, out T value);
    }

    public class DialogParameters : Common.ParametersBase, IDialogParameters
    {
    }
}
