/*
 * Exception that carries a HealthStatus and key/value details in Data, so a health check can
 * report why it failed.
 */
using System;

namespace Infrastructure.Core.Monitoring
{
    public class HealthStatusException : Exception
    {
        public HealthStatus HealthStatus { get; private set; }

        public HealthStatusException(HealthStatus status, Exception innerException = null)
            : base(string.Empty, innerException)
        {
            HealthStatus = status;
        }

        public void AddData(string key, object value)
        {
            // Exception.Data.Add rejects a duplicate key.
            Data.Add(key, value);
        }
    }
}
