namespace Infrastructure.Core.Database
{
	/// <summary>
	/// The central database, from the application configuration, where a company's connector is
	/// expected.
	/// </summary>
	public class DatabaseConnectorCentralAsEnterprise : DatabaseConnectorCentral
	{
	}
}
