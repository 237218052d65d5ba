/*
 * One VPN connection rule: the engine's action and rule type, applied to a target string.
 */
using Draberia.Protection.Interop;

namespace PelvaZo.Services.Dto
{
    public class ConnectionRule
    {
        public _VPNConnectionRuleAction RuleAction { get; set; }
        public _VPNConnectionRuleType RuleType { get; set; }
        public string Target { get; set; }
    }
}
