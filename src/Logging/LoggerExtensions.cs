/*
 * Wires Serilog into Microsoft.Extensions.Logging dependency injection and adds short Info,
 * Warning and Error wrappers over ILogger that the rest of the program calls. It also supplies a
 * Serilog sink that forwards each log event to ILogService.
 */
using PelvaZo.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using PelvaZo.Services;

namespace PelvaZo.Logging
{
    public static class LoggerExtensions
    {
        /// <summary>
        /// The caller's delegate fills a fresh LoggerConfiguration, and then one logger is created
        /// from it. closeAndFlush is AddSerilog's dispose flag: when true, the Serilog logger is
        /// disposed together with the logging provider.
        /// </summary>
        public static IServiceCollection UseSerilog(this IServiceCollection serviceCollection, Action<LoggerConfiguration> configuration, bool closeAndFlush)
        {
            var lc = new LoggerConfiguration();

            configuration(lc);

            return serviceCollection.AddLogging(logBuilder =>
            {
                logBuilder.AddSerilog(lc.CreateLogger(), closeAndFlush);
            });
        }

        public static void Info(this Microsoft.Extensions.Logging.ILogger logger, string message) =>
            Microsoft.Extensions.Logging.LoggerExtensions.LogInformation(logger, message);

        public static void Warning(this Microsoft.Extensions.Logging.ILogger logger, string message) =>
            Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(logger, message);

        /// <summary>
        /// Without a message, the exception's own Message is logged. If the exception is null too,
        /// the message is null.
        /// </summary>
        public static void Warning(this Microsoft.Extensions.Logging.ILogger logger, Exception exception, string message = null) =>
            Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(logger, exception, message ?? exception?.Message);

        public static void Error(this Microsoft.Extensions.Logging.ILogger logger, string message) =>
            Microsoft.Extensions.Logging.LoggerExtensions.LogError(logger, message);

        public static void Error(this Microsoft.Extensions.Logging.ILogger logger, Exception exception, string message) =>
            Microsoft.Extensions.Logging.LoggerExtensions.LogError(logger, exception, message);
    }

    public class LogServiceSink : ILogEventSink
    {
        private readonly ILogService _logService;

        public LogServiceSink(ILogService logService)
        {
            _logService = logService;
        }

        /// <summary>
        /// Each structured property is flattened to its rendered string form. The raw message
        /// template text is sent, not the rendered message, together with level and timestamp.
        /// </summary>
        public void Emit(LogEvent logEvent)
        {
            var properties = new Dictionary<string, string>();
            foreach (KeyValuePair<string, LogEventPropertyValue> item in logEvent.Properties)
            {
                properties.Add(item.Key, item.Value.ToString());
            }
#pragma warning disable CA1416
            var logEventDetails = new LogEventDetails
            {
                Level = logEvent.Level,
                Message = logEvent.MessageTemplate.Text,
                Timestamp = logEvent.Timestamp,
                Properties = properties
            };
#pragma warning restore CA1416
            _logService.LogToController(logEventDetails);
        }
    }
}
