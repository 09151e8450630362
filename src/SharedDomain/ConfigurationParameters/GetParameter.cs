/*
 * Reads one configuration parameter as type T by delegating to the injected repository. Not-found
 * and wrong-type exceptions pass through unchanged.
 */
namespace Infrastructure.Core.SharedDomain.ConfigurationParameters
{
    using Infrastructure.Core.SharedDomain.ConfigurationParameters.Repositories;

    public class GetParameter
    {
        private readonly ConfigurationParametersRepository configurationParametersRepository;

        public GetParameter(ConfigurationParametersRepository configurationParametersRepository)
        {
            this.configurationParametersRepository = configurationParametersRepository;
        }

        public virtual T Execute<T>(GenParameterId parameterId)
        {
            return configurationParametersRepository.GetParameterValue<T>(parameterId);
        }
    }
}
