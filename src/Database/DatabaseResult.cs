/*
 * Carries the outcome of a database call as a data contract: a result type, output variables keyed
 * by parameter name, a DataSet and an exception. Assigning ResultSet renames the later tables when
 * the first table is a single-column TableName list. Dispose releases the DataSet and drops the
 * output variables.
 */
using System;
using System.Collections;
using System.Data;
using System.Runtime.Serialization;

namespace Infrastructure.Core.Database
{
    [DataContract]
    public class DatabaseResult : IDataBaseResult, IDisposable
    {
        #region Fields

        private Exception myException;
        private Hashtable myOutputVariables;
        private eDatabaseResultType myDatabaseResultType;
        private DataSet myResultSet;
        private bool Disposed;

        #endregion

        #region Properties

        [DataMember]
        public eDatabaseResultType DatabaseResultType { get { return myDatabaseResultType; } set { myDatabaseResultType = value; } }

        [DataMember]
        public Hashtable OutputVariables { get { return myOutputVariables; } set { myOutputVariables = value; } }

        [DataMember]
        public DataSet ResultSet
        {
            get { return myResultSet; }
            set
            {
                myResultSet = value;
                AssignTableNames();
            }
        }

        [DataMember]
        public Exception Exception { get { return myException; } set { myException = value; } }

        public DateTime TimeStamp
        {
            get
            {
                if (myOutputVariables == null)
                    return DateTime.Now;

                return myOutputVariables["@TimeStamp"] != null ? ((DateTime)myOutputVariables["@TimeStamp"]) : DateTime.Now;
            }
        }

        #endregion

        #region Public Methods

        public bool HasRows(string tableName)
        {
            return (myResultSet != null && myResultSet.Tables.Count > 0 && myResultSet.Tables.IndexOf(tableName) >= 0 &&
                    myResultSet.Tables[tableName].Rows.Count > 0);
        }

        public bool HasRows(byte tableIndex)
        {
            return (myResultSet != null && myResultSet.Tables.Count > tableIndex && myResultSet.Tables[tableIndex].Rows.Count > 0);
        }

        #endregion

        private void AssignTableNames()
        {
            if (myResultSet == null) return;
            if (myResultSet.Tables.Count == 0) return;
            // Renaming needs a names table plus at least one data table.
            if (myResultSet.Tables.Count <= 1) return;

            AssignMappingTableNames((myResultSet.Tables[0]));
        }
		
        /// <summary>
        /// Example: a first table with one TableName column holding Orders and Lines, followed by
        /// two data tables, names Tables[1] Orders and Tables[2] Lines. Name rows beyond the last
        /// table are ignored.
        /// </summary>
        private void AssignMappingTableNames(DataTable names)
        {
            if (names.Columns.Count > 1)
                return;
            if (names.Columns[0].ColumnName.ToLower() != "tablename")
                return;

	        for (int i = 0; i < names.Rows.Count; i++)
	        {
				if(myResultSet.Tables.Count > i+1)
                   myResultSet.Tables[i+1].TableName = names.Rows[i]["TableName"].ToString();
	        }
        }

        /// <summary>
        /// Assumes at least one table with at least one row; otherwise the indexer throws.
        /// </summary>
        public DataRow UniqueRow()
        {
            return ResultSet.Tables[0].Rows[0];
        }

        public DataRowCollection Rows()
        {
            return ResultSet.Tables[0].Rows;
        }

        public DatabaseResult()
        {
            myOutputVariables = new Hashtable();
        }

        /// <summary>
        /// Repeated calls return early through the Disposed flag. Afterwards, TimeStamp falls back
        /// to the current time.
        /// </summary>
        public void Dispose()
        {
            if (Disposed)
                return;

            if (myResultSet != null)
                myResultSet.Dispose();

            myOutputVariables = null;
            Disposed = true;
        }
    }
}
