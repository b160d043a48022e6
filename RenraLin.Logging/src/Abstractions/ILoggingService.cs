/*
 * Defines a logging contract: one call records an exception, and two record named events with
 * either a property map or one name-value pair.
 */
using System;
using System.Collections.Generic;

namespace RenraLin.Logging.Abstractions
{
    public interface ILoggingService
    {
        void LogException(Exception exception, IDictionary<string, string> properties = null);

        void LogEvent(string name, IDictionary<string, string> properties = null);

        void LogEvent(string name, string param, string value);
    }
}
