using static PelvaZo.Enums.Enums;

namespace PelvaZo.Automation
{
    /// <summary>
    /// Supplies the constructor parameter Name when the TriggerNotification automation command builds
    /// a notification for one of Targets (or for any target when none is given).
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor, AllowMultiple = true)]
    public class AutomationNotificationSetupParameterAttribute : Attribute
    {
        private readonly object _value;

        public AutomationNotificationSetupParameterAttribute(string name, object value, params NotificationAutomationTarget[] targets)
        {
            Name = name;
            _value = value;
            Targets = targets ?? Array.Empty<NotificationAutomationTarget>();
        }

        public string Name { get; }

        public NotificationAutomationTarget[] Targets { get; }

        /// <summary>The argument value; a Type stands for a new default instance of that type (attributes only hold constants).</summary>
        public object GetValue()
        {
            return _value is Type type ? Activator.CreateInstance(type) : _value;
        }
    }
}
