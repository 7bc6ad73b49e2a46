/*
 * Runs raw SQL text on the connection of an NHibernate session, wrapped as ActiveRecord queries.
 * Each class stores the SQL in CommandText and passes the type to the base query, and the session
 * arrives when Execute is called. The classes differ only in what they return: a filled DataSet,
 * null, an open data reader, or a single value.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Castle.ActiveRecord;

namespace ASPNET.StarterKit.Portal.Model
{
    #region "Execute queries generators..."
    public class SqlExecuteDataSet : ActiveRecordBaseQuery
    {
        private string _commandText;
        public SqlExecuteDataSet(string commandText, Type type) : base(type)
        {
            _commandText = commandText;
        }

        /// <summary>
        /// Execute reads this property only when it runs, so setting it after construction changes
        /// the SQL that is sent.
        /// </summary>
        public string CommandText
        {
            get => _commandText;
            set => _commandText = value;
        }

        public override object Execute(NHibernate.ISession session)
        {
            // The cast throws InvalidCastException unless the session's connection is a
            // SqlConnection, so this query works only on SQL Server.
            SqlConnection connection = (SqlConnection)session.Connection;

            SqlDataAdapter adapter = new SqlDataAdapter(CommandText, connection);
            DataSet dataSet = new DataSet();
            // Fill puts each result set into its own table in the DataSet.
            adapter.Fill(dataSet);

            return dataSet;
        }
    }

    public class SqlExecuteNonQuery : ActiveRecordBaseQuery
    {
        private string _commandText;
        public SqlExecuteNonQuery(string commandText, Type type) : base(type)
        {
            _commandText = commandText;
        }
        public string CommandText
        {
            get => _commandText;
            set => _commandText = value;
        }

        public override object Execute(NHibernate.ISession session)
        {
            IDbCommand command = session.Connection.CreateCommand();
            command.CommandText = CommandText;
            command.ExecuteNonQuery();
            // The rows-affected count is discarded, so callers always get null.
            return null;
        }
    }

    public class ExecuteReader : ActiveRecordBaseQuery
    {
        private string _commandText;
        public ExecuteReader(string commandText, Type type) : base(type)
        {
            _commandText = commandText;
        }

        public string CommandText
        {
            get => _commandText;
            set => _commandText = value;
        }

        public override object Execute(NHibernate.ISession session)
        {
            IDbCommand command = session.Connection.CreateCommand();
            command.CommandText = CommandText;

            // The reader reads from the session's connection, so it must be consumed while that
            // connection stays open.
            return command.ExecuteReader();
        }
    }


    public class SqlExecuteScalar : ActiveRecordBaseQuery
    {
        private string _commandText;
        public SqlExecuteScalar(string commandText, Type type) : base(type)
        {
            _commandText = commandText;
        }

        public string CommandText
        {
            get => _commandText;
            set => _commandText = value;
        }

        public override object Execute(NHibernate.ISession session)
        {
            IDbCommand command = session.Connection.CreateCommand();

            try
            {
                command.CommandText = CommandText;

                // This returns the first column of the first row, or null when there are no rows;
                // the finally block disposes the command either way.
                return command.ExecuteScalar();
            }
            finally
            {
                command.Dispose();
            }
        }
    }



    #endregion
}
