/*
 * Runs SQL over one connection that is created on first use and reused by every later call. Each
 * public query or statement method goes through command, which binds the given parameters and
 * opens the connection again if it has been closed. The transaction lives in the trans field
 * between calls, so Trans_Begin must come before Trans_Commit. Trans_Rollback and closecon check
 * for null and can be called when nothing has been opened.
 */
using System;
using System.Data;
using System.Configuration;

using Oracle.DataAccess.Client;

namespace UnholdEmployee
{
    /// <summary>
    /// Data access of the batch. One connection per instance, opened when first needed; its
    /// connection string is the "HRMS" entry of the application's connectionStrings.
    /// </summary>
    class operation
    {
        private OracleConnection con;
        private OracleTransaction trans;

        /// <summary>
        /// Creates the connection only on the first call. After that it reopens the same object
        /// whenever its state is not Open, so calls made after closecon still work.
        /// </summary>
        private OracleConnection opencon()
        {
            if (con == null)
                con = new OracleConnection(ConfigurationManager.ConnectionStrings["HRMS"].ConnectionString);
            if (con.State != ConnectionState.Open)
                con.Open();
            return con;
        }

        private OracleCommand command(string query, OracleParameter[] param)
        {
            OracleCommand cmd = new OracleCommand(query, opencon());
            foreach (OracleParameter p in param)
                cmd.Parameters.Add(p);
            return cmd;
        }

        public DataSet DTSET(string query)
        {
            // With no parameters passed, params yields an empty array, so the loop in command adds
            // nothing.
            return DTSETParamExec(query);
        }

        public DataSet DTSETParamExec(string query, params OracleParameter[] param)
        {
            DataSet ds = new DataSet();
            new OracleDataAdapter(command(query, param)).Fill(ds);
            return ds;
        }

        public void QueryParamExec(string query, params OracleParameter[] param)
        {
            command(query, param).ExecuteNonQuery();
        }

        public void Trans_Begin()
        {
            trans = opencon().BeginTransaction();
        }

        public void Trans_Commit()
        {
            trans.Commit();
            // Clearing the field makes a later Trans_Rollback do nothing instead of acting on a
            // finished transaction.
            trans = null;
        }

        public void Trans_Rollback()
        {
            // Without this check, calling Rollback with no transaction begun would throw a
            // NullReferenceException.
            if (trans != null)
                trans.Rollback();
            trans = null;
        }

        public void closecon()
        {
            if (con != null)
                con.Close();
        }
    }
}
