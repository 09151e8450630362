/*
 * Base description of a stored-procedure parameter: name, SQL type, nullability, direction and a
 * stored value, which ToSqlParameter turns into an ADO.NET SqlParameter. Subclasses supply the
 * value through DatabaseParameter<T> and the size through GetByteSize.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Infrastructure.Core.Database.Parameters
{
    public class DatabaseParameter
    {
        /// <summary>
        /// A single shared, mutable instance for the return-value slot. Its name has no "@" and
        /// passes the constructor only because of the return_value rule.
        /// </summary>
        public static IntParameter ReturnValue = new IntParameter("RETURN_VALUE")
        {
            Direction = ParameterDirection.ReturnValue,
            IsNullable = false,
            Value = 0
        };

        private readonly string myName;
        protected SqlDbType myDbType;
        protected Object myValue;

        public string Name
        {
            get { return myName; }
        }

        public bool IsNullable { get; set; }

        public ParameterDirection Direction { get; set; }

        public DatabaseParameter(string name, SqlDbType dbType, bool isNullable, ParameterDirection direction)
        {
            Helpers.ExceptionHelper.ThrowArgumentNullException(name, "name");
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException(@"Parameter name cannot be empty or only spaces.", name);
            }

            // The name must start with "@" unless it equals "return_value" ignoring case, so
            // "RETURN_VALUE" passes and "LicenseId" throws.
            if ((String.Compare("return_value", name, true) != 0) && !name.StartsWith("@"))
            {
                throw new ArgumentException("Parameter name requires to start with '@'.");
            }
            myName = name;
            Direction = direction;
            myDbType = dbType;
            IsNullable = isNullable;
        }

        protected virtual int GetByteSize()
        {
            return 0;
        }

        public virtual SqlParameter ToSqlParameter()
        {
            // GetByteSize supplies the size argument, and the base returns 0.
            var sqlParameter = new SqlParameter(myName, myDbType, GetByteSize());
            sqlParameter.Value = myValue;
            sqlParameter.Direction = Direction;
            sqlParameter.IsNullable = IsNullable;

            return sqlParameter;
        }
    }
}
