/*
 * Fetches a configuration parameter's value, typed as the T the caller chooses.
 */
namespace Infrastructure.Core.SharedDomain.ConfigurationParameters.Repositories
{
    public interface ConfigurationParametersRepository
    {
        T GetParameterValue<T>(GenParameterId parameterId);
    }
}
