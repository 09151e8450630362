/*
 * Caches method results in Redis as JSON strings, keyed by class name, method name and serialized
 * arguments. CreateCacheFor wraps a repository in a Castle class proxy that carries a
 * DbCacheInterceptor. The get, save and delete methods all reach Redis through GetDatabase, which
 * reopens the one shared multiplexer when it is missing or disconnected. Reads, writes and deletes
 * agree on an entry only when they are given the same name, method and arguments.
 */
using System;
using System.Configuration;
using System.Linq;
using Castle.DynamicProxy;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using StackExchange.Redis;

namespace Infrastructure.Core.Database.Cache
{
	public static class DbCache
	{
		private const string DbPort = "6379";
		private static ConnectionMultiplexer redisConnection;
		private static readonly object ConnectionLock = new object();

		public static bool IsActive
		{
			// A missing setting gives false, since Convert.ToBoolean returns false for null; any
			// text other than true or false throws.
			get { return Convert.ToBoolean(ConfigurationManager.AppSettings["DbCacheEnabled"]); }
		}

		public static T CreateCacheFor<T>(params object[] repositoryConstructorArguments) where T : class
		{
			var generator = new ProxyGenerator();
			// A class proxy passes these arguments to a matching constructor of T, and Castle
			// intercepts only virtual members.
			return generator.CreateClassProxy(
				typeof(T),
				repositoryConstructorArguments,
				new DbCacheInterceptor()) as T;
		}

		public static RedisValue GetValueFor(string className, string classMethod, object[] parameters)
		{
			var database = GetDatabase();
			return database.StringGet(GetKeyFor(className, classMethod, parameters));
		}

		public static T GetValueFor<T>(string className, string classMethod, object[] parameters)
		{
			var database = GetDatabase();
			var result = database.StringGet(GetKeyFor(className, classMethod, parameters));

			// A missing key yields a null RedisValue, which gives the default of T.
			return result.IsNull ? default(T) : (T) JsonConvert.DeserializeObject(result, typeof (T));
		}

		/// <summary>
		/// Values expire after expirationInSeconds, one second by default; the TimeSpan arguments
		/// are days, hours, minutes and seconds.
		/// </summary>
		public static void SaveValueFor(string className, string classMethod, object[] parameters, object results, int expirationInSeconds = 1)
		{
			var database = GetDatabase();
			var timeSpan = new TimeSpan(0, 0, 0, expirationInSeconds);

			database.StringSet(
				key: GetKeyFor(className, classMethod, parameters),
				value: AsJson(results),
				expiry: timeSpan);
		}

		public static void DeleteEntryFor(string className, string classMethod, object[] parameters)
		{
			var database = GetDatabase();
			database.KeyDelete(GetKeyFor(className, classMethod, parameters));
		}

		public static void DeleteEntriesFor(Type classType)
		{
			var database = GetDatabase();
			var name = classType.Name + "*";

			// redisConnection is read directly here because the GetDatabase call above has just
			// opened it. A pattern such as "UserRepository*" matches any key that starts with the
			// type's simple name, on each endpoint.
			foreach (var serverEndPoint in redisConnection.GetEndPoints())
			{
				var server = redisConnection.GetServer(serverEndPoint);
				var keysToDelete = server.Keys(database.Database, name).ToArray();
				database.KeyDeleteAsync(keysToDelete);
			}
		}

		private static void OpenConnection()
		{
			// Reconnects whenever the shared multiplexer is absent or disconnected, one thread at a
			// time, disposing the disconnected one.
			lock (ConnectionLock)
			{
				if (redisConnection != null && redisConnection.IsConnected)
					return;
				if (redisConnection != null)
					redisConnection.Dispose();

				// The port falls back to 6379 when DbCachePort is absent, and the password becomes
				// empty when DbCacheAuth is absent.
				var port = Convert.ToInt32(ConfigurationManager.AppSettings["DbCachePort"] ?? DbPort);
				var configurationOptions = new ConfigurationOptions();
				configurationOptions.EndPoints.Add(ConfigurationManager.AppSettings["DbCacheHost"], port);
				configurationOptions.Password = ConfigurationManager.AppSettings["DbCacheAuth"] ?? string.Empty;

				redisConnection = ConnectionMultiplexer.Connect(configurationOptions, null);
			}
		}

		private static IDatabase GetDatabase()
		{
			OpenConnection();
			return redisConnection.GetDatabase();
		}

		private static string GetKeyFor(string className, string method, object[] parameters)
		{
			var safeParameters = parameters ?? new object[] { };
			var auxiliarParams = ParametersAsString(safeParameters);

			// For className Repo, method Get and arguments 5 and "a", the key is "Repo-Get-5-_a_";
			// with no arguments it ends in a bare hyphen, as in "Repo-Get-".
			return string.Format("{0}-{1}-{2}", className, method, auxiliarParams);
		}

		private static string ParametersAsString(object[] parametersToParse)
		{
			return  string.Join("-", parametersToParse.Select(x => SerializedValue(x)));			
		}

		private static string SerializedValue(object parameter)
		{
			const string separator = "_";
			// Primitives use ToString, e.g. 5 becomes "5"; other values, null among them, use JSON
			// with colons, spaces and quotes replaced by "_".
			return parameter != null && parameter.GetType().IsPrimitive
				? parameter.ToString()
				: AsJson(parameter).Replace(":", separator).Replace(" ", separator).Replace("\"", separator);
		}

		private static string AsJson(object content)
		{
			// Keys and stored values both use these settings: no indentation, camel-case property
			// names and enums written by name, so changing them changes the keys.
			return JsonConvert.SerializeObject(
				value: content,
				formatting: Formatting.None,
				settings: new JsonSerializerSettings
				{
					ContractResolver = new CamelCasePropertyNamesContractResolver(),
					Converters = new[] { new StringEnumConverter() }
				});
		}
	}
}
