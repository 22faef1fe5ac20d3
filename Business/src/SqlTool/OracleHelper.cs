/*
 * Wraps one Oracle connection and at most one pending transaction, using either a connection the
 * caller supplies or one built from the "DapperContext" connection string. Callers open the
 * connection, optionally starting a transaction, run work such as array-bound batch commands, and
 * then commit or roll back, with variants that also close the connection. Commit and rollback do
 * nothing unless the connection is open, and they clear the stored transaction so a later
 * BeginTransaction starts a new one.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Oracle.ManagedDataAccess.Client;


namespace SqlTool
{
    public class OracleHelper
    {
        protected OracleConnection _conn;
        /// <summary>
        /// Set only by BeginTransaction and cleared after commit or rollback; null means no
        /// transaction is pending.
        /// </summary>
        protected OracleTransaction trans;

        public OracleHelper(OracleConnection connn)
        {
            this._conn = connn;
        }

        /// <summary>
        /// Read once when the class is first used; if there is no "DapperContext" entry, the
        /// indexer returns null and reading ConnectionString throws.
        /// </summary>
        private static string connStr = ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString;
        public OracleHelper()
        {
            _conn = new OracleConnection(connStr);
        }

        /// <summary>
        /// 打开数据库_conn连接
        /// </summary>
        public void OpenConnection()
        {
            if (_conn != null && _conn.State == System.Data.ConnectionState.Closed)
            {
                _conn.Open();
            }
        }

        public void OpenAndBeginTransaction()
        {
            if (_conn != null && _conn.State == System.Data.ConnectionState.Closed)
            {
                _conn.Open();
            }

            // If the connection still is not open, BeginTransaction does nothing and trans stays
            // null.
            this.BeginTransaction();
        }

        public void BeginTransaction()
        {
            if (_conn != null && _conn.State == ConnectionState.Open)
            {
                trans = _conn.BeginTransaction();
            }
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void CloseConnection()
        {
            if (_conn != null && _conn.State == System.Data.ConnectionState.Open)
                _conn.Close();
        }

        public OracleConnection getConnection()
        {
            return _conn;
        }

        public void SaveAndClose()
        {
            // Returning early when the connection is not open leaves any stored transaction
            // untouched.
            if (_conn == null || _conn.State != ConnectionState.Open)
            {
                return;
            }
            if (trans != null)
            {
                trans.Commit();
                trans = null;
            }
           

             // The connection is closed even when no transaction was started.
             _conn.Close();
        }

        public void Save()
        {
            if (_conn == null || _conn.State != ConnectionState.Open)
            {
                return;
            }
            if (trans != null)
            {
                trans.Commit();
                trans = null;
            }
        }

        public void RollBackAndClose()
        {
            if (_conn == null || _conn.State != ConnectionState.Open)
            {
                return;
            }
            if (trans != null)
            {
                trans.Rollback();
                trans = null;
            }
            _conn.Close();
        }

        public void RollBack()
        {
            if (_conn == null || _conn.State != ConnectionState.Open)
            {
                return;
            }
            if (trans != null)
            {
                trans.Rollback();
                trans = null;
            }
        }
        public bool ExecuteSqlBatch(string mySql, List<OracleParameter> commandParameters, int batchSize)
        {
            using (OracleCommand cmd = _conn.CreateCommand())
            {

                cmd.CommandText = mySql;
                cmd.CommandType = CommandType.Text;
                // Parameters are matched to placeholders by name, not by the order they are added.
                cmd.BindByName = true;
                // Each parameter value is treated as an array of batchSize rows, so a single
                // ExecuteNonQuery runs the statement once per row; for example, batchSize 500 with
                // 500-element arrays processes 500 rows in one call.
                cmd.ArrayBindCount = batchSize;
                if (commandParameters != null)
                {
                    for (int i = 0; i < commandParameters.Count(); i++)
                    {
                        cmd.Parameters.Add(commandParameters[i]);
                    }
                }
                // rec is the total number of rows affected across all array rows, so true means at
                // least one row changed.
                int rec = cmd.ExecuteNonQuery();
                if (rec > 0) return true;
            }
            return false;

        }








    }
}
