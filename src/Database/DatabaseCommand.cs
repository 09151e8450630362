/*
 * Wraps a SqlCommand whose execution is left to subclasses, then turns the command's return value
 * and output parameters into a DatabaseResult. The constructor adds a RETURN_VALUE parameter
 * first, and callers add further parameters through Add or AddRange. Execute binds the connection,
 * sets the timeout, calls ExecuteSqlCommand, and only then reads the return value and outputs. Any
 * failure inside that sequence is rethrown as a DatabaseException carrying the command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Infrastructure.Core.Database.Parameters;
using Infrastructure.Core.Helpers;

namespace Infrastructure.Core.Database
{
    public abstract class DatabaseCommand : IDisposable
    {
        private readonly SqlCommand mySqlCommand;

        /// <summary>
        /// Must finish with the command before returning, including closing any reader, because
        /// return values and output parameters are filled only after that.
        /// </summary>
        protected abstract DatabaseResult ExecuteSqlCommand(SqlCommand sqlCommand);

        protected DatabaseCommand(string commandText, CommandType commandType)
        {
            mySqlCommand = new SqlCommand { CommandType = commandType, CommandText = commandText };
            // Captures the procedure's return code for SetResultType, where 0 means success.
            var pRet = new SqlParameter("RETURN_VALUE", SqlDbType.BigInt);
            pRet.SqlDbType = SqlDbType.BigInt;
            pRet.Size = 8;
            pRet.Direction = ParameterDirection.ReturnValue;
            pRet.Value = 0;
            mySqlCommand.Parameters.Add(pRet);
        }

        public void Add(DatabaseParameter dbParameter)
        {
            mySqlCommand.Parameters.Add(dbParameter.ToSqlParameter());
        }

        public void AddRange(IEnumerable<DatabaseParameter> paramArray)
        {
            foreach (var parameterObject in paramArray)
            {
                mySqlCommand.Parameters.Add(parameterObject.ToSqlParameter());
            }
        }

        public DatabaseResult Execute(IDatabaseConnection dbConnection, int timeout)
        {
            ExceptionHelper.ThrowArgumentNullException(dbConnection, "dbConnection");

            SqlCommand sqlCommand = null;
            try
            {
                sqlCommand = ToSqlCommand(timeout);
                sqlCommand.Connection = dbConnection.SqlConnection;

                var result = ExecuteSqlCommand(sqlCommand);

                // These run after execution because the return and output values are only read
                // back from the command at that point.
                SetResultType(result);
                ReadOutputVariables(result);

                return result;
            }
            catch (Exception ex)
            {
                throw new DatabaseException("QueryCommand failed execution. See InnerException for details.", ex, sqlCommand);
            }
        }

        /// <summary>
        /// Sets the timeout on the single wrapped command and returns it: 0 or a negative value
        /// gives 60 seconds, and 15 gives 15. Repeated calls reuse the same command with its
        /// parameters.
        /// </summary>
        public SqlCommand ToSqlCommand(int timeout)
        {
            if (timeout > 0) mySqlCommand.CommandTimeout = timeout;
            else mySqlCommand.CommandTimeout = 60;
            return mySqlCommand;
        }

        protected void SetResultType(DatabaseResult result)
        {
            //this should return 0, if not then we have some sort of handled error
            if (Convert.ToInt64(mySqlCommand.Parameters["RETURN_VALUE"].Value) != 0)
                result.DatabaseResultType = eDatabaseResultType.HandledError;
            else
                result.DatabaseResultType = eDatabaseResultType.Ok;
        }

        protected void ReadOutputVariables(DatabaseResult result)
        {
            //walk the parameters and if an output parameter add it to the result output variables
            foreach (SqlParameter tmpParm in mySqlCommand.Parameters)
            {
                // Copies only Output and InputOutput parameters, keyed by ParameterName. DBNull
                // becomes null, and the return value is left out.
                if (tmpParm.Direction == ParameterDirection.Output || tmpParm.Direction == ParameterDirection.InputOutput)
                {
                    //output variable
                    if (DBNull.Value.Equals(tmpParm.Value))
                    {
                        result.OutputVariables.Add(tmpParm.ParameterName, null);
                    }
                    else
                    {
                        result.OutputVariables.Add(tmpParm.ParameterName, tmpParm.Value);
                    }
                }
            }
        }

        public virtual void Dispose()
        {
            mySqlCommand.Dispose();
        }
    }
}
