/*
 * Reads the enterprise configuration, which here is only the currency, through the injected
 * ConnectionProvider. The currency comes from the Gen_Ejercicios row whose date range contains
 * today.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl.Repositories
{
    using System.Linq;

    using Infrastructure.Core.Database;
    using Infrastructure.Core.Time;

    public class EnterpriseRepositorySql
    {
        private readonly ConnectionProvider connectionProvider;
        
        public EnterpriseRepositorySql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        public EnterpriseConfiguration GetConfiguration()
        {
            // The local date is passed as @Date. If no row covers it, the SQL moves @Date back one
            // year at a time and retries until Moneda is found. First() takes the single row that
            // the final select returns.
            var currentDate = UtcDateTime.Today.ToLocalTime().Date;
            return connectionProvider.Query<EnterpriseConfiguration>(@"
                declare	@Currency char(3)

		        select	@Currency = Moneda
		        from	dbo.Gen_Ejercicios
		        where	( @Date between FechaInicial and FechaFinal )
		
		        while @Currency is null begin
			        set @Date = DATEADD(year, -1, @Date) 
			
			        select	@Currency = Moneda
			        from	dbo.Gen_Ejercicios
			        where	( @Date between FechaInicial and FechaFinal )
		        end 

		        select @Currency as Currency", new { Date = currentDate }).First();
        }
    }
}
