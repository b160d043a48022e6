/*
 * Forwards exceptions and events to an optional inner logging service, and does nothing when none
 * was given.
 */
using System;
using RenraLin.Logging.Abstractions;
using System.Collections.Generic;

namespace RenraLin.Logging
{
    public class BaseLoggingService : ILoggingService
    {
        protected readonly ILoggingService _loggingService;

        public BaseLoggingService(ILoggingService loggingService = null)
        {
            _loggingService = loggingService;
        }

        public virtual void LogEvent(string name, IDictionary<string, string> properties = null)
        {
            _loggingService?.LogEvent(name, properties);
        }

        public virtual void LogEvent(string name, string param, string value)
        {
            // The single pair becomes a one-entry dictionary and goes through the virtual
            // dictionary overload, so an override there also sees these calls.
            LogEvent(name, new Dictionary<string,string>{ {param, value} });
        }

        public virtual void LogException(Exception exception, IDictionary<string, string> properties = null)
        {
            // A null exception is dropped here and never reaches the inner service.
            if(exception != null)
                _loggingService?.LogException(exception, properties);
        }
    }
}
