// Stand-in for Oracle's ODP.NET client (Oracle.DataAccess.Client), which can't be had here.
// Only the members that UnholdEmployee calls; each hands on to Npgsql against PostgreSQL.
// Npgsql takes the ':NAME' placeholders and ':'-prefixed parameter names as they are.
using System;
using System.Data;
using Npgsql;

namespace Oracle.DataAccess.Client
{
    public class OracleConnection
    {
        internal readonly NpgsqlConnection Connection;

        public OracleConnection(string connectionString)
        {
            Connection = new NpgsqlConnection(connectionString);
        }

        public ConnectionState State
        {
            get { return Connection.State; }
        }

        public void Open()
        {
            Connection.Open();
        }

        public void Close()
        {
            Connection.Close();
        }

        public OracleTransaction BeginTransaction()
        {
            return new OracleTransaction(Connection.BeginTransaction());
        }
    }

    public class OracleTransaction
    {
        private readonly NpgsqlTransaction transaction;

        internal OracleTransaction(NpgsqlTransaction transaction)
        {
            this.transaction = transaction;
        }

        public void Commit()
        {
            transaction.Commit();
        }

        public void Rollback()
        {
            transaction.Rollback();
        }
    }

    public class OracleParameter : NpgsqlParameter
    {
        // A null value binds SQL NULL, as Oracle's client does.
        public OracleParameter(string parameterName, object value)
            : base(parameterName, value ?? DBNull.Value)
        {
        }
    }

    public class OracleCommand
    {
        internal readonly NpgsqlCommand Command;

        public OracleCommand(string commandText, OracleConnection connection)
        {
            Command = new NpgsqlCommand(commandText, connection.Connection);
        }

        public NpgsqlParameterCollection Parameters
        {
            get { return Command.Parameters; }
        }

        public int ExecuteNonQuery()
        {
            return Command.ExecuteNonQuery();
        }
    }

    public class OracleDataAdapter
    {
        private readonly NpgsqlDataAdapter adapter;

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            adapter = new NpgsqlDataAdapter(selectCommand.Command);
        }

        public int Fill(DataSet dataSet)
        {
            return adapter.Fill(dataSet);
        }
    }
}
