/*
 * Static helpers that run MySQL statements against one connection string shared by the whole
 * process. SetConnectionString must be called first. Each query method then opens its own
 * connection, copies the caller's parameter list onto a new command, runs it, and closes the
 * connection before returning. GetTableRow builds on GetAllTableRows, which reads the full result
 * into memory so that the returned view outlives the connection.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using System.Data;

namespace WordPressUploader.IxneTra
{
    public class DataManager
    {
        /// <summary>
        /// Assigned only by the SetConnectionString overloads, so it stays null until one of them
        /// runs.
        /// </summary>
        public static string ConnectionString
        {
            get;
            private set;
        }

        /// <summary>
        /// Values are inserted as given: host db1, user u and password p give "server=db1;user
        /// id=u;Password=p;". There is no default database, so queries must name the database
        /// themselves.
        /// </summary>
        public static void SetConnectionString(string host, string username, string password) {
            ConnectionString = String.Format("server={0};user id={1};Password={2};", host, username, password);
        }

        public static void SetConnectionString(string host, string username, string password, string database)
        {
            ConnectionString = String.Format("server={0};user id={1};Password={2};database={3}", host, username, password, database);
        }

        /// <summary>
        /// Returns ExecuteNonQuery's count of affected rows; a null parameter list runs the query
        /// with no parameters.
        /// </summary>
        public static int execQuery(string query, List<MySqlParameter> parameters)
        {
            using (MySqlConnection con = new MySqlConnection(ConnectionString))
            {
                con.Open();
                MySqlCommand mCommand = new MySqlCommand(query, con);
                if (parameters != null)
                {
                    foreach (MySqlParameter parameter in parameters)
                    {
                        mCommand.Parameters.Add(parameter);
                    }
                }

                int retVal = mCommand.ExecuteNonQuery();
                con.Close();
                return retVal;
            }
        }

        public static int execScalarQuery(string query, List<MySqlParameter> parameters)
        {
            using (MySqlConnection con = new MySqlConnection(ConnectionString))
            {
                con.Open();
                MySqlCommand mCommand = new MySqlCommand(query, con);
                if (parameters != null)
                {
                    foreach (MySqlParameter parameter in parameters)
                    {
                        mCommand.Parameters.Add(parameter);
                    }
                }
                // ExecuteScalar gives the first column of the first row and its text is parsed. A
                // non-numeric value throws FormatException, and a query with no rows gives null,
                // which throws on ToString.
                int retVal = Int32.Parse(mCommand.ExecuteScalar().ToString());
                con.Close();

                return retVal;
            }
        }
        public static DataView GetAllTableRows(string query, List<MySqlParameter> parameters)
        {
            using (MySqlConnection con = new MySqlConnection(ConnectionString))
            {
                con.Open();
                MySqlCommand mCommand = new MySqlCommand(query, con);
                if (parameters != null)
                {
                    foreach (MySqlParameter parameter in parameters)
                    {
                        mCommand.Parameters.Add(parameter);
                    }
                }
                DataTable retVal = new DataTable();
                // Load reads the whole result while the connection is still open, so the view
                // returned below stays usable after the connection closes.
                retVal.Load(mCommand.ExecuteReader());
                mCommand.Dispose();
                con.Close();
                return retVal.AsDataView();
            }
        }

        public static DataRowView GetTableRow(string qry, List<MySqlParameter> parameters)
        {
             try
            {
                DataRowView returnValue;
                DataView dt = GetAllTableRows(qry, parameters);
                // An empty result returns null instead of throwing; with several rows only the
                // first is kept.
                if (dt.Count > 0)
                {
                    returnValue = dt[0];
                }
                else
                {
                    returnValue = null;
                }
                dt.Dispose();
                return returnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

       
    }
}
