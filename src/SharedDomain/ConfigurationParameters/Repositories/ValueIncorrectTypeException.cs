/*
 * Reports a parameter whose stored value could not become the requested type. ParameterType is the
 * runtime type of the stored value, and ExpectedType is the T the caller asked for.
 */
namespace Infrastructure.Core.SharedDomain.ConfigurationParameters.Repositories
{
    using System;

    public class ValueIncorrectTypeException : Exception
    {
        public readonly GenParameterId ParameterId;

        public readonly Type ParameterType;

        public readonly Type ExpectedType;

        public ValueIncorrectTypeException(GenParameterId parameterId, Type parameterType, Type expectedType)
        {
            ParameterId = parameterId;
            ParameterType = parameterType;
            ExpectedType = expectedType;
        }
    }
}
