/*
 * Holds one enterprise database's host, catalog name, user and stored password, and formats them
 * into a SQL Server connection string.
 */
using System;

namespace Infrastructure.Core.Database
{
	public class EnterpriseConnectionData
	{
		private const string ConnectionTemplate = "Data Source={0};Initial Catalog={1};User Id={2};Password={3};";
		private readonly string name;
		private readonly string user;
		private readonly string passwd;
		private readonly string host;

		public EnterpriseConnectionData(string name, string user, string passwd, string host)
		{
			this.name = name;
			this.user = user;
			this.passwd = passwd;
			this.host = host;
		}

		private string DecodedPassword()
		{
			// The stored password is passed with the user name to PasswordDecode.Decode each time
			// the connection string is built.
			return PasswordDecode.Decode(passwd, user);
		}

		public String ConnectionString() 
		{
			return string.Format(
				ConnectionTemplate,
				host,
				name,
				user,
				DecodedPassword());
		}
  }
}
