/*
 * Reads one parameter value from dbo.Gen_Parameter_Value and returns it as the requested type. It
 * throws ParameterNotFoundException when the query yields null, and ValueIncorrectTypeException
 * when the value cannot become T.
 */
namespace Infrastructure.Core.SharedDomain.ConfigurationParameters.Repositories
{
    using System;

    using Infrastructure.Core.Database;

    public class ConfigurationParametersRepositorySql : ConfigurationParametersRepository
    {
        private readonly ConnectionProvider connectionProvider;

        public ConfigurationParametersRepositorySql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        public T GetParameterValue<T>(GenParameterId parameterId)
        {
            var value = connectionProvider.QueryScalar<object>(
                "select Value from dbo.Gen_Parameter_Value where ParamId = @ParamId",
                new { ParamId = parameterId });

            // A null result is treated as a missing parameter, before any type handling.
            if (value == null)
            {
                throw new ParameterNotFoundException(parameterId);
            }

            try
            {
                // bool is converted rather than unboxed, so a stored integer 1 or the string
                // "True" becomes true. Every other T must match the boxed type exactly; for
                // example, an int value read as long throws, and the throw is reported as
                // ValueIncorrectTypeException.
                if (typeof(T).ToString() == typeof(bool).ToString())
                {
                    return (T)(object)Convert.ToBoolean(value);
                }

                return (T)value;
            }
            catch (Exception)
            {
                throw new ValueIncorrectTypeException(parameterId, value.GetType(), typeof(T));
            }
        }
    }
}
