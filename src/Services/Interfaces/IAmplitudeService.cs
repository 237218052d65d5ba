/*
 * Records analytics events by type name, each with optional properties that default to null.
 */
using PelvaZo.Services.Dto.Models;

namespace PelvaZo.Services.Interfaces
{
    public interface IAmplitudeService
    {
        void Configure();
        void AddEvent(string eventType, AmplitudeEventProperties eventProperties = null);
    }
}
