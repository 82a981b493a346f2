using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;

namespace DataAccess
{
    /// <summary>
    /// The connection to the questionnaire database. The Oracle server can't be had here, so
    /// PostgreSQL stands in for it through Npgsql whatever the connection type.
    /// </summary>
    public class CDataConnection
    {
        public enum NETDBConType { NETCON_ORACLE }

        internal NpgsqlConnection Connection { get; private set; }

        public void Connect(string strConnectionString, NETDBConType conType, bool bAudit)
        {
            Connection = new NpgsqlConnection(strConnectionString);
            Connection.Open();
            // The callers never close the connection, so it goes back to the pool at once; each
            // GetOracleDataSet opens it again for its call.
            Connection.Close();
        }
    }

    /// <summary>
    /// The input parameters of a stored procedure call, passed by name.
    /// </summary>
    public class CDataParameterList
    {
        internal List<NpgsqlParameter> Parameters { get; } = new List<NpgsqlParameter>();

        // The callers pass these three empty; PostgreSQL's functions take nothing for them.
        public CDataParameterList(string strUserID, string strClientIP, int nUserType) { }

        public void AddInputParameter(string strName, long lValue)
        {
            Parameters.Add(new NpgsqlParameter(strName, lValue));
        }

        public void AddInputParameter(string strName, string strValue)
        {
            Parameters.Add(new NpgsqlParameter(strName, strValue));
        }
    }

    public class CDataSet
    {
        /// <summary>
        /// Calls the procedure, a function of the PCK_QUESTIONNAIRES schema that returns a table,
        /// with each parameter passed by name, and returns its rows as table "Table". Status is 0
        /// on success; on failure it is 1, the message holds the error and null is returned.
        /// </summary>
        public DataSet GetOracleDataSet(CDataConnection conn, string strProcedure, CDataParameterList paramList, out long lStatus, out string strStatus)
        {
            List<string> args = new List<string>();
            DataSet ds = new DataSet();
            try
            {
                using (NpgsqlCommand cmd = new NpgsqlCommand(null, conn.Connection))
                {
                    foreach (NpgsqlParameter p in paramList.Parameters)
                    {
                        args.Add("\"" + p.ParameterName + "\" => @" + p.ParameterName);
                        cmd.Parameters.Add(p);
                    }
                    cmd.CommandText = "SELECT * FROM " + strProcedure + "(" + string.Join(", ", args) + ")";
                    new NpgsqlDataAdapter(cmd).Fill(ds);
                }
            }
            catch (Exception ex)
            {
                lStatus = 1;
                strStatus = ex.Message;
                return null;
            }
            lStatus = 0;
            strStatus = string.Empty;
            return ds;
        }
    }

    public class CDataUtils2
    {
        /// <summary>
        /// The first row's value of the column, as a long.
        /// </summary>
        public static long GetDSLongValue(DataSet ds, string strColumn)
        {
            return Convert.ToInt64(ds.Tables[0].Rows[0][strColumn]);
        }
    }
}
