/*
 * Adds a typed Value to DatabaseParameter. Null is stored as DBNull and DBNull reads back as
 * default(T), and null is refused when the parameter is not nullable.
 */
using System;
using System.Data;

namespace Infrastructure.Core.Database.Parameters
{
    public class DatabaseParameter<T> : DatabaseParameter
    {
        public virtual T Value
        {
            get
            {
                // A DBNull stored by SetValue reads back as default(T), so an IntParameter set to
                // null returns null.
                if (Convert.DBNull.Equals(myValue))
                {
                    return default(T);
                }

                return (T)myValue;
            }

            set { SetValue(value); }
        }

        public DatabaseParameter(string name, T value, SqlDbType dbType, bool isNullable, ParameterDirection direction)
            : base(name, dbType, isNullable, direction)
        {
            // The base constructor has already set IsNullable, which SetValue checks.
            SetValue(value);
        }

        public DatabaseParameter(string name, SqlDbType dbType, bool isNullable = false, ParameterDirection direction = ParameterDirection.Input)
            : base(name, dbType, isNullable, direction)
        {
        }

        protected void SetValue(T value)
        {
            // IsNullable is read at call time, so if it is cleared later, the next null assignment
            // throws.
            if (!IsNullable && value == null)
            {
                throw new NoNullAllowedException("Parameter value 'null' is not accepted if IsNullable is false.");
            }

            if (value == null)
            {
                myValue = DBNull.Value;
                return;
            }

            myValue = value;
        }
    }
}
