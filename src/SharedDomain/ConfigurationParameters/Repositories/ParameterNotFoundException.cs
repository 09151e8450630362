/*
 * Exception raised when a requested configuration parameter has no value. It exposes the requested
 * id in a public read-only field.
 */
namespace Infrastructure.Core.SharedDomain.ConfigurationParameters.Repositories
{
    using System;

    public class ParameterNotFoundException : Exception
    {
        public readonly GenParameterId ParameterId;

        public ParameterNotFoundException(GenParameterId parameterId)
        {
            ParameterId = parameterId;
        }
    }
}
