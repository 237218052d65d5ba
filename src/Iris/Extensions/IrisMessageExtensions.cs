/*
 * Maps an Iris Message onto the AmplitudeEventProperties used for telemetry, copying Type,
 * Category, Campaign, Title as Content, Audience and Variant.
 */
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Iris.Models.ControlStatementChain;

namespace PelvaZo.Iris.Extensions
{

    // Extensions to assist with refactoring Iris external model to RENROBEX model

    public static class IrisMessageExtensions
    {
        /// <summary>
        /// A null message is accepted. Each field falls back to the literal "missing" when the
        /// message or the value is null or empty, so these six fields are never null. Source and
        /// Url are left for the caller to set.
        /// </summary>
        public static AmplitudeEventProperties ToAmplitudeEventProperties(this Message message)
        {
            return new AmplitudeEventProperties
            {
                Type = string.IsNullOrEmpty(message?.Type) ? "missing" : message.Type,
                Category = string.IsNullOrEmpty(message?.Category) ? "missing" : message.Category,
                Campaign = string.IsNullOrEmpty(message?.Campaign) ? "missing" : message.Campaign,
                Content = string.IsNullOrEmpty(message?.Title) ? "missing" : message.Title,
                Audience = string.IsNullOrEmpty(message?.Audience) ? "missing" : message.Audience,
                Variant = string.IsNullOrEmpty(message?.Variant) ? "missing" : message.Variant
            };
        }
    }
}
